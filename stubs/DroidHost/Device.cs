// The device host (PLAN.md, "The device host"): launches the app's main activity on the headless
// phone of the Xamarin.Forms.Platform.Android stand-in, shows the screen as text and does what a
// finger does for each command. Program.cs reads the commands; the tests drive this class directly.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Firebase.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace DroidHost
{
    public class Device
    {
        /// <summary>The app is idle once the main thread had nothing to do for this long.</summary>
        static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(500);
        static readonly TimeSpan MaxIdleWait = TimeSpan.FromSeconds(10);
        static readonly TimeSpan MaxWaitFor = TimeSpan.FromSeconds(30);
        /// <summary>A finger's swipe across most of the 360-unit-wide screen.</summary>
        const double SwipeLength = 300;
        static readonly FieldInfo NameScopeValues = typeof(NameScope).GetField("_values", BindingFlags.Instance | BindingFlags.NonPublic);

        readonly StringBuilder output = new StringBuilder();
        volatile bool answerNo;

        public Activity Activity { get; private set; }

        /// <summary>Launches the main activity as Android does; returns what shows once the app is idle.</summary>
        public string Start()
        {
            Platform.Output = Print;
            Platform.Answer = () =>
            {
                var accept = !answerNo;
                answerNo = false;
                return accept;
            };
            // The app's private folder (MyDocuments) exists on a phone; here it is $HOME/Documents.
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents"));
            Activity = (Activity)Activator.CreateInstance(LauncherActivity());
            OnMain(() => Activity.PerformCreate(null));
            WaitIdle();
            return TakeOutput() + Screen();
        }

        /// <summary>Runs one host command, waits until the app is idle and returns what it printed and the screen.</summary>
        public string Run(string command)
        {
            var words = command.Trim().Split(' ', 2);
            var rest = words.Length > 1 ? words[1].Trim() : "";
            var (first, last) = SplitFirst(rest);
            try
            {
                switch (words[0])
                {
                    case "quit":
                        // The user leaves the app: it goes to sleep, which saves Application.Properties.
                        OnMain(() => Xamarin.Forms.Application.Current.SendSleepAsync()).Wait();
                        return "";
                    case "screen":
                        break;
                    case "tap":
                        OnMain(() => Tap(rest));
                        break;
                    case "type":
                        OnMain(() => Input<InputView>(first, e => e.Text = last));
                        break;
                    case "pick":
                        OnMain(() => Input<Picker>(first, e => e.SelectedIndex = int.Parse(last)));
                        break;
                    case "date":
                        OnMain(() => Input<DatePicker>(first, e => e.Date = DateTime.ParseExact(last, "yyyy-MM-dd", CultureInfo.InvariantCulture)));
                        break;
                    case "swipe":
                        var at = rest.LastIndexOf(' ');
                        OnMain(() => Swipe(rest.Substring(0, at), rest.Substring(at + 1) == "left" ? SwipeDirection.Left : SwipeDirection.Right));
                        break;
                    case "back":
                        OnMain(() =>
                        {
                            var mainPage = Xamarin.Forms.Application.Current.MainPage;
                            (mainPage.Navigation.ModalStack.LastOrDefault() ?? mainPage).SendBackButtonPressed();
                        });
                        break;
                    case "wait":
                        Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture)));
                        break;
                    case "waitfor":
                        WaitFor(rest);
                        break;
                    case "push":
                        Push(first, last);
                        break;
                    case "answer":
                        answerNo = rest == "no";
                        break;
                    default:
                        Print("UNKNOWN COMMAND " + words[0]);
                        break;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                Print("EXCEPTION " + e.GetType().Name + ": " + e.Message);
            }
            WaitIdle();
            return TakeOutput() + Screen();
        }

        /// <summary>The page in front: `PAGE type "title"`, then each visible element with text or a name, and list rows.</summary>
        public string Screen() => OnMain(() =>
        {
            var page = CurrentPage();
            var text = new StringBuilder($"PAGE {page.GetType().Name} \"{page.Title}\"\n");
            var shown = Visible(page, null).ToList();
            var names = Names(shown);
            foreach (var (element, row) in shown.Where(s => s.row == null))
            {
                var name = names.TryGetValue(element, out var n) ? n : null;
                var value = OneLine(Text(element));
                if (element is ListView list)
                {
                    text.Append($"  {name ?? nameof(ListView)}:\n");
                    foreach (var cell in shown.Where(s => s.row?.Parent == list).GroupBy(s => s.row))
                        text.Append("    - " + string.Join(" | ", cell.Select(s => OneLine(Text(s.element))).Where(t => !string.IsNullOrEmpty(t))) + "\n");
                }
                else if (name != null || !string.IsNullOrEmpty(value))
                    text.Append($"  {name ?? element.GetType().Name}: {value}".TrimEnd() + "\n");
            }
            return text.ToString();
        });

        void Print(string line)
        {
            lock (output)
                output.Append(line + "\n");
        }

        string TakeOutput()
        {
            lock (output)
            {
                var text = output.ToString();
                output.Clear();
                return text;
            }
        }

        static void OnMain(Action action) => MainLoop.Current.Send(_ => action(), null);

        static T OnMain<T>(Func<T> function)
        {
            var result = default(T);
            MainLoop.Current.Send(_ => result = function(), null);
            return result;
        }

        static void WaitIdle()
        {
            var end = DateTime.UtcNow + MaxIdleWait;
            while (DateTime.UtcNow < end && !MainLoop.Current.IsIdle(Quiet))
                Thread.Sleep(20);
        }

        void WaitFor(string text)
        {
            var end = DateTime.UtcNow + MaxWaitFor;
            while (!(Peek() + Screen()).Contains(text))
            {
                if (DateTime.UtcNow > end)
                {
                    Print("TIMEOUT waiting for " + text);
                    return;
                }
                Thread.Sleep(200);
            }
        }

        string Peek()
        {
            lock (output)
                return output.ToString();
        }

        /// <summary>A message pushed to a topic reaches each messaging service of the app, off the main thread.</summary>
        void Push(string topic, string message)
        {
            if (!FirebaseMessaging.Instance.SubscribedTopics.Contains(topic))
            {
                Print("PUSH not delivered: the device is not subscribed to " + topic);
                return;
            }
            var parts = message.Split('|', 2);
            foreach (var type in Activity.GetType().Assembly.GetTypes()
                .Where(t => t.GetCustomAttribute<ServiceAttribute>() != null && typeof(FirebaseMessagingService).IsAssignableFrom(t)))
            {
                var service = (FirebaseMessagingService)Activator.CreateInstance(type, true);
                Task.Run(() => service.OnMessageReceived(new RemoteMessage("/topics/" + topic, parts[0], parts.Length > 1 ? parts[1] : ""))).Wait();
            }
        }

        static Type LauncherActivity()
        {
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                try { Assembly.Load(AssemblyName.GetAssemblyName(file)); }
                catch (Exception) { }
            }
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(n => n.Name == "Mono.Android"))
                .SelectMany(a => a.GetTypes())
                .First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        }

        static Page CurrentPage()
        {
            var mainPage = Xamarin.Forms.Application.Current.MainPage;
            var page = mainPage.Navigation.ModalStack.LastOrDefault() ?? mainPage;
            return page is NavigationPage navigation ? navigation.CurrentPage : page;
        }

        /// <summary>The visible elements in drawing order, each with the list row it is in.</summary>
        static IEnumerable<(VisualElement element, Cell row)> Visible(VisualElement element, Cell row)
        {
            if (!element.IsVisible)
                yield break;
            yield return (element, row);
            if (element is ListView list)
            {
                var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                for (var i = 0; i < rows.Count; i++)
                {
                    if (rows[i] is ViewCell cell && cell.View != null)
                        foreach (var shown in Visible(cell.View, cell))
                            yield return shown;
                }
                yield break;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.OfType<VisualElement>())
                foreach (var shown in Visible(child, row))
                    yield return shown;
        }

        /// <summary>The x:Names of the shown elements, from the name scopes of their XAML (outer scopes first).</summary>
        static Dictionary<object, string> Names(IEnumerable<(VisualElement element, Cell row)> shown)
        {
            var names = new Dictionary<object, string>();
            foreach (var (element, row) in shown)
                foreach (var scoped in new Element[] { element, element.Parent as Cell })
                    if (scoped != null && NameScope.GetNameScope(scoped) is NameScope scope)
                        foreach (var pair in (Dictionary<object, string>)NameScopeValues.GetValue(scope))
                            names.TryAdd(pair.Key, pair.Value);
            return names;
        }

        static string Text(VisualElement element)
        {
            switch (element)
            {
                case Label label: return label.FormattedText?.ToString() ?? label.Text;
                case Button button: return button.Text;
                case Entry entry when entry.IsPassword && !string.IsNullOrEmpty(entry.Text): return new string('*', entry.Text.Length);
                case InputView input: return string.IsNullOrEmpty(input.Text) ? input.Placeholder : input.Text;
                case Picker picker: return picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : picker.Title;
                case DatePicker datePicker: return datePicker.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case Image image: return SourceName(image.Source);
                case ImageButton imageButton: return SourceName(imageButton.Source);
                default: return null;
            }
        }

        static string SourceName(ImageSource source) => (source as FileImageSource)?.File ?? (source as UriImageSource)?.Uri?.ToString() ?? ResourceName(source as StreamImageSource);

        /// <summary>The embedded resource an ImageSource.FromResource source reads (its stream reader keeps the name), or null.</summary>
        static string ResourceName(StreamImageSource source)
        {
            var reader = (source?.Stream?.Target?.GetType().GetField("stream")?.GetValue(source.Stream.Target) as Delegate)?.Target;
            return reader?.GetType().GetField("resource")?.GetValue(reader) as string;
        }

        static string OneLine(string text) => text == null ? null : Regex.Replace(text.Trim(), @"\s*\r?\n\s*", " ");

        /// <summary>
        /// The topmost (drawn last) visible element whose x:Name, text or ClassId is the target, or a label
        /// with a span of that text (and the span).
        /// </summary>
        static (VisualElement element, Span span) Find(string target, Func<VisualElement, bool> kind = null)
        {
            var shown = Visible(CurrentPage(), null).ToList();
            var names = Names(shown);
            var found = default((VisualElement, Span));
            foreach (var (element, row) in shown.Where(s => kind == null || kind(s.element)))
            {
                if ((names.TryGetValue(element, out var name) && name == target) || OneLine(Text(element)) == target || element.ClassId == target)
                    found = (element, null);
                foreach (var span in (element as Label)?.FormattedText?.Spans.Where(s => s.Text == target) ?? Enumerable.Empty<Span>())
                    found = (element, span);
            }
            return found;
        }

        /// <summary>False (and says so) when the element was not found, or it or an element it is in is disabled.</summary>
        bool Usable(Element element, string target)
        {
            if (element == null)
            {
                Print("NOT FOUND " + target);
                return false;
            }
            for (var e = element; e != null; e = e.Parent)
                if ((e as VisualElement)?.IsEnabled == false || (e as Cell)?.IsEnabled == false)
                {
                    Print("DISABLED " + target);
                    return false;
                }
            return true;
        }

        void Input<T>(string target, Action<T> set) where T : VisualElement
        {
            var element = (T)Find(target, e => e is T).element;
            if (Usable(element, target))
                set(element);
        }

        /// <summary>
        /// What a finger tap on the element runs: its native control, its click, the tap gesture or
        /// Touched event of it or the nearest element it is in, or its list row; else, as for a
        /// swipe, of the topmost element inside it that takes taps (where the finger lands on its content).
        /// </summary>
        void Tap(string target)
        {
            var (element, span) = Find(target);
            if (!Usable(element, target))
                return;
            var spanTaps = span?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (spanTaps?.Count > 0)
            {
                spanTaps.ForEach(t => t.SendTapped((View)element));
                return;
            }
            foreach (var e in Reach(element))
            {
                if (e is VisualElement visual && Platform.GetRenderer(visual)?.View is Android.Views.View native)
                {
                    native.Tap();
                    return;
                }
                if (e is IButtonController button)
                {
                    button.SendClicked();
                    return;
                }
                var taps = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (taps?.Count > 0)
                {
                    taps.ForEach(t => t.SendTapped((View)e));
                    return;
                }
                if (Touched(e) is Delegate touched)
                {
                    touched.DynamicInvoke(e, EventArgs.Empty);
                    return;
                }
                if (e is Cell cell && cell.Parent is ListView list)
                {
                    list.NotifyRowTapped(((ITemplatedItemsView<Cell>)list).TemplatedItems.IndexOf(cell), cell);
                    return;
                }
            }
        }

        /// <summary>Where a finger on the element acts: it and the elements it is in, then the elements inside it, topmost first.</summary>
        static IEnumerable<Element> Reach(VisualElement element)
        {
            var ancestors = new List<Element>();
            for (Element e = element; e != null; e = e.Parent)
                ancestors.Add(e);
            return ancestors.Concat(Visible(element, null).Select(s => s.element).Reverse());
        }

        /// <summary>The handlers of an event named Touched on the element (the app's TouchLayout).</summary>
        static Delegate Touched(Element element)
        {
            for (var type = element.GetType(); type != null; type = type.BaseType)
                if (type.GetField("Touched", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)?.GetValue(element) is Delegate handlers)
                    return handlers;
            return null;
        }

        /// <summary>
        /// A swipe on the element: on the nearest element it is in with a swipe or pan gesture, else
        /// on the topmost such element inside it (where the finger lands on its content).
        /// </summary>
        void Swipe(string target, SwipeDirection direction)
        {
            var element = Find(target).element;
            if (!Usable(element, target))
                return;
            var view = Reach(element).OfType<View>()
                .FirstOrDefault(v => v.GestureRecognizers.Any(g => g is SwipeGestureRecognizer || g is PanGestureRecognizer));
            if (view == null)
            {
                Print("NOTHING TO SWIPE " + target);
                return;
            }
            foreach (var swipe in view.GestureRecognizers.OfType<SwipeGestureRecognizer>().ToList())
                swipe.SendSwiped(view, direction);
            foreach (IPanGestureController pan in view.GestureRecognizers.OfType<PanGestureRecognizer>().ToList())
            {
                pan.SendPanStarted(view, 1);
                pan.SendPan(view, direction == SwipeDirection.Left ? -SwipeLength : SwipeLength, 0, 1);
                pan.SendPanCompleted(view, 1);
            }
        }

        static (string first, string rest) SplitFirst(string text)
        {
            var parts = text.Split(' ', 2);
            return (parts[0], parts.Length > 1 ? parts[1] : "");
        }
    }
}
