/*
 * Names four listener kinds, numbered zero through three.
 */
namespace tbmgr.Common
{
    public enum ListenerType
    {
        /// <summary>
        /// Being zero, this is the default for any unassigned value.
        /// </summary>
        LocalListener = 0,
        CommandLineListener,
        CommandLineBlocker,
        NotificationListener,
        
    }
}
