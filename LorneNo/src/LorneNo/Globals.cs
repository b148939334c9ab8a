namespace LorneNo
{
    /// <summary>
    /// The add-in's global objects, as the VSTO project template declares them: the add-in instance,
    /// set by ThisAddIn.Initialize, and the VSTO runtime factory that creates its host controls.
    /// </summary>
    internal sealed partial class Globals
    {
        private static ThisAddIn _ThisAddIn;
        private static Microsoft.Office.Tools.Outlook.Factory _factory = new Microsoft.Office.Tools.Outlook.Factory();

        private Globals()
        {
        }

        internal static ThisAddIn ThisAddIn
        {
            get { return _ThisAddIn; }
            set { _ThisAddIn = value; }
        }

        internal static Microsoft.Office.Tools.Outlook.Factory Factory
        {
            get { return _factory; }
            set { _factory = value; }
        }
    }
}
