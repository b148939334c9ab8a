/*
 * Supplies localized strings and email templates from two resource sets: a primary set named after
 * the normalized UI culture, and a fallback set. GetString looks an ID up in the primary set and
 * replaces the four bracketed placeholders with the values of the same-named keys from that set.
 * It repeats the whole lookup in the fallback set when needed. theCurrentCulture turns the
 * thread's UI culture into the short code used in resource names and by privacyURI, and for
 * Chinese variants it also resets the thread's culture. The shared instance takes its base name
 * from the executing assembly, while the public constructor takes a base name as its argument.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;

namespace tcshext.Service
{
    /// <summary>
    /// Looks strings up in the culture-specific resource set first. It turns to a fallback set when
    /// that lookup throws or yields null or only whitespace.
    /// </summary>
    public class LocalizationService
    {
        /// <summary>
        /// Primary set. For example, base name tcshext with culture zh-CN gives
        /// tcshext.Resources.zhcn.Resource, since theCurrentCulture removes dashes.
        /// </summary>
        private ResourceManager _rm;
        /// <summary>
        /// Secondary set, used when the primary lookup throws or yields nothing usable.
        /// </summary>
        private ResourceManager _rmFallBack;
        #region Singletone
        private static LocalizationService instance;
        /// <summary>
        /// The culture is read once, here, so a later change of the thread culture does not change
        /// which resource sets this instance uses.
        /// </summary>
        private LocalizationService()
        {
            string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            _rm = new ResourceManager( assemblyName + ".Resources." + theCurrentCulture() + ".Resource", Assembly.GetExecutingAssembly() );
            _rmFallBack = new ResourceManager( assemblyName + ".Properties.Resources", Assembly.GetExecutingAssembly() );
        }

        /// <summary>
        /// Unlike the private constructor, this probes the fallback set with one key. If that
        /// throws, for example MissingManifestResourceException when no such resources are
        /// embedded, the English set replaces it as the fallback.
        /// </summary>
        public LocalizationService( string basename )
        {
            _rm = new ResourceManager( basename + ".Resources." + theCurrentCulture() + ".Resource", Assembly.GetExecutingAssembly() );
            _rmFallBack = new ResourceManager( basename + ".Properties.Resources", Assembly.GetExecutingAssembly() );
            try
            {
                _rmFallBack.GetString( "TBProxy_String_TB" );
            }
            catch
            {
                _rmFallBack = new ResourceManager( basename + ".Resources.en.Resource", Assembly.GetExecutingAssembly() );
            }
        }

        /// <summary>
        /// Built with the private constructor on first access; objects made with a base name are
        /// separate and are not returned here.
        /// </summary>
        public static LocalizationService Instance
        {
            get
            {
                if(instance == null)
                {
                    instance = new LocalizationService();
                }
                return instance;
            }
        }
        #endregion
        #region Properties
        /// <summary>
        /// Exposes the primary set only, with no fallback or placeholder handling.
        /// </summary>
        public ResourceManager Resources
        {
            get
            {
                return _rm;
            }
        }

        #endregion
        #region Methods
        /// <summary>
        /// Each placeholder takes the value of the matching key from the same set the string came
        /// from. If that key is missing, String.Replace with a null value removes the placeholder
        /// from the text.
        /// </summary>
        public string GetString( string strID )
        {
            try
            {
                string loc = _rm.GetString( strID );
                if(loc != null && loc.IndexOf( "[TB]" ) >= 0)
                {
                    loc = loc.Replace( "[TB]", _rm.GetString( "TB" ) );
                }
                if(loc != null && loc.IndexOf( "[TBM]" ) >= 0)
                {
                    loc = loc.Replace( "[TBM]", _rm.GetString( "TBM" ) );
                }
                if(loc != null && loc.IndexOf( "[TBS]" ) >= 0)
                {
                    loc = loc.Replace( "[TBS]", _rm.GetString( "TBS" ) );
                }
                if(loc != null && loc.IndexOf( "[HPTC]" ) >= 0)
                {
                    loc = loc.Replace( "[HPTC]", _rm.GetString( "HPTC" ) );
                }
                // A null, empty or whitespace result moves to the fallback set.
                if(loc == null || loc.Trim() == string.Empty)
                {
                    loc = _rmFallBack.GetString( strID );
                    if(loc != null && loc.IndexOf( "[TB]" ) >= 0)
                    {
                        loc = loc.Replace( "[TB]", _rmFallBack.GetString( "TB" ) );
                    }
                    if(loc != null && loc.IndexOf( "[TBM]" ) >= 0)
                    {
                        loc = loc.Replace( "[TBM]", _rmFallBack.GetString( "TBM" ) );
                    }
                    if(loc != null && loc.IndexOf( "[TBS]" ) >= 0)
                    {
                        loc = loc.Replace( "[TBS]", _rmFallBack.GetString( "TBS" ) );
                    }
                    if(loc != null && loc.IndexOf( "[HPTC]" ) >= 0)
                    {
                        loc = loc.Replace( "[HPTC]", _rmFallBack.GetString( "HPTC" ) );
                    }
                }
                // For ar and he, 1% becomes %1 and 2% becomes %2, so a value of "from 1% to 2%"
                // comes back as "from %1 to %2". This check calls theCurrentCulture, which can
                // also reset the thread culture.
                if(this.theCurrentCulture().Equals( "ar" ) || (this.theCurrentCulture().Equals( "he" )))
                {
                    loc = loc.Replace( "1%", "%1" );
                    loc = loc.Replace( "2%", "%2" );
                }
                return loc;
            }
            catch(Exception)
            {
                // Any exception on the primary path, including one thrown while substituting,
                // restarts the lookup from the fallback set alone; an exception here reaches the
                // caller.
                string loc = _rmFallBack.GetString( strID );
                if(loc != null && loc.IndexOf( "[TB]" ) >= 0)
                {
                    loc = loc.Replace( "[TB]", _rmFallBack.GetString( "TB" ) );
                }
                if(loc != null && loc.IndexOf( "[TBM]" ) >= 0)
                {
                    loc = loc.Replace( "[TBM]", _rmFallBack.GetString( "TBM" ) );
                }
                if(loc != null && loc.IndexOf( "[TBS]" ) >= 0)
                {
                    loc = loc.Replace( "[TBS]", _rmFallBack.GetString( "TBS" ) );
                }
                if(loc != null && loc.IndexOf( "[HPTC]" ) >= 0)
                {
                    loc = loc.Replace( "[HPTC]", _rmFallBack.GetString( "HPTC" ) );
                }
                if(this.theCurrentCulture().Equals( "ar" ) || (this.theCurrentCulture().Equals( "he" )))
                {
                    loc = loc.Replace( "1%", "%1" );
                    loc = loc.Replace( "2%", "%2" );
                }
                return loc;
            }
        }
        /// <summary>
        /// Maps each template type to a resource name; any value not listed maps to an empty name.
        /// </summary>
        public string GetEmailTemplate( EmailTemplateType type )
        {
            string resName = "";
            switch(type)
            {
                case EmailTemplateType.AcceptHTML:
                    resName = "tbacceptHTML";
                    break;
                case EmailTemplateType.AcceptText:
                    resName = "tbacceptText";
                    break;
                case EmailTemplateType.ConfirmHTML:
                    resName = "tbconfirmHTML";
                    break;
                case EmailTemplateType.ConfirmText:
                    resName = "tbconfirmText";
                    break;
                case EmailTemplateType.InviteHTML:
                    resName = "tbinviteHTML";
                    break;
                case EmailTemplateType.InviteText:
                    resName = "tbinviteText";
                    break;
                case EmailTemplateType.DeleteTBHTML:
                    resName = "DeleteTBHTML";
                    break;
                case EmailTemplateType.DeleteTBText:
                    resName = "DeleteTBText";
                    break;
                case EmailTemplateType.TestEmailHTML:
                    resName = "testemailHTML";
                    break;
                case EmailTemplateType.TestEmailText:
                    resName = "testemailText";
                    break;
                default:
                    resName = "";
                    break;
            }

            // Templates are read as string objects. An exception, or a template missing from the
            // primary set, switches to the fallback set.
            try
            {
                return (string)_rm.GetObject( resName ) ?? (string)_rmFallBack.GetObject( resName );
            }
            catch(Exception)
            {
                return (string)_rmFallBack.GetObject( resName );
            }
        }
        /// <summary>
        /// Takes Microsoft standard culture strings and truncates them to as few characters as possible while still remaining ISO-standard
        /// </summary>
        /// <returns></returns>
        public string theCurrentCulture()
        {
            // Worked cases: en-US gives en, pt-BR gives ptbr, nb-NO gives no, and zh-HK gives zhtw
            // after setting the thread's UI culture to zh-TW.
            string c = Thread.CurrentThread.CurrentUICulture.ToString();

            // force lowercase for better codemaintainability 
            c = c.ToLower();

            // AR, BG, CS, DA, DE, EL, EN, ES, ET, FI, FR, HE, HR, HU, IT, JA, KO, LT, LV, NL, NO, PL, PT-BR, PT-PT, RO, RU, SK, SL, SV, TH, TR, ZH-CN, ZH-TW

            if(c == "zh-hans" || c == "zh-cn" || c == "zh-ch" || c == "zh-chs" || c == "zh-sg")
            {
                // The Chinese branches change the thread's UI culture as a side effect, which
                // affects later culture-dependent work on this thread.
                c = "zh-cn";
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(c);
            }
            else if(c == "zh-hant" || c == "zh-tw" || c == "zh-cht" || c == "zh-hk")
            {
                c = "zh-tw";
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(c);
            }
            else if(c == "nb-no" || c == "nn-no")
            {
                // Both Norwegian names map to no, and the thread culture is left unchanged.
                c = "no";
            }
            else if(c == "cy-sr-sp" || c == "lt-sr-sp")
            {
                c = "sr";
            }
            else if(c == "pt-pt" || c == "pt-br")
            {
            }
            else
            {
                c = c.Length < 2 ? c : c.Substring( 0, 2 ); // otherwise, Take the first two characters; the invariant culture's empty name stays empty
                // A bare zh, or any zh-prefixed name not listed above, ends up as zh-cn and resets
                // the thread culture to match.
                if(c == "zh")
                {
                    c = "zh-cn";
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo( "zh-cn" );
                }
            }

            // need to remove dashes for file load checking            
            c = c.Replace( "-", "" );

            // Returned codes are lowercase and contain no dashes, for example zhcn, ptbr or de.
            return c;
        }

        /// <summary>
        /// Picks the address from the code returned by theCurrentCulture, so zh-TW matches zhtw.
        /// Codes without a case, such as en or no, keep the initial address.
        /// </summary>
        public string privacyURI( string culturestr )
        {
            string nLocale = "http://www.vendor.example/us/en/privacy/privacy.html";
            switch(theCurrentCulture().ToLower())
            {
                case "ar": nLocale = "http://www.vendor.example/emea_middle_east/ar/privacy/privacy.html"; break;
                case "bg": nLocale = "http://www.vendor.example/bg/bg/privacy/privacy.html"; break;
                case "zhcn": nLocale = "http://www.vendor.example/cn/zh/privacy/privacy.html"; break;
                case "zhtw": nLocale = "http://www.vendor.example/tw/zh/privacy/privacy.html"; break;
                case "hr": nLocale = "http://www.vendor.example/hr/hr/privacy/privacy.html"; break;
                case "cs": nLocale = "http://www.vendor.example/cz/cs/privacy/privacy.html"; break;
                case "da": nLocale = "http://www.vendor.example/dk/da/privacy/privacy.html"; break;
                case "nl": nLocale = "http://www.vendor.example/be/nl/privacy/privacy.html"; break;
                case "et": nLocale = "http://www.vendor.example/ee/et/privacy/privacy.html"; break;
                case "fi": nLocale = "http://www.vendor.example/fi/fi/privacy/privacy.html"; break;
                case "fr": nLocale = "http://www.vendor.example/fr/fr/privacy/privacy.html"; break;
                case "de": nLocale = "http://www.vendor.example/de/de/privacy/privacy.html"; break;
                case "el": nLocale = "http://www.vendor.example/gr/el/privacy/privacy.html"; break;
                case "he": nLocale = "http://www.vendor.example/il/he/privacy/privacy.html"; break;
                case "hu": nLocale = "http://www.vendor.example/hu/hu/privacy/privacy.html"; break;
                case "it": nLocale = "http://www.vendor.example/it/it/privacy/privacy.html"; break;
                case "ja": nLocale = "http://www.vendor.example/jp/ja/privacy/privacy.html"; break;
                case "ko": nLocale = "http://www.vendor.example/kr/ko/privacy/privacy.html"; break;
                case "lv": nLocale = "http://www.vendor.example/lv/lv/privacy/privacy.html"; break;
                case "lt": nLocale = "http://www.vendor.example/lt/lt/privacy/privacy.html"; break;
                case "nb": nLocale = "http://www.vendor.example/us/en/privacy/privacy.html"; break;
                case "pl": nLocale = "http://www.vendor.example/pl/pl/privacy/privacy.html"; break;
                case "ptbr": nLocale = "http://www.vendor.example/br/pt/privacy/privacy.html"; break;
                case "ptpt": nLocale = "http://www.vendor.example/pt/pt/privacy/privacy.html"; break;
                case "ro": nLocale = "http://www.vendor.example/ro/ro/privacy/privacy.html"; break;
                case "ru": nLocale = "http://www.vendor.example/ru/ru/privacy/privacy.html"; break;
                case "sr": nLocale = "http://www.vendor.example/rs/sr/privacy/privacy.html"; break;
                case "sk": nLocale = "http://www.vendor.example/sk/sk/privacy/privacy.html"; break;
                case "sl": nLocale = "http://www.vendor.example/si/sl/privacy/privacy.html"; break;
                case "es": nLocale = "http://www.vendor.example/es/es/privacy/privacy.html"; break;
                case "sv": nLocale = "http://www.vendor.example/se/sv/privacy/privacy.html"; break;
                case "th": nLocale = "http://www.vendor.example/th/en/privacy/privacy.html"; break;
                case "tr": nLocale = "http://www.vendor.example/tr/tr/privacy/privacy.html"; break;
            }
            return nLocale;
        }

        #endregion

    }
}
