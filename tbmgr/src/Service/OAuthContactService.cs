/*
 * Fetches a user's address-book contacts from Yahoo or Google over OAuth and turns the returned
 * feed into name and address pairs. GetContactsOnline picks provider settings from the address's
 * domain through Initial_oAuthPara. It reuses a saved access token when that token belongs to the
 * same address and is at most 3300 seconds old; otherwise it opens a modal sign-in window on the
 * provider's authorization page. PullVerifyCode reads the authorization code out of that page and
 * calls getcontacts, which exchanges the code for an access token when none is held, saves it
 * through TBProxy, downloads the contacts and passes the text to readGooglecontacts or
 * readYahoocontacts. Every step reads and writes the token fields of one shared instance, so Init
 * has to run before the first call.
 */
using System.IO;
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using System.Net;
using System.Net.Sockets;
using System.Web;
using System.Xml;

using tbmgr.BusinessLogic;
using tbmgr.View;
using tbmgr.Exceptions;
using tbmgcpp;


namespace tbmgr.Service
{
	/// <summary>
	/// One shared instance is reached through Instance, and its fields carry provider settings and
	/// token state from one sign-in step to the next, so calls on it depend on what earlier calls
	/// left behind.
	/// </summary>
	public class OAuthContactService
    {
        // For singleton
        private static OAuthContactService _instance;
        /// <summary>
        /// Set only by Init; supplies the proxy, localized strings, message box and owner window
        /// that every other method uses.
        /// </summary>
        private AppHelper _appHelper;

		/// <summary>
		/// Token record exchanged with TBProxy: loaded in Initial_oAuthPara and written back with
		/// SetOAuthToken after each fresh token exchange.
		/// </summary>
		private uiOAUTH outOauthToken = null;
		/// <summary>
		/// The address passed to the current GetContactsOnline call; it is written into the saved
		/// token and typed into the sign-in forms.
		/// </summary>
		private string _useraccount;
		/// <summary>
		/// Owner of the saved token, compared with the requested address to decide whether that
		/// token can be reused.
		/// </summary>
		private string _useremail;
        private string _requesttoken;
        private string _requestsecret;
        /// <summary>
        /// Holds the code read from the sign-in page; Yahoo receives it as oauth_verifier, while
        /// Google and Live exchange it for an access token.
        /// </summary>
        public string _authorizationcode;
        private string _accesstoken;
        private string _accesssecret;
        /// <summary>
        /// Yahoo user id that forms part of the contacts URL; it is loaded from the saved token and
        /// replaced by xoauth_yahoo_guid from the token reply.
        /// </summary>
        private string _yahooguid;
        /// <summary>
        /// Seconds from 1970-01-01 to the moment the access token was obtained, measured with
        /// DateTime.Now; zero means no token.
        /// </summary>
        private long _timestamp;
        private string _clientid;
        private string _clientsecret;
        private string _redirecturi;
        private string _oauthscope;
        /// <summary>
        /// Endpoints and parameter templates per provider, filled by Initial_oAuthPara; the request
        /// methods read the URL fields together with the client id, secret and redirect URI, and
        /// assemble their own query strings.
        /// </summary>
        private string _requesturl;
        private string _requestpara;
        private string _authorizeurl;
        private string _authorizepara;
        private string _accesstokenurl;
        private string _accesstokenpara;
        private string _getcontactsurl;
        private string _getcontactspara;
        /// <summary>
        /// Provider chosen from the email domain; Unknown means no listed domain has matched since
        /// Init.
        /// </summary>
        private enum ClientTypes
        {
            Unknown,
            Yahoo,
            Google,
            Live,
            AOL
        }
        private ClientTypes clientname = ClientTypes.Unknown;
        /// <summary>
        /// One parsed contact: a display name and an email address, either of which may be empty.
        /// </summary>
        public struct contactinfo
        {
            public string _ContactName;
            public string _EmailAddress;
        }
        /// <summary>
        /// Sign-in window created for each run that cannot reuse a token; PullVerifyCode closes it
        /// and sets this field to null.
        /// </summary>
        private oAuthWindow oAuthBrowser;
        /// <summary>
        /// Result list returned by GetContactsOnline; each parse replaces it with a new list.
        /// </summary>
        private List<contactinfo> allcontactsonline;

        /// <summary>
        /// Writes args to MyoAuth.txt, placed next to the desktop folder rather than inside it.
        /// </summary>
        static void SaveoAuthInfo(String args)
        {
            string thedesk = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            thedesk = thedesk.Substring(0, thedesk.Length - 7) + "MyoAuth.txt";
            StreamWriter sw;
            // Both branches start from an empty file, because the StreamWriter constructor
            // overwrites an existing file; the file only ever holds the last string written.
            if (File.Exists(thedesk))
            {
                sw = new StreamWriter(thedesk);
            }
            else
            {
                sw = File.CreateText(thedesk);
            }
            sw.WriteLine(args);
            sw.Close();
        }

        public OAuthContactService()
        {
        }

        /// <summary>
        /// Clears all token and provider state and creates a fresh uiOAUTH, so values from an
        /// earlier user do not carry into the next run.
        /// </summary>
        public void Init(AppHelper appHelper)
        {
            try
            {
                if (appHelper == null)
                {
				    // A null helper is rejected here; all later methods depend on _appHelper being
				    // set.
				    throw new TBMAppException(_appHelper.LocalizationService.GetString("GmailViewModel_TBMAppEXC_FatalErr"));
                }
                _appHelper = appHelper;
				_useremail = "";
                _requesttoken = "";
                _requestsecret = "";
                _authorizationcode = "";
                _accesstoken = "";
                _accesssecret = "";
                _yahooguid = "";
                _timestamp = 0;
                _clientid = "";
                _clientsecret = "";
                _redirecturi = "";
                _oauthscope = "";
                _requesturl = "";
                _requestpara = "";
                _authorizeurl = "";
                _authorizepara = "";
                _accesstokenurl = "";
                _accesstokenpara = "";
                _getcontactsurl = "";
                _getcontactspara = "";
                // Later code writes properties on outOauthToken without creating it, so it must
                // exist from this point on.
                outOauthToken = new uiOAUTH();
                clientname = ClientTypes.Unknown;
            }
            catch (TBMException ex)
            {
                _appHelper.MesgBox.Show(ex.ErrorMesg);
            }
            catch (TBMAppException taex)
            {
                taex.Show();
            }

        }

