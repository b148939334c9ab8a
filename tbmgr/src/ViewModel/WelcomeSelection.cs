/*
 * Result of the welcome choice: canceled, use Outlook, or not.
 */
namespace tbmgr.ViewModel
{
    public enum WelcomeSelection
    {
        Cancel,
        UseOutlook,
        NotUseOutlook
    }
}
