/*
 * Attached properties that run an ICommand when a selector's selection changes. Command passes the
 * single SelectedItem, and ItemsCommand passes a MultiSelector's SelectedItems collection. Setting
 * either property hooks the SelectionChanged event. The handler reads the command from the
 * property each time the event fires, so a later change of command takes effect without rehooking.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DaliBuilding.Common
{
    public class SelectionChangedBehavior
    {
        /// <summary>
        /// Attached property holding the command. Its change callback attaches the SelectionChanged
        /// handler.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
            "Command", 
            typeof(ICommand),
            typeof(SelectionChangedBehavior), 
            new PropertyMetadata(new PropertyChangedCallback(PropertyChangedCallback)));

        /// <summary>
        /// The target must be a Selector; the explicit cast throws for any other element before the
        /// null check is reached.
        /// </summary>
        public static void PropertyChangedCallback(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            Selector selector = (Selector)depObj;
            if (selector != null)
            {
                // Removing before adding keeps exactly one handler when the property is set
                // several times on the same selector.
                selector.SelectionChanged -= SelectionChanged;
                selector.SelectionChanged += SelectionChanged;
            }
        }

        public static ICommand GetCommand(UIElement element)
        {
            return (ICommand)element.GetValue(CommandProperty);
        }

        public static void SetCommand(UIElement element, ICommand command)
        {
            element.SetValue(CommandProperty, command);
        }

        private static void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Selector selector = (Selector)sender;
            if (selector != null)
            {
                ICommand command = selector.GetValue(CommandProperty) as ICommand;
                if (command != null)
                {
                    // SelectedItem is null when the selection is cleared, so the command receives
                    // null in that case.
                    command.Execute(selector.SelectedItem);
                }
            }
        }

        /// <summary>
        /// Attached property. Setting it on a MultiSelector (a DataGrid) hooks SelectionChanged, so
        /// the command runs with the selected items, as a list.
        /// </summary>
        public static readonly DependencyProperty ItemsCommandProperty = DependencyProperty.RegisterAttached(
            "ItemsCommand",
            typeof(ICommand),
            typeof(SelectionChangedBehavior),
            new PropertyMetadata(new PropertyChangedCallback(ItemsCommandChangedCallback)));

        public static void ItemsCommandChangedCallback(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            // The handler is only hooked when the property goes from null to a command. Replacing
            // one command with another keeps the existing handler, which picks up the new value on
            // the next event.
            if (args.OldValue == null)
            {
                ((MultiSelector)depObj).SelectionChanged -= ItemsSelectionChanged;
                ((MultiSelector)depObj).SelectionChanged += ItemsSelectionChanged;
            }
        }

        public static ICommand GetItemsCommand(UIElement element)
        {
            return (ICommand)element.GetValue(ItemsCommandProperty);
        }

        public static void SetItemsCommand(UIElement element, ICommand command)
        {
            element.SetValue(ItemsCommandProperty, command);
        }

        private static void ItemsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MultiSelector selector = (MultiSelector)sender;
            ICommand command = selector.GetValue(ItemsCommandProperty) as ICommand;
            if (command != null)
            {
                // Passes the live SelectedItems list, not a copy taken at the time of the event.
                command.Execute(selector.SelectedItems);
            }
        }
    }
}
