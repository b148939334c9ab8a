/*
 * Lets XAML bind an ICommand to a Selector's SelectionChanged event through an attached property.
 * Setting the property runs SelectedItemChanged, which hooks or unhooks the static
 * SelectionChanged handler on the selector. When the selection changes, that handler reads the
 * command currently stored on the element and executes it with the selected value. Attaching the
 * property to anything that is not a Selector throws an InvalidOperationException with a localized
 * internal-error message.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Reflection;
using System.Resources;
using tbmgr.Service;

namespace tbmgr.Common
{
    /// <summary>
    /// This class implements the attached property to expose the selectionchanged event of a datagrid
    /// </summary>
    public class SelectionBehavior
    {
        /// <summary>
        /// Defines the Selection Changed property as an Attached Property
        /// </summary>
        public static DependencyProperty SelectionChangedProperty =
            DependencyProperty.RegisterAttached("SelectionChanged",
            typeof(ICommand),    // the type
            typeof(SelectionBehavior),   // our owner type 
            new UIPropertyMetadata(SelectedItemChanged)); // property metadata

        /// <summary>
        /// Only a setter is provided; SelectionChanged reads the value back directly with GetValue.
        /// </summary>
        public static void SetSelectionChanged(DependencyObject target, ICommand value)
        {
            target.SetValue(SelectionChangedProperty, value);
        }

        private static void SelectedItemChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            Selector selector = target as Selector;
            string ProjName = Assembly.GetExecutingAssembly().GetName().Name;
            ResourceManager theResourceManager;
            // The error text is looked up on every property change, even when the target is a
            // valid Selector. It uses the culture-specific resource set and falls back to
            // Properties.Resources if that lookup throws.
            string ResourceFile = ProjName + ".Resources." + LocalizationService.Instance.theCurrentCulture() + ".Resource";
            string resString;
            try
            {
                theResourceManager = new ResourceManager(ResourceFile, Assembly.GetExecutingAssembly());
                resString = theResourceManager.GetString("TBMException_ErrMsg_InternalErr");
            }
            catch
            {
                ResourceFile = ProjName + ".Properties.Resources";
                theResourceManager = new ResourceManager(ResourceFile, Assembly.GetExecutingAssembly());
                resString = theResourceManager.GetString("TBMException_ErrMsg_InternalErr");
            }
            //update Tape backup with localized version....
            if ((resString).IndexOf("[TB]") >= 0)
            {
                // [TB], [TBM] and [TBS] tokens in the message are replaced by the same-named
                // resource strings.
                resString = resString.Replace("[TB]", theResourceManager.GetString("TB"));

            }
            if ((resString).IndexOf("[TBM]") >= 0)
            {
                resString = resString.Replace("[TBM]", theResourceManager.GetString("TBM"));
            }
            if ((resString).IndexOf("[TBS]") >= 0)
            {
                resString = resString.Replace("[TBS]", theResourceManager.GetString("TBS"));

            }
                string errorMessage = resString;
            if (selector == null)
            {
                 throw new InvalidOperationException(errorMessage);
             }

             // The handler is subscribed only when the value goes from null to non-null and
             // unsubscribed only when it goes from non-null to null. Replacing one command with
             // another therefore never adds a second handler, and the new command still runs
             // because the handler reads the property when the event fires.
             if (e.NewValue != null && e.OldValue == null)
             {
                 selector.SelectionChanged += SelectionChanged;
             }
             else if (e.NewValue == null && e.OldValue != null)
             {
                 selector.SelectionChanged -= SelectionChanged;
             }
        }

        private static void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UIElement element = (UIElement)sender;
            ICommand command = (ICommand)element.GetValue(SelectionChangedProperty);
            // SelectedValue is passed as the command parameter; in WPF it is null when nothing is
            // selected.
            command.Execute(((Selector)sender).SelectedValue);
        }
    }
}