        /// <summary>
        /// Creates the one shared instance on the first read; the getter does not call Init.
        /// </summary>
        public static OAuthContactService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new OAuthContactService();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Loads the saved token into the fields, then sets the client type, credentials and
        /// endpoints for the given lower-case domain.
        /// </summary>
        private void Initial_oAuthPara(String emaildomain)
        {
            try
            {
                // A TBMException from the proxy is ignored and the fields are copied from whatever
                // outOauthToken already holds; a null result becomes an empty record.
                _appHelper.TBProxy.GetOAuthToken(out outOauthToken);
                if (outOauthToken == null)
                {
                    outOauthToken = new uiOAUTH();
                }
            }
            catch (TBMException)
            {
            }

            if (outOauthToken != null)
            {
                _useremail = outOauthToken.UserEmail;
                _timestamp = outOauthToken.Timestamp;
                _requesttoken = outOauthToken.RequestToken;
                _requestsecret = outOauthToken.RequestSecret;
                _authorizationcode = outOauthToken.AuthorizationCode;
                _accesstoken = outOauthToken.AccessToken;
                _accesssecret = outOauthToken.AccessSecret;
            }
            
            // Domains are matched exactly, so a subdomain or an unlisted domain falls to default,
            // which leaves every field, clientname included, as it was.
            switch (emaildomain)
            {
                case "yahoo.ca":
                case "yahoo.com":
                case "ymail.com":
                case "rocketmail.com":
                    // Only the Yahoo case takes the GUID from the saved token, because the Yahoo
                    // contacts URL is built from it.
                    _yahooguid = outOauthToken.Guid;
                    _clientid = "YOUR_YAHOO_CONSUMER_KEY";
                    _clientsecret = "YOUR_YAHOO_CONSUMER_SECRET";
                    // With oob, Yahoo shows the verifier on its own page instead of redirecting,
                    // and PullVerifyCode reads it from the shortcode element.
                    _redirecturi = "oob";
                    _oauthscope = "";
                    _requesturl = "https://api.login.yahoo.com/oauth/v2/get_request_token";
                    _requestpara = "oauth_version=1.0&oauth_nonce={GenerateNonce}&oauth_timestamp={GenerateTimeStamp}&oauth_signature={_clientsecret+'&'}&oauth_callback={_redirecturi}&oauth_signature_method=PLAINTEXT";
                    _authorizeurl = "https://api.login.yahoo.com/oauth/v2/request_auth";
                    _authorizepara = "oauth_token={_requesttoken}";
                    _accesstokenurl = "https://api.login.yahoo.com/oauth/v2/get_token";
                    _accesstokenpara = "oauth_version=1.0&oauth_nonce={GenerateNonce}&oauth_timestamp={GenerateTimeStamp}&oauth_consumer_key={_clientid}&oauth_signature={_clientsecret+'&'+_requestsecret}&oauth_token={_requesttoken}&oauth_verifier={_authorizationcode}&oauth_signature_method=PLAINTEXT";
                    _getcontactsurl = "https://social.yahooapis.com/v1/user/{_yahooguid}/contacts";
                    _getcontactspara = "count=max&oauth_version=1.0&oauth_nonce={GenerateNonce}&oauth_timestamp={GenerateTimeStamp}&oauth_signature_method=HMAC-SHA1&oauth_consumer_key={_clientid}&oauth_token={_accesstoken}&oauth_verifier={_authorizationcode}&oauth_signature={HashCompute(_clientsecret='&'+_accesssecret)}";
                    clientname = ClientTypes.Yahoo;
                    break;
                case "gmail.com":
                case "corpmail.example":
                    _clientid = "YOUR_GOOGLE_CLIENT_ID";
                    _clientsecret = "YOUR_GOOGLE_CLIENT_SECRET";
                    // This out-of-band URI makes Google show the code inside the page, where
                    // PullVerifyCode reads it from the code element.
                    _redirecturi = "urn:ietf:wg:oauth:2.0:oob";
                    _oauthscope = "https://www.google.com/m8/feeds";
                    _requesturl = "";
                    _requestpara = "";
                    _authorizeurl = "https://accounts.google.com/o/oauth2/auth";
                    _authorizepara = "v=3.0&state=%2Fprofile&scope={_oauthscope}&response_type=code&client_id={_clientid}&redirect_uri={_redirecturi}";
                    _accesstokenurl = "https://accounts.google.com/o/oauth2/token";
                    _accesstokenpara = "code={_authorizationcode}&client_id={_clientid}&client_secret={_clientsecret}&grant_type=authorization_code&redirect_uri={_redirecturi}";
                    _getcontactsurl = "https://www.google.com/m8/feeds/contacts/default/full";
                    _getcontactspara = "count=max&oauth_token={_accesstoken}";
                    clientname = ClientTypes.Google;
                    break;
                case "hotmail.com":
                case "hotmail.co.uk":
                case "outlook.com":
                case "msn.com":
                case "live.com":
                case "live.co.uk":
                    _clientid = "YOUR_LIVE_CLIENT_ID";
                    _clientsecret = "YOUR_LIVE_CLIENT_SECRET";
                    // Live redirects to this desktop address with the code in its query string,
                    // and PullVerifyCode takes the code from there.
                    _redirecturi = "https://oauth.live.com/desktop";
                    _oauthscope = "wl.signin wl.basic";
                    _requesturl = "";
                    _requestpara = "";
                    _authorizeurl = "https://oauth.live.com/authorize";
                    _authorizepara = "state=/profile&scope={_oauthscope}&response_type=code&client_id={_clientid}&redirect_uri={_redirecturi}";
                    _accesstokenurl = "https://oauth.live.com/token";
                    _accesstokenpara = "code={_authorizationcode}&client_id={_clientid}&client_secret={_clientsecret}&grant_type=authorization_code&scope={_oauthscope}&redirect_uri={_redirecturi}";
                    _getcontactsurl = "https://apis.live.net/v5.0/me/contacts";
                    _getcontactspara = "count=max&oauth_token={_accesstoken}";
                    clientname = ClientTypes.Live;
                    break;
                default:
                    break;
            }
        }

