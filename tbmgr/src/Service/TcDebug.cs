/*
 * Debug tracing calls used around operations such as launching the other app; every method body is
 * empty, so these calls do nothing.
 */
namespace tbmgr.Service
{
    public class TcDebug
    {
        public static void WriteLine(string line = null)
        {
        }

        public static void Write(string line = null)
        {
        }

        public static void Start(string line = null)
        {
        }

        public static void StartWithFullInfo(string line = null)
        {
        }

        public static void End(string line = null)
        {
        }

        public static void End(int ret)
        {
        }
    }
}
