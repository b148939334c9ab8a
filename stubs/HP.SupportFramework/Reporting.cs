// Stands in for the usage-report client of the support framework
// (HP.SupportFramework.HPSFReporting: Reporting, ApplicationData, _Property). Plain stand-in of the
// reporting service: reports are accepted and sent nowhere. The customer's participation choice
// (CIP) is kept in a file under the user's local application data, as the framework keeps it for
// every program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

[assembly: AssemblyVersion("1.0.0.0")]

namespace HP.SupportFramework.HPSFReporting
{
    /// <summary>
    /// One attribute of a report: its slot (Index) within its kind (Type "a" describes the
    /// session, "d" holds a usage value).
    /// </summary>
    public class _Property
    {
        public string Value { get; set; }
        public int Index { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// The attributes of one report, in the order they were added.
    /// </summary>
    public class ApplicationData
    {
        private readonly List<_Property> _properties = new List<_Property>();

        public void addProperty(_Property property)
        {
            if (property == null) throw new ArgumentNullException("property");
            _properties.Add(property);
        }
    }

    /// <summary>
    /// The framework's client, used as a base class by the programs' reporting class.
    /// </summary>
    public class Reporting
    {
        private string _sendError = "";

        /// <summary>
        /// The version of the installed framework: this stand-in's version.
        /// </summary>
        public Version getHPSFVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// The customer's participation choice as last set (1 takes part); 0 until one is set.
        /// </summary>
        public int getCIP()
        {
            int cip;
            string path = CipFile();
            if (File.Exists(path) && int.TryParse(File.ReadAllText(path).Trim(), out cip))
                return cip;
            return 0;
        }

        public void setCIP(int cip)
        {
            string path = CipFile();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, cip.ToString());
        }

        /// <summary>
        /// Would open the framework's feedback form; the stand-in has none, so nothing is shown
        /// or sent.
        /// </summary>
        public void sendCustomerFeedback(int feedbackType, string title, int flags)
        {
            _sendError = "";
        }

        /// <summary>
        /// Accepts the report and sends it nowhere. Returns 0, success.
        /// </summary>
        public int sendReport(ApplicationData data, int flags)
        {
            if (data == null) throw new ArgumentNullException("data");
            _sendError = "";
            return 0;
        }

        /// <summary>The error text of the last send; empty when it succeeded.</summary>
        public string getSendError()
        {
            return _sendError;
        }

        private static string CipFile()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "HP.SupportFramework", "cip");
        }
    }
}
