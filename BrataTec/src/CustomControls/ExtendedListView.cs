/*
 * The two command properties are stored with GetValue and SetValue, so XAML or a binding can set
 * them like any bindable property. The constructor subscribes once to the ListView's own
 * ItemAppearing and ItemDisappearing events and forwards e.Item, the data item rather than its
 * cell, to whichever command is set when the event fires.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace BrataTec.CustomControls
{
    /// <summary>
    /// A ListView that runs a command with the item as each item appears or disappears.
    /// </summary>
    public class ExtendedListView : ListView
    {
        public static readonly BindableProperty ItemAppearingCommandProperty =
            BindableProperty.Create(nameof(ItemAppearingCommand), typeof(ICommand), typeof(ExtendedListView));

        public static readonly BindableProperty ItemDisappearingCommandProperty =
            BindableProperty.Create(nameof(ItemDisappearingCommand), typeof(ICommand), typeof(ExtendedListView));

        public ICommand ItemAppearingCommand
        {
            get { return (ICommand)GetValue(ItemAppearingCommandProperty); }
            set { SetValue(ItemAppearingCommandProperty, value); }
        }

        public ICommand ItemDisappearingCommand
        {
            get { return (ICommand)GetValue(ItemDisappearingCommandProperty); }
            set { SetValue(ItemDisappearingCommandProperty, value); }
        }

        public ExtendedListView()
        {
            // The command is read at each event rather than captured here, so a command bound
            // after construction still runs, and with none bound the event passes unnoticed.
            ItemAppearing += (sender, e) => ItemAppearingCommand?.Execute(e.Item);
            ItemDisappearing += (sender, e) => ItemDisappearingCommand?.Execute(e.Item);
        }
    }
}
