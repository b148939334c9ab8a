/*
 * Provides localized UI strings, email templates, a culture code and a privacy page link, all from
 * resources embedded in the executing assembly. theCurrentCulture turns the thread's UI culture
 * into a short code that selects the resource set "<base>.Resources.<code>.Resource". A second
 * manager over the default "Properties.Resources" set serves as the fallback. GetString tries the
 * culture set, falls back for missing or blank entries, and expands the product-name markers from
 * whichever set supplied the text. Any call that goes through theCurrentCulture may also reset the
 * calling thread's UI culture for Chinese names.
 */
using System;
using System.Resources;
using System.Reflection;
namespace tbmgr.Service
{
    public class LocalizationService
    {
        /// <summary>
        /// Created on the first read of Instance and reused afterwards.
        /// </summary>
        private static LocalizationService instance;
        /// <summary>
        /// Culture-specific set. ResourceManager loads nothing until the first lookup, so a missing
        /// set shows up as an exception from GetString or GetObject, which the callers here catch.
        /// </summary>
        private ResourceManager _rm;
        private ResourceManager _rmFallBack;

        private LocalizationService()
        {
            string assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            // The culture code in the base name is fixed when the object is built. A later change
            // to the thread's culture does not change which set this manager names.
            _rm = new ResourceManager(assemblyName + ".Resources." + theCurrentCulture() + ".Resource", System.Reflection.Assembly.GetExecutingAssembly());
            _rmFallBack = new ResourceManager(assemblyName + ".Properties.Resources", System.Reflection.Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Builds managers for a caller-given base name. The probe lookup catches only exceptions,
        /// such as a missing resource set, and then switches the fallback to the English culture
        /// set. A probe that merely returns null keeps the default set.
        /// </summary>
        public LocalizationService(string basename)
        {
            _rm = new ResourceManager(basename + ".Resources." + theCurrentCulture() + ".Resource", System.Reflection.Assembly.GetExecutingAssembly());
            _rmFallBack = new ResourceManager(basename + ".Properties.Resources", System.Reflection.Assembly.GetExecutingAssembly());
            try { _rmFallBack.GetString("TBProxy_String_TB"); }
            catch { _rmFallBack = new ResourceManager(basename +".Resources.en.Resource", System.Reflection.Assembly.GetExecutingAssembly()); }
        }

        /// <summary>
        /// Uses the executing assembly's name as the base name. This shared object is separate from
        /// any built with the public constructor.
        /// </summary>
        public static LocalizationService Instance
        {
            get
            {
                if (instance == null) 
                {
                    instance = new LocalizationService();
                }
                return instance;
            }
        }

        /// <summary>
        /// Exposes only the culture-specific manager, not the fallback.
        /// </summary>
        public ResourceManager Resources
        {
            get 
            {
                return _rm;
            }
        }

        /// <summary>
        /// Resolves a string and replaces the markers [TB], [TBM], [TBS] and [HPTC] with the texts
        /// stored under TB, TBM, TBS and HPTC in the same resource set. A missing key is looked up
        /// in the fallback.
        /// </summary>
        public string GetString(string strID)
        {
            // An exception from the culture set, such as a missing resource set, moves control to
            // the catch path, which does the same marker expansion against the fallback alone.
            try
            {
                string str = _rm.GetString(strID);
                // "[TB]" is not a substring of "[TBM]", so the four checks never clash and their
                // order does not matter. Replace swaps every occurrence; for example, "Open [TB]"
                // with TB = "X" gives "Open X". A null marker value removes the marker.
                if(str != null && str.IndexOf("[TB]") >= 0)
                {
                    str = str.Replace("[TB]", _rm.GetString("TB"));
                }
                if (str != null && str.IndexOf("[TBM]") >= 0)
                {
                    str = str.Replace("[TBM]", _rm.GetString("TBM"));
                }
                if (str != null && str.IndexOf("[TBS]") >= 0)
                {
                    str = str.Replace("[TBS]", _rm.GetString("TBS"));
                }
                if (str != null && str.IndexOf("[HPTC]") >= 0)
                {
                    str = str.Replace("[HPTC]", _rm.GetString("HPTC"));
                }
                // A missing text, or one that is empty or only whitespace, is taken from the
                // default set, with its markers resolved there.
                if (str == null || str.Trim() == string.Empty)
                {
                    str = _rmFallBack.GetString(strID);
                    if (str != null && str.IndexOf("[TB]") >= 0)
                    {
                        str = str.Replace("[TB]", _rmFallBack.GetString("TB"));
                    }
                    if (str != null && str.IndexOf("[TBM]") >= 0)
                    {
                        str = str.Replace("[TBM]", _rmFallBack.GetString("TBM"));
                    }
                    if (str != null && str.IndexOf("[TBS]") >= 0)
                    {
                        str = str.Replace("[TBS]", _rmFallBack.GetString("TBS"));
                    }
                    if (str != null && str.IndexOf("[HPTC]") >= 0)
                    {
                        str = str.Replace("[HPTC]", _rmFallBack.GetString("HPTC"));
                    }
                }
                // Arabic and Hebrew texts may hold "1%" and "2%". These are turned into "%1" and
                // "%2" so the callers' Replace("%1", ...) calls still find them. A null string
                // reaching these calls throws and moves control to the catch path.
                if( theCurrentCulture().Equals("ar") || theCurrentCulture().Equals("he"))
                {
                    str = str.Replace("1%", "%1");
                    str = str.Replace("2%", "%2");
                }
                return str;
            }
            catch (Exception ex)
            {
                // Unlike the try path, a blank fallback value is returned as it is, with its
                // markers expanded.
                string str = _rmFallBack.GetString(strID);
                if (str != null && str.IndexOf("[TB]") >= 0)
                {
                    str = str.Replace("[TB]", _rmFallBack.GetString("TB"));
                }
                if (str != null && str.IndexOf("[TBM]") >= 0)
                {
                    str = str.Replace("[TBM]", _rmFallBack.GetString("TBM"));
                }
                if (str != null && str.IndexOf("[TBS]") >= 0)
                {
                    str = str.Replace("[TBS]", _rmFallBack.GetString("TBS"));
                }
                if (str != null && str.IndexOf("[HPTC]") >= 0)
                {
                    str = str.Replace("[HPTC]", _rmFallBack.GetString("HPTC"));
                }
                if (theCurrentCulture().Equals("ar") || theCurrentCulture().Equals("he"))
                {
                    str = str.Replace("1%", "%1");
                    str = str.Replace("2%", "%2");
                }
                return str;
            }
        }

        /// <summary>
        /// Maps the template type to a resource name, reads it from the culture set and, when that
        /// yields null, from the fallback. An exception on the culture lookup goes straight to the
        /// fallback. Null is returned when neither set holds the name.
        /// </summary>
        public string GetEmailTemplate(EmailTemplateType type)
        {
            string emailTemplate = "";
            switch (type)
            {
                case EmailTemplateType.AcceptHTML:
                    emailTemplate = "tbacceptHTML";
                    break;
                case EmailTemplateType.AcceptText:
                    emailTemplate = "tbacceptText";
                    break;
                case EmailTemplateType.ConfirmHTML:
                    emailTemplate = "tbconfirmHTML";
                    break;
                case EmailTemplateType.ConfirmText:
                    emailTemplate = "tbconfirmText";
                    break;
                case EmailTemplateType.InviteHTML:
                    emailTemplate = "tbinviteHTML";
                    break;
                case EmailTemplateType.InviteText:
                    emailTemplate = "tbinviteText";
                    break;
                case EmailTemplateType.DeleteTBHTML:
                    emailTemplate = "DeleteTBHTML";
                    break;
                case EmailTemplateType.DeleteTBText:
                    emailTemplate = "DeleteTBText";
                    break;
                case EmailTemplateType.TestEmailHTML:
                    emailTemplate = "testemailHTML";
                    break;
                case EmailTemplateType.TestEmailText:
                    emailTemplate = "testemailText";
                    break;
                case EmailTemplateType.DeleteMemberHTML:
                    emailTemplate = "deleteMemberHTML";
                    break;
                case EmailTemplateType.DeleteMemberText:
                    emailTemplate = "deleteMemberText";
                    break;
                default:

                    emailTemplate = "";
                    break;
            }
            string res;
            // The value read from the resource set is cast to string.
            try { res = (string)_rm.GetObject(emailTemplate) ?? (string)_rmFallBack.GetObject(emailTemplate); } 
            catch (Exception ex) { res = (string)_rmFallBack.GetObject(emailTemplate); }
            
            return res;
        }
        /// <summary>
        /// Turns the UI culture name into a resource code: lowercase, Chinese variants become zh-cn
        /// or zh-tw, Norwegian becomes "no", the two listed Serbian names become "sr", Portuguese
        /// stays whole, and everything else keeps its first two letters. Hyphens are then removed.
        /// Examples: "zh-HK" gives "zhtw", "de-DE" gives "de" and "pt-BR" gives "ptbr".
        /// </summary>
        public string theCurrentCulture()
        {
            // CultureInfo.ToString returns the culture name, for example "en-US".
            string culture = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString();
            culture = culture.ToLower();
            if (culture == "zh-hans" || culture == "zh-cn" || culture == "zh-ch" || culture == "zh-chs" || culture == "zh-sg")
            {
                culture = "zh-cn";
                // Resets the calling thread's UI culture, so later resource lookups and culture
                // checks on this thread see the normalized Chinese culture.
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(culture);
            }
            else if (culture == "zh-hant" || culture == "zh-tw" || culture == "zh-cht" || culture == "zh-hk")
            { culture = "zh-tw"; System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(culture); }
            else if (culture == "nb-no" || culture == "nn-no")
            { culture = "no"; }
            else if (culture == "cy-sr-sp" || culture == "lt-sr-sp")
            { culture = "sr"; }
            else if (culture != "pt-pt" && culture != "pt-br")
            {
                // Keeps the two-letter language part; the invariant culture's empty name stays empty.
                culture = culture.Length < 2 ? culture : culture.Substring(0, 2);
                // A bare "zh", or any longer name that starts with "zh" and is not listed above,
                // is treated as simplified Chinese.
                if (culture == "zh")
                {
                    culture = "zh-cn";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(culture);
                }
            }
            // For example, "zh-cn" becomes "zhcn" and "pt-pt" becomes "ptpt", which are the forms
            // the switch in privacyURI matches.
            culture = culture.Replace("-", "");
            return culture;
        }

        /// <summary>
        /// Picks the privacy page link from theCurrentCulture rather than from culturestr. Codes
        /// with no case, including "en" and "no", keep the default link set first. Because it calls
        /// theCurrentCulture, it may also reset the thread's UI culture.
        /// </summary>
        public string privacyURI(string culturestr)
        {
            string uri = "http://www.vendor.example/us/en/privacy/privacy.html";
            switch (theCurrentCulture().ToLower())
            {
                case "ar":
                    uri = "http://www.vendor.example/emea_middle_east/ar/privacy/privacy.html";
                    break;
                case "bg":
                    uri = "http://www.vendor.example/bg/bg/privacy/privacy.html";
                    break;
                case "zhcn":
                    uri = "http://www.vendor.example/cn/zh/privacy/privacy.html";
                    break;
                case "zhtw":
                    uri = "http://www.vendor.example/tw/zh/privacy/privacy.html";
                    break;
                case "hr":
                    uri = "http://www.vendor.example/hr/hr/privacy/privacy.html";
                    break;
                case "cs":
                    uri = "http://www.vendor.example/cz/cs/privacy/privacy.html";
                    break;
                case "da":
                    uri = "http://www.vendor.example/dk/da/privacy/privacy.html";
                    break;
                case "nl":
                    uri = "http://www.vendor.example/be/nl/privacy/privacy.html";
                    break;
                case "et":
                    uri = "http://www.vendor.example/ee/et/privacy/privacy.html";
                    break;
                case "fi":
                    uri = "http://www.vendor.example/fi/fi/privacy/privacy.html";
                    break;
                case "fr":
                    uri = "http://www.vendor.example/fr/fr/privacy/privacy.html";
                    break;
                case "de":
                    uri = "http://www.vendor.example/de/de/privacy/privacy.html";
                    break;
                case "el":
                    uri = "http://www.vendor.example/gr/el/privacy/privacy.html";
                    break;
                case "he":
                    uri = "http://www.vendor.example/il/he/privacy/privacy.html";
                    break;
                case "hu":
                    uri = "http://www.vendor.example/hu/hu/privacy/privacy.html";
                    break;
                case "it":
                    uri = "http://www.vendor.example/it/it/privacy/privacy.html";
                    break;
                case "ja":
                    uri = "http://www.vendor.example/jp/ja/privacy/privacy.html";
                    break;
                case "ko":
                    uri = "http://www.vendor.example/kr/ko/privacy/privacy.html";
                    break;
                case "lv":
                    uri = "http://www.vendor.example/lv/lv/privacy/privacy.html";
                    break;
                case "lt":
                    uri = "http://www.vendor.example/lt/lt/privacy/privacy.html";
                    break;
                case "nb":
                    uri = "http://www.vendor.example/us/en/privacy/privacy.html";
                    break;
                case "pl":
                    uri = "http://www.vendor.example/pl/pl/privacy/privacy.html";
                    break;
                case "ptbr":
                    uri = "http://www.vendor.example/br/pt/privacy/privacy.html";
                    break;
                case "ptpt":
                    uri = "http://www.vendor.example/pt/pt/privacy/privacy.html";
                    break;
                case "ro":
                    uri = "http://www.vendor.example/ro/ro/privacy/privacy.html";
                    break;
                case "ru":
                    uri = "http://www.vendor.example/ru/ru/privacy/privacy.html";
                    break;
                case "sr":
                    uri = "http://www.vendor.example/rs/sr/privacy/privacy.html";
                    break;
                case "sk":
                    uri = "http://www.vendor.example/sk/sk/privacy/privacy.html";
                    break;
                case "sl":
                    uri = "http://www.vendor.example/si/sl/privacy/privacy.html";
                    break;
                case "es":
                    uri = "http://www.vendor.example/es/es/privacy/privacy.html";
                    break;
                case "sv":
                    uri = "http://www.vendor.example/se/sv/privacy/privacy.html";
                    break;
                case "th":
                    uri = "http://www.vendor.example/th/en/privacy/privacy.html";
                    break;
                case "tr":
                    uri = "http://www.vendor.example/tr/tr/privacy/privacy.html";
                    break;
            }
            return uri;
        }
    }
}
