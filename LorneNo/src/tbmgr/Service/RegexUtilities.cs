using System;
using System.Text;
using System.Text.RegularExpressions;

namespace tbmgr.Service
{
    /// <summary>
    /// Checks of e-mail addresses and of the file names the add-in gives attachments it writes to its
    /// temp folder.
    /// </summary>
    public static class RegexUtilities
    {
        private const string InvalidFileNameChars = "<>:\"/\\|?*";

        /// <summary>
        /// True for one "local@domain.tld" address without spaces, brackets or separators. Null or
        /// blank is not valid.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }
            try
            {
                return Regex.IsMatch(email, @"^[^@\s<>;,""]+@[^@\s<>;,""]+\.[^@\s<>;,"".]+$", RegexOptions.None, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }

        /// <summary>
        /// True when the name can be a Windows file name: not blank, no control character and none of
        /// &lt; &gt; : " / \ | ? *.
        /// </summary>
        public static bool IsValidFileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }
            foreach (char c in name)
            {
                if (c < ' ' || InvalidFileNameChars.IndexOf(c) >= 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>The name with every character that IsValidFileName refuses replaced by '_'.</summary>
        public static string NewValidFileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return "_";
            }
            StringBuilder sb = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                sb.Append(c < ' ' || InvalidFileNameChars.IndexOf(c) >= 0 ? '_' : c);
            }
            return sb.ToString();
        }
    }
}
