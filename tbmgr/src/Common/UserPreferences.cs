using System.Windows;

namespace tbmgr.Common
{
    /// <summary>
    /// Size and state that the main window opens with. Nothing stores them, so each start uses
    /// these values.
    /// </summary>
    public class UserPreferences
    {
        public double WindowHeight { get; set; }
        public double WindowWidth { get; set; }
        public WindowState WindowState { get; set; }

        public UserPreferences()
        {
            WindowHeight = 640;
            WindowWidth = 900;
            WindowState = WindowState.Normal;
        }
    }
}
