using System.Diagnostics;

namespace tbmgr.Service
{
    /// <summary>
    /// The add-in's trace, shaped as tbmgr's TcDebug: Start and End bracket a method, WriteLine adds a
    /// line. Lines go to System.Diagnostics.Trace under the category "LorneNo"; with no listener
    /// attached they go nowhere.
    /// </summary>
    public class MailDebug
    {
        public static void WriteLine(string line = null)
        {
            Trace.WriteLine(line, "LorneNo");
        }

        public static void Start(string line = null)
        {
            Trace.WriteLine("start " + line, "LorneNo");
        }

        public static void End(string line = null)
        {
            Trace.WriteLine("end " + line, "LorneNo");
        }

        public static void End(int ret)
        {
            Trace.WriteLine("end " + ret, "LorneNo");
        }
    }
}
