using DigitalPersona.Application.SDK.Plugin;

using tbmgr;
using tbmgr.Model;
using tbmgrplugin.View;

namespace tbmgrplugin {
    /// <summary>
    /// The plug-in's entry, created by the console. It starts tbmgr's AppHelper as the program
    /// does (without the program's main window) and hands out the plug-in's node, whose page is
    /// shown inside the console. It is tbmgr's plug-in object, so it carries its notifications.
    /// </summary>
    public class tbmgrMainPlugin : AppHelper.tbmgrMainPlugin {
        private AppHelper _appHelper;
        private IConsolePage _node = null;

        public tbmgrMainPlugin() {
            _appHelper = new AppHelper();
            _appHelper.Init();
            _appHelper.PostInit();
        }

        /// <summary>
        /// The node the console lists and shows: tbmgr's Gmail settings page. Built on first read,
        /// for the saved profile: the console has no Welcome page to hand it the name and address.
        /// </summary>
        public IConsolePage Node {
            get {
                if (this._node == null) {
                    string name, emailAddress;
                    _appHelper.TBProxy.GetUserProfileSettings(out name, out emailAddress);
                    this._node = new GmailNode(this, _appHelper, new LoginInfo(name, emailAddress));
                }
                return this._node;
            }
        }
    }
}