		/// <summary>
		/// Returns the contacts for useremail, blocking while a sign-in window is open. An empty
		/// address skips all work and returns whatever list was left from before, possibly null.
		/// </summary>
		public List<contactinfo> GetContactsOnline(String useremail)
        {
            // Allows the single sign-out click that PullVerifyCode performs before it fills in the
            // login form for this run.
            firstlogin = true;
            _useraccount = useremail;
            if (useremail != "")
            {
                long iSec = 0;
                string[] splitemail = useremail.Split('@');
                // An address without @ returns null.
                if (splitemail == null || splitemail.Length < 2 || splitemail[1] == null)
                    return null;
                string email_domain = splitemail[1].ToLower();
                Initial_oAuthPara(email_domain);
                if (clientname == ClientTypes.Yahoo || clientname == ClientTypes.Google)
                {
                    // Age of the saved token in seconds. Both timestamps count from 1970 using
                    // DateTime.Now, so they are comparable. For a token saved 3000 seconds ago for
                    // the same address, iSec is 3000, which is within 3300, so getcontacts runs
                    // without a window. The address comparison is case-sensitive.
                    iSec = (long)DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalSeconds - _timestamp;
                    if (_useremail == useremail && iSec <= 3300)
                    {
                        getcontacts();
                    }
                    else
                    {
                        // Clearing the token fields makes getcontacts perform the full code
                        // exchange once the sign-in page yields a code.
                        _useremail = "";
                        _timestamp = 0;
                        _requesttoken = "";
                        _requestsecret = "";
                        _authorizationcode = "";
                        _accesstoken = "";
                        _accesssecret = "";
                        try
                        {
                            // When a window with the sign-in title already exists,
                            // WinIdle.CloseMessageBox is called with that title before the new
                            // window is created.
                            if (!WinIdle.FindWin(_appHelper.LocalizationService.GetString("OAuthWin_Title")))
                            {
                                oAuthBrowser = new oAuthWindow(this);
                            }
                            else
                            {
                                WinIdle.CloseMessageBox(_appHelper.LocalizationService.GetString("OAuthWin_Title"));
                                oAuthBrowser = new oAuthWindow(this);
                            }
                            // Emptied before the modal sign-in, so a cancelled or failed sign-in
                            // returns an empty list instead of older contacts.
                            allcontactsonline = new List<contactinfo>();
                            // GetYahooToken and GetGoogleToken block in ShowDialog until the
                            // window closes. During that time PullVerifyCode fills the list
                            // through getcontacts, so the return below sees the result.
                            switch (clientname)
                            {
                                case ClientTypes.Yahoo:
                                    GetYahooToken();
                                    break;
                                case ClientTypes.Google:
                                    GetGoogleToken();
                                    break;
                                case ClientTypes.Live:
                                    GetMSLiveToken();
                                    break;
                                default:
                                    break;
                            }
                        }
                        catch (TBMException te)
                        {
                            _appHelper.MesgBox.Show(te.ErrorMesg);
                        }
                        catch
                        {
                            // Any other failure is rethrown as TBMException with
                            // TBGUI_OAUTH_FAILED, and the original exception is not kept.
                            throw new TBMException(TBMgrError.TBGUI_OAUTH_FAILED, _appHelper.LocalizationService.GetString("Common_TBMExcWin_Title"));
                        }

                    }
                }
                else
                {
                    // Only Yahoo and Google continue; every other domain, Live and unmatched ones
                    // included, gets this message and the list from before.
                    _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("OAuth_ErrMsg_ClientsLimited"));
                }
            }
            return allcontactsonline;
        }

