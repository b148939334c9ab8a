/*
 * Static trace hooks whose bodies are all empty: every call, with or without a message or return
 * code, produces no output and changes no state.
 */
namespace tcshext.Service
{
    public class TcDebug
    {
        public static void WriteLine( string line=null)
        {
        }

        public static void Write( string line=null )
        {
        }

        public static void Start( string line=null )
        {
        }

        public static void StartWithFullInfo( string line=null )
        {
        }

        public static void End( string line=null )
        {
        }

        public static void End(int ret)
        {
        }
    }
}
