/*
 * Backs the page shown after a new TB is created. It stores the given name, asks the proxy whether
 * exactly one TB repository exists, and on Done navigates home. When that check found exactly one,
 * it first sets HomeWarningVisibility to Visible. Its text properties build a success message by
 * substituting a name for "%1". They also map the proxy's confirmation setting (0, 1 or 2) to a
 * mode label and a video path. The one-argument constructor does not call OnLoadVM, so _TBName
 * stays empty and isfirsttc stays false until OnLoadVM runs.
 */
using System;
using System.Windows.Input;
using System.Windows;
using System.Collections.Generic;

using tbmgr.Common;
using tbmgr.Model;
using tbmgr.Service;
using tbmgr.Exceptions;

namespace tbmgr.ViewModel
{
    public class NewTBCreatedViewModel : ViewModelBase
    {
        private ICommand _doneCommand;

        /// <summary>
        /// Stays empty until OnLoadVM receives a non-null name; the success message uses it only in
        /// stand-alone mode.
        /// </summary>
        private string _TBName = string.Empty;

        /// <summary>
        /// Becomes true only when exactly one repository exists; nothing in this class resets it to
        /// false.
        /// </summary>
        private bool isfirsttc = false;
        
        /// <summary>
        /// TBName must be a string or null; any other type makes the cast in OnLoadVM throw
        /// InvalidCastException.
        /// </summary>
        public NewTBCreatedViewModel(AppHelper appHelper, Object TBName)
            : base(appHelper, ListenerType.CommandLineListener)
        {

            if (null != _appHelper)
            {
                _appHelper.CurrentVM = this;
            }

            OnLoadVM(TBName);            
        }

        public NewTBCreatedViewModel(AppHelper appHelper)
            : base(appHelper, ListenerType.CommandLineListener)
        {

            if (null != _appHelper)
            {
                _appHelper.CurrentVM = this;
            }



        }

        /// <summary>
        /// A null argument keeps the previous _TBName, but IsFirstTC runs on every call.
        /// </summary>
        public override void OnLoadVM(object TBName)
        {
            base.OnLoadVM(TBName);
            if (TBName != null)
            {
                _TBName = (string)TBName;
            }

            IsFirstTC();
        }


        public ICommand DoneCommand
        {
            get
            {
                return _doneCommand ?? (_doneCommand = new CommandBase(o => Done()));
            }
        }

        /// <summary>
        /// Does nothing when _appHelper is null; otherwise the warning is set before navigation,
        /// while this view model is still current.
        /// </summary>
        private void Done()
        {
            if (_appHelper != null)
            {
                if (isfirsttc == true)
                {
                    HomeWarningVisibility = Visibility.Visible;
                }

                _appHelper.NavTo(AppHelper.ViewID.Home, null, true);
            }
        }

        /// <summary>
        /// A negative proxy result counts as failure and leaves the flag alone. With a count of 1
        /// the flag becomes true; with 0 or 2 it is left unchanged.
        /// </summary>
        private void IsFirstTC()
        {
            List<TBRepository> TBList = null;

            if (0 > (_appHelper.TBProxy.GetAllTBRepositories(out TBList)))
            {
                //Nothing
            }
            else
            {
                if (null != TBList)
                {
                    if (1 == TBList.Count)
                    {
                        isfirsttc = true;
                    }
                }
            }
        }

        #region RES Properties

        public string RES_NewTBCreateWin_Title
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Window_Title");
            }
        }

        public string RES_NewTBCreateWin_Label_TB
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Label_TB");
            }
        }

        /// <summary>
        /// Stand-alone mode substitutes _TBName, and other modes substitute _appHelper.NewTCName.
        /// Replace swaps every "%1", so a template "%1 ready" with the name Alpha gives "Alpha
        /// ready", followed by a space and the next-step text.
        /// </summary>
        public string RES_NewTBCreateUC_Label_NewTBSuccessfully
        {
            get
            {
                if (_appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE)
                {
                    return _appHelper.LocalizationService.GetString("NewTBCreatedWin_Label_NewTBInviteSuccessful").Replace("%1", _TBName)
                        + " " + _appHelper.LocalizationService.GetString("TBDetailUC_InviteeMsg_NextStepReviewRespond");
                }
                else
                {
                    return _appHelper.LocalizationService.GetString("NewTBCreatedWin_Label_NewTBInviteSuccessful").Replace("%1", _appHelper.NewTCName)
                        + " " + _appHelper.LocalizationService.GetString("TBDetailUC_InviteeMsg_NextStepReviewRespond");
                }
            }
        }

        public string RES_NewTBCreateUC_Button_Done
        {
            get
            {
                return _appHelper.LocalizationService.GetString("NewTBCreateUC_Button_Done");
            }
        }


        public string RES_Nav_Home
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_NavHyperL_Home");
            }
            set
            {
                //no need to implement setter
            }
        }

        public string RES_NewTBCreatedWin_CurrentPageName
        {
            get
            {
                return _appHelper.LocalizationService.GetString("NewTBWin_NavHistory_NewTB") +
                       " : " +
                       _appHelper.LocalizationService.GetString("NewTBCreatedWin_NavHistory_NewTBCompleted");
            }
        }
        
        /// <summary>
        /// Queries the proxy on every get; any setting other than 0, 1 or 2 returns an empty
        /// string.
        /// </summary>
        public string RES_ConfirmationContent
        {
            get
            {
                string sConfirmation = string.Empty;

                int Confirmation;
                _appHelper.TBProxy.GetConfirmationSetting(out Confirmation);

                switch (Confirmation)
                {
                    case 0:
                        sConfirmation = _appHelper.LocalizationService.GetString("SettingsUC_Preferences_AutoConf");
                        break;
                    case 1:
                        sConfirmation = _appHelper.LocalizationService.GetString("SettingsUC_Preferences_ManualConf");
                        break;
                    case 2:
                        sConfirmation = _appHelper.LocalizationService.GetString("SettingsUC_Preferences_Verify");
                        break;
                }

                return sConfirmation;
            }           
        }

        /// <summary>
        /// Uses the same 0–2 mapping as RES_ConfirmationContent, but gives a video file under
        /// OurUglyUI. The pieces are joined with no separator inserted, and any other setting
        /// returns an empty string.
        /// </summary>
        public String NewTBCreatedWMV
        {
            get
            {
                string sWMV = string.Empty;
          
                int Confirmation;
                _appHelper.TBProxy.GetConfirmationSetting(out Confirmation);

                    switch (Confirmation)
                    {
                        case 0:
                            sWMV = _appHelper.OurUglyUI + "Video\\Automatic Confirmation.wmv";
                            break;
                        case 1:
                            sWMV = _appHelper.OurUglyUI + "Video\\Manual Confirmation.wmv";
                            break;
                        case 2:
                            sWMV = _appHelper.OurUglyUI + "Video\\Verify.wmv";
                            break;
                    }

                return sWMV;
            }
        }

        #endregion


        /// <summary>
        /// Only delegates to the base class.
        /// </summary>
        public override void ResumeListeners()
        {
            base.ResumeListeners();
        }

        protected override void OnClose()
        {
            base.OnClose();
        }

    }
}