        /// <summary>
        /// Obtains an access token if needed, downloads the contact feed for the current provider
        /// and parses it into allcontactsonline.
        /// </summary>
        private void getcontacts()
        {
            // Starts empty, so a failure after this point returns no contacts rather than stale
            // ones.
            allcontactsonline = new List<contactinfo>();
            try
            {
                switch (clientname)
                {
                    // Yahoo runs the verifier exchange only when no access token is cached; a
                    // cached access token is used to sign the contacts request directly.
                    case ClientTypes.Yahoo:
                        {
                        // GetYahooAccessToken returns the normalized URL, the parameter string
                        // that was signed and the HMAC-SHA1 signature, and the request sends
                        // exactly those parameters. When no oauth_token came back, all three are
                        // empty, Create rejects the resulting relative string, and the catch below
                        // turns that into TBMException.
                        string connectionURL;
                        string authstr_part1;
                        string HMACSHA1_signature;

                        GetYahooAccessToken(out connectionURL, out authstr_part1, out HMACSHA1_signature);
                        HttpWebRequest connection1 = (HttpWebRequest)WebRequest.Create(connectionURL + "?" + authstr_part1 + "&oauth_signature=" + HttpUtility.UrlEncode(HMACSHA1_signature));
                        connection1.Method = "GET";
                        using (WebResponse response1 = connection1.GetResponse())
                        {
                            using (StreamReader streamread1 = new StreamReader(response1.GetResponseStream()))
                            {
                                string thePagesouce;
                                thePagesouce = streamread1.ReadToEnd();
                                streamread1.Close();
                                readYahoocontacts(thePagesouce);
                            }
                        }
                        }
                        break;
                    case ClientTypes.Google:
                        if (_accesstoken == "")
                        {
                            // Form-encoded POST for the code exchange, with values sent without
                            // URL encoding; ContentLength has to be set before GetRequestStream is
                            // called.
                            HttpWebRequest connection = (HttpWebRequest)WebRequest.Create(_accesstokenurl);
                            connection.Method = "POST";
                            string authstr = "code=" + _authorizationcode;
                            authstr += "&client_id=" + _clientid;
                            authstr += "&client_secret=" + _clientsecret;
                            authstr += "&redirect_uri=" + _redirecturi;
                            authstr += "&grant_type=authorization_code";
                            byte[] bArray = System.Text.Encoding.UTF8.GetBytes(authstr);
                            connection.ContentType = "application/x-www-form-urlencoded";
                            connection.ContentLength = bArray.Length;
                            Stream inStream = connection.GetRequestStream();
                            inStream.Write(bArray, 0, bArray.Length);

                            using (WebResponse response = connection.GetResponse())
                            {
                                using (StreamReader streamread = new StreamReader(response.GetResponseStream()))
                                {
                                    _accesstoken = streamread.ReadToEnd();
                                    streamread.Close();
                                }
                            }
                            inStream.Close();
                            // Takes the values of the first two fields of the reply. For
                            // {"a":"X","b":"Y"}, splitting on commas gives {"a":"X" and "b":"Y"},
                            // and then the colon and quote splits yield X as the token and Y as
                            // the secret. A reply with a different shape throws, which the
                            // catch-all reports as OAUTH_FAILED.
                            _accesssecret = (_accesstoken.Split(','))[1];
                            _accesstoken = (_accesstoken.Split(','))[0];
                            _accesstoken = (_accesstoken.Split(':'))[1];
                            _accesstoken = (_accesstoken.Split('"'))[1];
                            _accesssecret = (_accesssecret.Split(':'))[1];
                            _accesssecret = (_accesssecret.Split('"'))[1];

                            // Only a non-blank token is timestamped and saved; Guid is cleared
                            // because only Yahoo uses it.
                            if (_accesstoken.Trim() != string.Empty)
                            {
                                _timestamp = (long)(DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
                                if (outOauthToken != null)
                                {
                                    outOauthToken.UserEmail = _useraccount;
                                    outOauthToken.RequestToken = "";
                                    outOauthToken.RequestSecret = "";
                                    outOauthToken.AccessToken = _accesstoken;
                                    outOauthToken.AccessSecret = _accesssecret;
                                    outOauthToken.Guid = "";
                                    outOauthToken.AuthorizationCode = _authorizationcode;
                                    outOauthToken.Timestamp = _timestamp;
                                    if (_appHelper != null && _appHelper.TBProxy != null)
                                    {
                                        _appHelper.TBProxy.SetOAuthToken(outOauthToken);
                                    }
                                }
                            }
                        }
                        // Runs for both a fresh and a reused token; an empty token skips the
                        // download and leaves the list empty.
                        if (_accesstoken != string.Empty)
                        {
                            // The feed is read as plain text and parsed by string search in
                            // readGooglecontacts.
                            HttpWebRequest connection1 = (HttpWebRequest)WebRequest.Create("https://www.google.com/m8/feeds/contacts/default/full?count=max&oauth_token=" + HttpUtility.UrlEncode(_accesstoken));
                            connection1.Method = "GET";
                            WebResponse response1 = connection1.GetResponse();
                            if (response1 != null)
                            {
                                StreamReader streamread1 = new StreamReader(response1.GetResponseStream());
                                if (streamread1 != null)
                                {
                                    string thePagesouce = streamread1.ReadToEnd();
                                    streamread1.Close();
                                    // Parse to get contact information
                                    readGooglecontacts(thePagesouce);
                                }
                            }
                        }
                        break;
                    case ClientTypes.Live:
                        if (_accesstoken == "")
                        {
                            // Live exchanges the code with a GET whose URL-encoded query carries
                            // the code, client credentials, scope and redirect URI.
                            string connectionURL = _accesstokenurl;
                            StringBuilder connection2 = new StringBuilder();
                            connection2.Append("?code=");
                            connection2.Append(HttpUtility.UrlEncode(_authorizationcode));
                            connection2.Append("&client_id=");
                            connection2.Append(HttpUtility.UrlEncode(_clientid));
                            connection2.Append("&client_secret=");
                            connection2.Append(HttpUtility.UrlEncode(_clientsecret));
                            connection2.Append("&grant_type=authorization_code");
                            connection2.Append("&scope=");
                            connection2.Append(HttpUtility.UrlEncode("wl.signin wl.basic"));
                            connection2.Append("&redirect_uri=");
                            connection2.Append(HttpUtility.UrlEncode(_redirecturi));

                            HttpWebRequest connection = (HttpWebRequest)WebRequest.Create(connectionURL + connection2.ToString());
                            connection.Method = "GET";
                            WebResponse response = connection.GetResponse();
                            if (response != null)
                            {
                                StreamReader streamread = new StreamReader(response.GetResponseStream());
                                if (streamread != null)
                                {
                                    _accesstoken = streamread.ReadToEnd();
                                    streamread.Close();
                                }
                            }
                            // Splits on colons: for {"a":"X","b":"Y"} the pieces are {"a", "X","b"
                            // and "Y"}, so piece 1 yields X as the token and piece 2 yields Y as
                            // the secret after the quote split.
                            _accesssecret = (_accesstoken.Split(':'))[2];
                            _accesstoken = (_accesstoken.Split(':'))[1];
                            _accesstoken = (_accesstoken.Split('"'))[1];
                            _accesssecret = (_accesssecret.Split('"'))[1];

                            if (_accesstoken != null && _accesstoken.Trim() != string.Empty)
                            {
                                _timestamp = (long)(DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
                                if (outOauthToken != null)
                                {
                                    outOauthToken.UserEmail = _useraccount;
                                    outOauthToken.RequestToken = "";
                                    outOauthToken.RequestSecret = "";
                                    outOauthToken.AccessToken = _accesstoken;
                                    outOauthToken.AccessSecret = _accesssecret;
                                    outOauthToken.Guid = "";
                                    outOauthToken.AuthorizationCode = _authorizationcode;
                                    outOauthToken.Timestamp = _timestamp;
                                    if (_appHelper != null && _appHelper.TBProxy != null)
                                    {
                                        _appHelper.TBProxy.SetOAuthToken(outOauthToken);
                                    }
                                }
                            }
                        }
                        if (_accesstoken != string.Empty)
                        {
                            HttpWebRequest connection1 = (HttpWebRequest)WebRequest.Create("https://apis.live.net/v5.0/me/contacts?count=max&access_token=" + HttpUtility.UrlEncode(_accesstoken));
                            connection1.Method = "GET";
                            WebResponse response1 = connection1.GetResponse();
                            if (response1 != null)
                            {
                                StreamReader streamread1 = new StreamReader(response1.GetResponseStream());
                                if (streamread1 != null)
                                {
                                    streamread1.Close();
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (TBMException te)
            {
                // A TBMException, including the one thrown by GetYahooAccessToken, is shown here
                // and not passed on, so the caller receives the list as it stood. Any other error
                // reaches the caller as TBMException.
                _appHelper.MesgBox.Show(te.ErrorMesg);
            }
            catch
            {
                throw new TBMException(TBMgrError.TBGUI_OAUTH_FAILED, _appHelper.LocalizationService.GetString("Common_TBMExcWin_Title"));
            }
        }

        /// <summary>
        /// Points the sign-in window at the Live authorization page with scope wl.signin wl.basic
        /// and the desktop redirect, then blocks in DisplayOAuthBrowser until the window closes.
        /// </summary>
        private void GetMSLiveToken()
        {
            try
            {
                string connectionURL = _authorizeurl;
                StringBuilder connection = new StringBuilder();
                connection.Append("?state=");
                connection.Append(HttpUtility.UrlEncode("/profile"));
                connection.Append("&scope=");
                connection.Append(HttpUtility.UrlEncode("wl.signin wl.basic"));
                connection.Append("&response_type=");
                connection.Append(HttpUtility.UrlEncode("code"));
                connection.Append("&client_id=");
                connection.Append(HttpUtility.UrlEncode(_clientid));
                connection.Append("&redirect_uri=");
                connection.Append(HttpUtility.UrlEncode(_redirecturi));

                oAuthBrowser.AuthorizeToken_WB.Source = new Uri(connectionURL + connection.ToString());
                DisplayOAuthBrowser();
            }
            catch (TBMException te)
            {
                _appHelper.MesgBox.Show(te.ErrorMesg);
            }
            catch
            {
                throw new TBMException(TBMgrError.TBGUI_OAUTH_FAILED, _appHelper.LocalizationService.GetString("Common_TBMExcWin_Title"));
            }
        }

        /// <summary>
        /// Opens Google's authorization page and blocks until the window closes; PullVerifyCode
        /// reads the code from the page in the meantime.
        /// </summary>
        private void GetGoogleToken()
        {
            try
            {
                string connectionURL = _authorizeurl;
                StringBuilder connection = new StringBuilder();
                if (connection != null)
                {
                    connection.Append("?v=");
                    connection.Append(HttpUtility.UrlEncode("3.0"));
                    connection.Append("&state=");
                    connection.Append(HttpUtility.UrlEncode("/profile"));
                    connection.Append("&scope=");
                    // Three scopes (contacts, mail and the migration feed) are joined by a literal
                    // +, which a query string reads as a space; _oauthscope lists only the first
                    // of them.
                    connection.Append(HttpUtility.UrlEncode("https://www.google.com/m8/feeds")
                        + "+" + HttpUtility.UrlEncode("https://mail.google.com")
                        + "+" + HttpUtility.UrlEncode("https://apps-apis.google.com/a/feeds/migration/"));
                    connection.Append("&response_type=");
                    connection.Append(HttpUtility.UrlEncode("code"));
                    connection.Append("&client_id=");
                    connection.Append(HttpUtility.UrlEncode(_clientid));
                    connection.Append("&redirect_uri=");
                    connection.Append(HttpUtility.UrlEncode(_redirecturi));
                    oAuthBrowser.AuthorizeToken_WB.Source = new Uri(connectionURL + connection.ToString());
                    DisplayOAuthBrowser();
                }
            }
            catch (TBMException te)
            {
                _appHelper.MesgBox.Show(te.ErrorMesg);
            }
            catch
            {
                throw new TBMException(TBMgrError.TBGUI_OAUTH_FAILED, _appHelper.LocalizationService.GetString("Common_TBMExcWin_Title"));
            }
        }

        /// <summary>
        /// First OAuth 1.0 leg: gets a request token and secret, keeps both for the access
        /// exchange, and opens the authorization page for that token. If the reply has no
        /// oauth_token, no window opens and the caller returns an empty list.
        /// </summary>
        private void GetYahooToken()
        {
            try
            {
                string response = get_request_token(_clientid, _clientsecret);
                NameValueCollection qscoll = HttpUtility.ParseQueryString(response);
                if (qscoll["oauth_token"] != null)
                {
                    _requesttoken = qscoll["oauth_token"];
                    // The request secret is needed later, because the PLAINTEXT signature in
                    // GetYahooAccessToken is the consumer secret and this secret joined by &.
                    _requestsecret = qscoll["oauth_token_secret"];

                    oAuthBrowser.AuthorizeToken_WB.Source = new Uri(_authorizeurl + "?oauth_token=" + _requesttoken);
                    DisplayOAuthBrowser();
                }
            }
            catch (TBMException te)
            {
                _appHelper.MesgBox.Show(te.ErrorMesg);
            }
            catch
            {
                throw new TBMException(TBMgrError.TBGUI_OAUTH_FAILED, _appHelper.LocalizationService.GetString("Common_TBMExcWin_Title"));
            }
        }

        /// <summary>
        /// Gets or reuses the Yahoo access token, then signs the contacts request with HMAC-SHA1
        /// and hands back the URL, parameters and signature to use. All three outputs start empty
        /// and stay empty when no token is available.
        /// </summary>
        private void GetYahooAccessToken(out string NormalUrl, out string NormalPara, out string HMACSHA1_signature)
        {
            NormalUrl = "";
            NormalPara = "";
            HMACSHA1_signature = "";

            oAuthBase2 oOAuthbase2 = new oAuthBase2();
            string connectionURL = _accesstokenurl;
            StringBuilder connection = new StringBuilder();
            connection.Append("?oauth_version=");
            connection.Append(HttpUtility.UrlEncode("1.0"));
            connection.Append("&oauth_nonce=");
            connection.Append(HttpUtility.UrlEncode(oOAuthbase2.GenerateNonce()));		// oauth_nonce
            connection.Append("&oauth_timestamp=");
            connection.Append(HttpUtility.UrlEncode(oOAuthbase2.GenerateTimeStamp()));	// oauth_timestamp
            connection.Append("&oauth_consumer_key=");
            connection.Append(HttpUtility.UrlEncode(_clientid));						// oauth_consumer_key
            connection.Append("&oauth_signature=");	                                    // oauth_signature
            // PLAINTEXT signature: the consumer secret followed by & is encoded as a unit, then
            // the request secret is appended, so secrets s and r are sent as s%26r.
            connection.Append(HttpUtility.UrlEncode(_clientsecret + '&'));
            connection.Append(HttpUtility.UrlEncode(_requestsecret));
            connection.Append("&oauth_token=");
            connection.Append(HttpUtility.UrlEncode(_requesttoken));					// oauth_token
            connection.Append("&oauth_verifier="); 										/// Yahoo: oauth_verifier=authorization code
            connection.Append(_authorizationcode);                                     //  Google: grant_type=authorization_code client_id=  client_secret=  redirect_uri=
            connection.Append("&oauth_signature_method=");								//  Live: grant_type=authorization_code client_id=  client_secret=  Scope=  redirect_uri=
            connection.Append(HttpUtility.UrlEncode("PLAINTEXT"));

            // The request is created even when a cached token exists, but it is only sent in the
            // uncached branch below.
            HttpWebRequest connection1 = (HttpWebRequest)WebRequest.Create(connectionURL + connection.ToString());
            connection1.Method = "GET";
            try
            {
                NameValueCollection qscoll = null;
                bool cached = _accesstoken != "";
                if (cached)
                {
                    qscoll = new NameValueCollection();
                    qscoll["oauth_token"] = _accesstoken;
                    qscoll["oauth_token_secret"] = _accesssecret;
                    qscoll["xoauth_yahoo_guid"] = _yahooguid;
                }
                else
                {
                    using (WebResponse response1 = connection1.GetResponse())
                    {
                        using (StreamReader streamread1 = new StreamReader(response1.GetResponseStream()))
                        {
                            // The reply is read as a query string, for example
                            // oauth_token=T&oauth_token_secret=S&xoauth_yahoo_guid=G, giving the
                            // same three keys the cached branch fills.
                            qscoll = HttpUtility.ParseQueryString(streamread1.ReadToEnd());
                        }
                    }
                }

                // Without oauth_token in the reply, all three outputs stay empty. Request token,
                // request secret and GUID are persisted here as well; a later cached run signs
                // with the stored access token without repeating this exchange.
                if (qscoll["oauth_token"] != null)
                {
                    _accesstoken = qscoll["oauth_token"];
                    _accesssecret = qscoll["oauth_token_secret"];
                    _yahooguid = qscoll["xoauth_yahoo_guid"];
                    if (!cached)
                    {
                        _timestamp = (long)(DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
                        outOauthToken.UserEmail = _useraccount;
                        outOauthToken.RequestToken = _requesttoken;
                        outOauthToken.RequestSecret = _requestsecret;
                        outOauthToken.AccessToken = _accesstoken;
                        outOauthToken.AccessSecret = _accesssecret;
                        outOauthToken.Guid = _yahooguid;
                        outOauthToken.AuthorizationCode = _authorizationcode;
                        outOauthToken.Timestamp = _timestamp;

                        if (_appHelper != null && _appHelper.TBProxy != null)
                        {
                            _appHelper.TBProxy.SetOAuthToken(outOauthToken);
                        }
                    }
 
                    // Construct Signature from here.
                    connectionURL = "https://social.yahooapis.com/v1/user/" + _yahooguid + "/contacts?";
                    Uri connectionUri = new Uri(connectionURL);
                    // The signed contacts request gets its own timestamp and nonce, separate from
                    // those used in the token exchange above.
                    string str_GenerateTimeStamp = oOAuthbase2.GenerateTimeStamp();
                    string str_nonce = oOAuthbase2.GenerateNonce();
                    // HMACSHA1
                    string type_httpmethod = "GET";
                    // Localized text passed to GenerateSignature for an unsupported signature
                    // type; HMACSHA1 is the type requested.
                    string type_unkownsign = _appHelper.LocalizationService.GetString("OAuth_ErrMsg_UnknowSignatureType");
                    SignatureTypes type_sign = SignatureTypes.HMACSHA1;
                    // NormalUrl and NormalPara come back from GenerateSignature, so the request
                    // getcontacts builds matches what was signed.
                    HMACSHA1_signature = oOAuthbase2.GenerateSignature(connectionUri, _clientid, _clientsecret, _accesstoken, _accesssecret,
                                                           type_httpmethod, str_GenerateTimeStamp, str_nonce, type_sign, type_unkownsign, out NormalUrl, out NormalPara);
                }
            }
            catch
            {
                // Network, parse and signing failures all become TBMException, which getcontacts
                // shows in a message box.
                throw new TBMException(TBMgrError.TBGUI_OAUTH_FAILED, _appHelper.LocalizationService.GetString("Common_TBMExcWin_Title"));
            }
        }

        /// <summary>
        /// Sends the request-token call signed PLAINTEXT with only the consumer secret, asks for
        /// the out-of-band callback, and returns the raw reply body for GetYahooToken to parse.
        /// </summary>
        private string get_request_token(string consumer_key, string consumer_secret)
        {
            try
            {
                oAuthBase2 oOAuthbase2 = new oAuthBase2();
                string connectionURL = _requesturl;
                StringBuilder connection = new StringBuilder();
                connection.Append("?oauth_version=");
                connection.Append(HttpUtility.UrlEncode("1.0"));
                connection.Append("&oauth_nonce=");
                connection.Append(HttpUtility.UrlEncode(oOAuthbase2.GenerateNonce()));		// oauth_nonce
                connection.Append("&oauth_timestamp=");
                connection.Append(HttpUtility.UrlEncode(oOAuthbase2.GenerateTimeStamp()));	// oauth_timestamp
                connection.Append("&oauth_consumer_key=");
                connection.Append(HttpUtility.UrlEncode(consumer_key));						// oauth_consumer_key
                connection.Append("&oauth_signature=");	 									// oauth_signature
                // With no token secret yet, the signature is the consumer secret plus an encoded
                // &, so s becomes s%26.
                connection.Append(HttpUtility.UrlEncode(consumer_secret + '&'));
                connection.Append("&oauth_callback="); 										//  Out of Band: oauth_callback=oob
                connection.Append(HttpUtility.UrlEncode("oob"));	                        //  redirect_uri=
                connection.Append("&oauth_signature_method=");								//  Google: response_type=  scope=  state=  v=  client_id=  redirect_uri=  
                connection.Append(HttpUtility.UrlEncode("PLAINTEXT"));						//  Live:  state=  scope=  response_type=  client_id=  redirect_uri=

                HttpWebRequest connection1 = (HttpWebRequest)WebRequest.Create(connectionURL + connection.ToString());
                connection1.Method = "GET";
                using (WebResponse response1 = connection1.GetResponse())
                {
                    using (StreamReader streamread1 = new StreamReader(response1.GetResponseStream()))
                    {
                        return streamread1.ReadToEnd();
                    }
                }
            }
            catch
            {
                throw new TBMException(TBMgrError.TBGUI_OAUTH_FAILED, _appHelper.LocalizationService.GetString("Common_TBMExcWin_Title"));
            }
        }

        /// <summary>
        /// Builds the contact list from the Google feed text by string search rather than an XML
        /// parser.
        /// </summary>
        public void readGooglecontacts(string xml)
        {
            allcontactsonline = new List<contactinfo>();
            string[] firstcuts = xml.Split(new string[] { "<entry>" }, StringSplitOptions.RemoveEmptyEntries);
            int len = firstcuts.Length;
            // Piece 0 is the feed header before the first <entry>, so parsing starts at 1; a feed
            // with no entries gives an empty list.
            for (int i = 1; i < len; i++)
            {
                string contactname = "";
                string contactemail = "";
                // Takes the text after <title and then the part between the first > and </title>.
                // For <title type='text'>Ann</title> this gives Ann; an empty title gives an empty
                // name.
                contactname = firstcuts[i].Substring(firstcuts[i].IndexOf("<title") + 6, firstcuts[i].Length - firstcuts[i].IndexOf("<title") - 6);
                if (contactname != null && contactname.Trim() != "")
                {
                    contactname = contactname.Substring(contactname.IndexOf(">") + 1, contactname.IndexOf("</title>") - contactname.IndexOf(">") - 1);
                }
                if (firstcuts[i].IndexOf("address='") != -1)
                {
                    contactemail = firstcuts[i].Substring(firstcuts[i].IndexOf("address='") + 9, firstcuts[i].Length - firstcuts[i].IndexOf("address='") - 9);
                    contactemail = contactemail.Substring(0, contactemail.IndexOf("'"));
                }
                if (contactname.Trim() == "")
                { 
                    contactname = contactemail.Split('@')[0];
                }
                contactinfo item = new contactinfo()
                {
                    _ContactName = contactname,
                    _EmailAddress = contactemail
                };
                allcontactsonline.Add(item);
            }
        }

        /// <summary>
        /// Builds the contact list from the Yahoo contacts text, using string search for each
        /// contact's nickname, name and email and a small XML load for the name parts.
        /// </summary>
        public void readYahoocontacts(string xml)
        {
            allcontactsonline = new List<contactinfo>();
            string[] firstcuts = xml.Split(new string[] { "<contact yahoo:uri=" }, StringSplitOptions.RemoveEmptyEntries);
            int len = firstcuts.Length;
            // Declared outside the loop and reset at its end, so each contact starts with empty
            // parts and no value carries over from the previous one.
            string firstname = "";
            string middlename = "";
            string lastname = "";
            string contactnick = "";
            string contact_email = "";
            // Piece 0 is the text before the first contact, so parsing starts at 1.
            for (int i = 1; i < len; i++)
            {
                if (firstcuts[i].IndexOf("<type>nickname</type><value>") != -1)
                {
                    string[] splitnick = firstcuts[i].Split(new string[] { "<type>nickname</type><value>" }, StringSplitOptions.RemoveEmptyEntries);
                    // The nickname is the text after the nickname marker up to the next </value>.
                    contactnick = splitnick[1].Substring(0, splitnick[1].IndexOf("</value>"));
                }
                if (firstcuts[i].IndexOf("<type>name</type><value>") != -1)
                {
                    string[] splitname = firstcuts[i].Split(new string[] { "<type>name</type><value>", "" }, StringSplitOptions.RemoveEmptyEntries);
                    // Keeps everything up to and including the first </value> (8 characters) and
                    // puts <value> in front, rebuilding one element; for example
                    // <givenName>Ann</givenName></value> becomes
                    // <value><givenName>Ann</givenName></value>.
                    string valuexml = "<value>" + splitname[1].Substring(0, (splitname[1].IndexOf("</value>") + 8));
                    XmlDocument docu = new XmlDocument();
                    // With no resolver, the loader fetches no external DTDs or entities while
                    // reading this fragment.
                    docu.XmlResolver = null;
                    docu.LoadXml(valuexml);
                    XmlNode rootNode = docu.SelectSingleNode("value");
                    XmlNodeList reviseNodeList = rootNode.ChildNodes;
                    foreach (XmlNode child in reviseNodeList)
                    {
                        if (child.Name == "givenName")
                            firstname = child.InnerText;
                        if (child.Name == "middleName")
                            middlename = child.InnerText;
                        if (child.Name == "familyName")
                            lastname = child.InnerText;
                    }
                }
                string maybeemail = "<type>email</type><value>";
                if (firstcuts[i].IndexOf(maybeemail) != -1)
                {
                    // The email is the text after the email marker up to the next </value>; a
                    // contact without one keeps an empty address.
                    contact_email = firstcuts[i].Substring(firstcuts[i].IndexOf(maybeemail) + maybeemail.Length, firstcuts[i].Length - firstcuts[i].IndexOf(maybeemail) - maybeemail.Length);
                    contact_email = contact_email.Substring(0, contact_email.IndexOf("</value>"));
                }
                // Nickname, then given, middle and family names separated by spaces: Al, Alan, no
                // middle name and Poe give "Al | Alan  Poe".
                string thename = contactnick.Trim() == "" ? "" : (contactnick + " | ");
                thename += firstname + " " + middlename + " " + lastname;
                contactinfo item = new contactinfo() 
                { 
                    _ContactName = thename.Trim() == "" ? (contact_email.IndexOf("@") != -1 ? contact_email.Substring(0, contact_email.IndexOf("@")) : contact_email) : thename, 
                    _EmailAddress = contact_email 
                };
                allcontactsonline.Add(item);
                contactnick = "";
                firstname = "";
                middlename = "";
                lastname = "";
                contact_email = "";
            }
        }

		/// <summary>
		/// Returns at once when there is no window, for example after PullVerifyCode has closed it
		/// and set it to null.
		/// </summary>
		void DisplayOAuthBrowser()
		{
            if (oAuthBrowser == null)
                return;

            // ShowDialog makes the sign-in modal over TheCurrentRunningView and blocks the caller
            // until it closes.
            Window parentWindowObject = _appHelper.TheCurrentRunningView;
            oAuthBrowser.Owner = parentWindowObject;
            oAuthBrowser.ShowDialog();
        }

        /// <summary>
        /// True from the start of each GetContactsOnline run until PullVerifyCode first fills in a
        /// login form.
        /// </summary>
        bool firstlogin;
		/// <summary>
		/// Inspects the sign-in page: when it holds the code, stores it, closes the window and, for
		/// Yahoo and Google, downloads the contacts; when it shows a login form, prefills the
		/// user's address. Errors not handled inside a case are swallowed by the final catch, so an
		/// unexpected page leaves the window open.
		/// </summary>
		public void PullVerifyCode()
        {
            try
            {
                string str;
                Action wi = null;
                Action ax = null;
                // The page DOM is accessed dynamically, so a missing element or member throws at
                // run time; the inner catch blocks rely on this to tell a login form from a page
                // holding the code.
                dynamic htmldocument = oAuthBrowser.AuthorizeToken_WB.Document;
                switch (clientname)
                {
                    case ClientTypes.Yahoo:
                        try
                        {
                            dynamic veriredirect = htmldocument.getElementById("shortcode");
                            // When shortcode is missing or has no text, the call throws and
                            // control goes to the bare catch, which handles the login form.
                            if ((_authorizationcode = (veriredirect.innerText).ToString()) != null)
                            {
                                // The browser is sent to the Yahoo logout address before the
                                // window is closed.
                                oAuthBrowser.AuthorizeToken_WB.Source = new Uri("http://login.yahoo.com/config/login?logout=1&.direct=1");
				                wi = delegate { Thread.Sleep(50); oAuthBrowser.AuthorizeToken_WB.Navigate("about:blank"); oAuthBrowser.Close(); oAuthBrowser = null; };
                                // The close is queued on the current dispatcher, so it only runs
                                // after this method returns, by which time getcontacts has already
                                // finished synchronously.
                                Dispatcher.CurrentDispatcher.BeginInvoke(wi);
                                getcontacts();
                            }
                        }
                        catch (TBMException te)
                        {
                            _appHelper.MesgBox.Show(te.ErrorMesg);
                        }
                        catch
                        {
                            // The sign-out element is clicked only before the first form fill of
                            // this run, so a returning page does not sign out again.
                            if (htmldocument.getElementById("ygmasignout") != null && firstlogin)
                            {
                                htmldocument.getElementById("ygmasignout").click();
                            }
                            if (htmldocument.getElementById("username") != null)
                            {
                                firstlogin = false;
                                htmldocument.getElementById("username").setAttribute("value", _useraccount);
                                htmldocument.getElementById("persistent").setAttribute("checked", false);
                                // Focusing the password field is deferred through the dispatcher
                                // with a 50 ms sleep instead of happening during this call.
                                ax = delegate { Thread.Sleep(50); htmldocument.getElementById("passwd").focus(); };
                                Dispatcher.CurrentDispatcher.BeginInvoke(ax);
                            }
                        }
                        break;
                    case ClientTypes.Google:
                        try
                        {
                            dynamic veriredirect = htmldocument.getElementById("code");
                            // The code comes from the value attribute of the code element; if that
                            // element is missing, control goes to the bare catch below.
                            if ((_authorizationcode = (veriredirect.getAttribute("value")).ToString()) != null)
                            {
                                // The gb_71 element is clicked when present before the window is
                                // closed.
                                if (htmldocument.getElementById("gb_71") != null)
                                {
                                    htmldocument.getElementById("gb_71").click();
                                }
                                ax = delegate { Thread.Sleep(50); oAuthBrowser.AuthorizeToken_WB.Navigate("about:blank"); oAuthBrowser.Close(); oAuthBrowser = null; };
                                Dispatcher.CurrentDispatcher.BeginInvoke(ax);
                                getcontacts();
                            }
                        }
                        catch (TBMException te)
                        {
                            _appHelper.MesgBox.Show(te.ErrorMesg);
                        }
                        catch
                        {
                            if (htmldocument.getElementById("gb_71") != null && firstlogin)
                            {
                                htmldocument.getElementById("gb_71").click();
                            }
                            // A login form is recognised by its Email field, which is prefilled
                            // with the user's address before focus moves to Passwd.
                            if (htmldocument.getElementById("Email") != null)
                            {
                                firstlogin = false;
                                htmldocument.getElementById("Email").setAttribute("value", _useraccount);
                                ax = delegate { Thread.Sleep(50); htmldocument.getElementById("Passwd").focus(); };
                                Dispatcher.CurrentDispatcher.BeginInvoke(ax);
                            }
                        }
                        break;
                    case ClientTypes.Live:
                        {
                            // Writes the user's address into the idDiv_PWD_UsernameExample element
                            // when it exists.
                            dynamic txtusernameoremail = htmldocument.getElementById("idDiv_PWD_UsernameExample");
                            if (txtusernameoremail != null)
                            {
                                txtusernameoremail.setAttribute("value", _useraccount);
                            }
                            str = oAuthBrowser.AuthorizeToken_WB.Source.ToString();
                            if (str.IndexOf("?code=") != -1)
                            {
                                _authorizationcode = str.Substring(str.IndexOf("?code=") + 6, str.IndexOf("&") - str.IndexOf("?code=") - 6);
                                // The Live case only stores the code and closes the window; it
                                // does not call getcontacts.
                                oAuthBrowser.Close();
                                oAuthBrowser = null;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch
            { }
        }
	}
}
