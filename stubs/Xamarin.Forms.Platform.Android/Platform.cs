// Stand-in for Xamarin.Forms.Platform.Android's Platform: shows the application's pages on the
// headless phone. Every element put on screen is platform-enabled (so it measures and lays out)
// and gets the custom renderer registered for its type; the page in front receives Appearing and
// the one it replaces Disappearing, as MainPage, navigation and modal pages change.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    public static class Platform
    {
        /// <summary>What the phone shows besides the page (alerts, the browser); the device host prints it.</summary>
        public static Action<string> Output = Console.WriteLine;

        /// <summary>The user's answer to an alert: true for its accept button.</summary>
        public static Func<bool> Answer = () => true;

        static readonly PropertyInfo IsPlatformEnabled =
            typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        static readonly Dictionary<VisualElement, IVisualElementRenderer> renderers = new Dictionary<VisualElement, IVisualElementRenderer>();
        static Dictionary<Type, Type> registered;
        static Context context;
        static Page mainPage;
        static Page shown;

        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            lock (renderers)
                return renderers.TryGetValue(element, out var renderer) ? renderer : null;
        }

        internal static void Load(Context activity, Application application)
        {
            context = activity;
            registered = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetCustomAttributes<ExportRendererAttribute>())
                .ToDictionary(a => a.ElementType, a => a.RendererType);

            Application.Current = application;
            application.DescendantAdded += (s, e) => Attach(e.Element);
            application.DescendantRemoved += (s, e) => Detach(e.Element);
            application.ModalPushed += (s, e) => { AttachTree(e.Modal); Refresh(); };
            application.ModalPopped += (s, e) => { DetachTree(e.Modal); Refresh(); };
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    ShowMainPage(application);
            };
            ShowMainPage(application);
        }

        /// <summary>The Forms core sends no DescendantAdded for a new MainPage, only for what is added inside it.</summary>
        static void ShowMainPage(Application application)
        {
            if (mainPage != null)
                DetachTree(mainPage);
            mainPage = application.MainPage;
            if (mainPage != null)
                AttachTree(mainPage);
            Refresh();
        }

        static void AttachTree(Page page)
        {
            Attach(page);
            foreach (var element in page.Descendants())
                Attach(element);
        }

        static void DetachTree(Page page)
        {
            Detach(page);
            foreach (var element in page.Descendants())
                Detach(element);
        }

        static void Attach(Element element)
        {
            if (!(element is VisualElement visual))
                return;
            IsPlatformEnabled.SetValue(visual, true);
            if (visual is NavigationPage navigation)
                navigation.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(NavigationPage.CurrentPage))
                        Refresh();
                };
            for (var type = visual.GetType(); type != null; type = type.BaseType)
            {
                if (!registered.TryGetValue(type, out var rendererType))
                    continue;
                if (GetRenderer(visual) == null)
                {
                    var renderer = (IVisualElementRenderer)Activator.CreateInstance(rendererType, context);
                    lock (renderers)
                        renderers[visual] = renderer;
                    renderer.SetElement(visual);
                }
                break;
            }
        }

        static void Detach(Element element)
        {
            IVisualElementRenderer renderer;
            lock (renderers)
                if (!(element is VisualElement visual) || !renderers.Remove(visual, out renderer))
                    return;
            renderer.Dispose();
        }

        /// <summary>Lays the pages out on the screen and moves Appearing to the page now in front.</summary>
        static void Refresh() => MainLoop.Current.Post(_ =>
        {
            if (mainPage == null)
                return;
            var modals = mainPage.Navigation.ModalStack;
            var screen = new Rectangle(Point.Zero, Device.Info.ScaledScreenSize);
            foreach (var root in modals.Prepend(mainPage))
            {
                root.Layout(screen);
                root.ForceLayout();
            }
            var page = modals.LastOrDefault() ?? mainPage;
            if (page is NavigationPage navigation)
                page = navigation.CurrentPage;
            if (page == shown)
                return;
            shown?.SendDisappearing();
            shown = page;
            page.SendAppearing();
        }, null);
    }
}
