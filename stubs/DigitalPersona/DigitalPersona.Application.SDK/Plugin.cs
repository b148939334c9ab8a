// Stands in for the console SDK of the identity software's management console
// (DigitalPersona.Application.SDK.Plugin): the contracts between the console and a plug-in's
// nodes and pages, with the members the plug-in implements.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DigitalPersona.Application.SDK.Site;

namespace DigitalPersona.Application.SDK.Plugin
{
    /// <summary>
    /// How well a node or notification stands.
    /// </summary>
    public enum SecurityLevel
    {
        Unknown,
        Poor,
        Medium,
        Good
    }

    /// <summary>
    /// How the console scrolls a page; the default leaves it to the console.
    /// </summary>
    public enum ScrollingMode
    {
        Default
    }

    /// <summary>
    /// An entry the console lists: its names, icon, level, notifications and help.
    /// </summary>
    public interface IConsoleNode
    {
        string UniqueId { get; }
        string FormalName { get; }
        string FriendlyName { get; }
        string Description { get; }
        string Tooltip { get; }
        string Explanation { get; }
        ImageSource Icon { get; }
        SecurityLevel Level { get; set; }
        bool IsEnabled { get; set; }
        /// <summary>The console's site, set by the console when it takes the node.</summary>
        IConsoleSite Callback { get; set; }
        ObservableCollection<INotification> Notifications { get; set; }
        /// <summary>Shows the node's help; null when it has none.</summary>
        ICommand ShowHelp { get; }
    }

    /// <summary>
    /// A node that the console shows as a page.
    /// </summary>
    public interface IConsolePage : IConsoleNode
    {
        IPageInformation PageInformation { get; set; }
        /// <summary>The console's command-line parameters for the page.</summary>
        string Parameters { get; set; }
        Page Page { get; }
        /// <summary>True when the page holds unsaved changes; messageText then says which.</summary>
        bool IsDirty(out string messageText);
        ScrollingMode ScrollingMode { get; }
    }

    /// <summary>
    /// What the console tells a page about where it is shown.
    /// </summary>
    public interface IPageInformation
    {
    }

    /// <summary>
    /// A notice that a node gives the console to list.
    /// </summary>
    public interface INotification
    {
        SecurityLevel Level { get; set; }
        string Explanation { get; set; }
        bool IsDismissible { get; }
        bool IsEnabled { get; set; }
        /// <summary>What the console runs when the notice is chosen; null for none.</summary>
        ICommand Action { get; }
    }
}
