/*
 * A console page node for the welcome step that builds a GmailPage from the plugin, helper and
 * optional object passed in, and supplies its icon, names and a help command.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using tbmgr;
using tbmgr.Common;

using HP.SupportFramework.Types;
using System.Windows.Forms;
using System.IO;

namespace tbmgrplugin.View
{
    class GmailNode : TBConsolePageBase
    {
        AppHelper _appHelper;
        tbmgrMainPlugin _plugin;
        object _obj;
        public GmailNode(tbmgrMainPlugin plugin, AppHelper appHelper, object obj = null)
        {
            _plugin = plugin;
            _appHelper = appHelper;
            _obj = obj;
            // A fresh GUID per instance gives each node a distinct id, even for repeated welcome
            // pages.
            this._uniqueId = Guid.NewGuid().ToString();
            _formalName = _appHelper.LocalizationService.GetString("SettingUC_About_ProductName");
            _friendlyName = _appHelper.LocalizationService.GetString("WelcomWin_Breadcrumbs_Welcome");
            _description = "";
        }

        protected override ImageSource GetIcon()
        {
            return new BitmapImage(new Uri("/tbmgrplugin;component/Resources/HPClientSecurityDashboard.png",
                UriKind.Relative));
        }

        protected override System.Windows.Controls.Page GetPage()
        {
            // A new page is built on every call, each with the same stored object.
            return new GmailPage(_plugin, _appHelper, _obj);
        }
        public override ICommand ShowHelp
        {
            get
            {
                return new CommandBase((o) =>
                {
                    // Looks for the help file under the current culture's folder and falls back to
                    // the "en" folder when that file is missing, then opens topic id "1003". Each
                    // get returns a new command.
                    string chmFile = _appHelper.OurUglyUI + "Help\\" + _appHelper.LocalizationService.theCurrentCulture() + "\\HPTCHelp.chm";
                    if (!File.Exists(chmFile))
                    {
                        chmFile = _appHelper.OurUglyUI + "\\Help\\en\\HPTCHelp.chm";
                    }
                   
                    System.Windows.Forms.Help.ShowHelp(null, chmFile, HelpNavigator.TopicId, "1003");
                });
            }
        }   
    }
}
