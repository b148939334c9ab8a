/*
 * Decides whether usage data may be sent and sends it through one shared TBReporting object. Init
 * has to run first, because nearly every other method reads the _appHelper it stores. Init works
 * out whether the support framework is usable, creates the reporting object, derives the version
 * and product name from localized text, and reads the consent value (CIP). The consent value sets
 * IsTBMHPUsageTrackEnabled, and SendFeedback and SendUsageReport act only when both that flag and
 * SupportFrameworkInstalled are true. The outcome of each call is recorded as a localized message
 * in _status, and the wrapped entry points catch exceptions into that message instead of throwing.
 */
using HP.SupportFramework.HPSFReporting;
using System;
using System.ServiceProcess;
using System.Text;

namespace tbmgr.Service
{
    public class HPUsageTrackingService
    {
        /// <summary>
        /// Created on the first read of Instance and returned on every later read.
        /// </summary>
        private static HPUsageTrackingService _instance;
        /// <summary>
        /// Written only by SetHPSupportFrameworkInstalledFlag during Init, and checked before every
        /// consent read or send.
        /// </summary>
        private bool _supportFrameworkInstalled = false;
        /// <summary>
        /// Supplies LocalizationService and TBProductType. It stays null until Init, so any method
        /// that reads localized text before Init throws a NullReferenceException.
        /// </summary>
        protected AppHelper _appHelper;
        /// <summary>
        /// Created in SetHPSupportFrameworkInstalledFlag. It stays null if TBReporting construction
        /// throws, and then SafegetCIP, SafesetCIP, LogUsage and SafeSendFeedback do nothing.
        /// </summary>
        private TBReporting _report;
        /// <summary>
        /// Last outcome text. It is built from localized strings whose %1 and %2 markers are
        /// replaced with return codes, exception messages or send-error text.
        /// </summary>
        private string _status;
        private string _appVersion;
        private string _appProductName;
        /// <summary>
        /// Localized text for the last consent value read by SafegetCIP. The default branch leaves
        /// it unchanged.
        /// </summary>
        private string _CIPStatus;
        /// <summary>
        /// False until SafegetCIP or SafesetCIP sets it. SendFeedback and SendUsageReport do
        /// nothing while it is false.
        /// </summary>
        private bool _isTBMHPUsageTrackEnabled;
        public bool SupportFrameworkInstalled
        {
            get
            {
                return _supportFrameworkInstalled;
            }
            set
            {
                _supportFrameworkInstalled = value;
            }
        }

        public bool IsTBMHPUsageTrackEnabled
        {
            get
            {
                return _isTBMHPUsageTrackEnabled;
            }
            set
            {
                _isTBMHPUsageTrackEnabled = value;
            }
        }
        /// <summary>
        /// Each group N from 1 to 7 follows one pattern: UNUSED is -N*1000, SUCCESS is N*1000 and
        /// FAILED is N*1000+1. For example, group 3 gives -3000, 3000 and 3001.
        /// </summary>
        public readonly int enD_1_UNUSED = -1000;
        public readonly int enD_1_SUCCESS = 1000;
        public readonly int enD_1_FAILED = 1001;

        public readonly int enD_2_UNUSED = -2000;
        public readonly int enD_2_SUCCESS = 2000;
        public readonly int enD_2_FAILED = 2001;

        public readonly int enD_3_UNUSED = -3000;
        public readonly int enD_3_SUCCESS = 3000;
        public readonly int enD_3_FAILED = 3001;

        public readonly int enD_4_UNUSED = -4000;
        public readonly int enD_4_SUCCESS = 4000;
        public readonly int enD_4_FAILED = 4001;

        public readonly int enD_5_UNUSED = -5000;
        public readonly int enD_5_SUCCESS = 5000;
        public readonly int enD_5_FAILED = 5001;

        public readonly int enD_6_UNUSED = -6000;
        public readonly int enD_6_SUCCESS = 6000;
        public readonly int enD_6_FAILED = 6001;

        public readonly int enD_7_UNUSED = -7000;
        public readonly int enD_7_SUCCESS = 7000;
        public readonly int enD_7_FAILED = 7001;
        /// <summary>
        /// Objects built here are separate from the one returned by Instance and have no state
        /// until their own Init runs.
        /// </summary>
        public HPUsageTrackingService()
        { }

        /// <summary>
        /// The flag is set first because that step creates _report, which the block below checks
        /// before initializing it and reading consent.
        /// </summary>
        public void Init(AppHelper appHelper)
        {
            _appHelper = appHelper;
            SetHPSupportFrameworkInstalledFlag();
            _appVersion = _appHelper.LocalizationService.GetString("SettingUC_About_Version");
            // Keeps the version text from the first '8' onward, e.g. "Version 8.2.1" becomes
            // "8.2.1". If the text holds no '8', the whole text is kept.
            int charLocation = Math.Max(_appVersion.IndexOf('8'), 0);
            // Takes everything from charLocation to the end. For "Version 8.2.1" the length is 13
            // and '8' is at index 8, so 5 characters remain.
            int charRightLength = _appVersion.Length - charLocation;
            _appVersion = _appVersion.Substring(charLocation, charRightLength);
            _appProductName = _appHelper.LocalizationService.GetString("SettingUC_About_ProductName");
            // Null here only when TBReporting construction failed. In that case consent is never
            // read and tracking stays disabled.
            if (_report != null)
            {
                _report.Init(_appProductName, _appVersion);
                // Reads the CIP value, which sets IsTBMHPUsageTrackEnabled. Until this runs,
                // tracking stays disabled.
                CheckUsageTrackingState();
            }
        }

        public static HPUsageTrackingService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new HPUsageTrackingService();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Works in two passes. For the stand-alone product, the first pass sets the flag from
        /// whether the named Windows service is running. The second pass creates the reporting
        /// object and, if the framework version meets the minimum, checks the service again for
        /// stand-alone or sets true for other product types. If the version is null or too low, the
        /// first-pass result stands.
        /// </summary>
        private void SetHPSupportFrameworkInstalledFlag()
        {

            // Reset first so that a repeated Init starts from false.
            SupportFrameworkInstalled = false;
            // Controls the catch at the end. For stand-alone it is true, so an exception keeps the
            // service-based result. For other types it is false, so an exception clears the flag.
            bool boolTryServiceFirst = false;
            if ((_appHelper != null) && (_appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE))
            {
                boolTryServiceFirst = true;
                try
                {
                    // Reading Status of a service that does not exist throws
                    // InvalidOperationException, which the catch turns into false.
                    ServiceController sc = new ServiceController("HP Support Assistant Service");
                    if (sc.Status.Equals(ServiceControllerStatus.Running))
                    {
                        SupportFrameworkInstalled = true;
                    }
                }
                catch (Exception e)
                {
                    SupportFrameworkInstalled = false;
                }
            }
            try
            {
                // Each call replaces the reporting object, so its stopwatch and logged-attribute
                // flags start over.
                _report = new TBReporting();
                if (_report != null)
                {
                    System.Version installedFrameworkVersion = _report.getHPSFVersion();
                    // TBReporting sets both minimums to 0, so the required version is 0.0 and any
                    // non-null installed version passes.
                    System.Version minVersionRequired = new System.Version(TBReporting.MinMajorVersion, TBReporting.MinMinorVersion);
                    if (minVersionRequired != null && installedFrameworkVersion != null && installedFrameworkVersion >= minVersionRequired)
                    {
                        boolTryServiceFirst = false;
                        if ((_appHelper != null) && (_appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE))
                        {
                            boolTryServiceFirst = true;
                            try
                            {
                                ServiceController sc = new ServiceController("HP Support Assistant Service");
                                if (sc.Status.Equals(ServiceControllerStatus.Running))
                                {
                                    SupportFrameworkInstalled = true;
                                }
                            }
                            catch (Exception e)
                            {
                                SupportFrameworkInstalled = false;
                            }
                        }
                        else
                        {
                            // For non-stand-alone products, a framework version that meets the
                            // minimum is enough to count as installed.
                            SupportFrameworkInstalled = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when TBReporting construction, getHPSFVersion or the version comparison
                // throws.
                if (!boolTryServiceFirst)
                {
                    SupportFrameworkInstalled = false;
                }
            }
        }


        /// <summary>
        /// Reads consent only when the framework flag is set. Otherwise IsTBMHPUsageTrackEnabled
        /// keeps its value and _status records the not-installed message. An exception message
        /// replaces %1 in the error text.
        /// </summary>
        public void CheckUsageTrackingState()
        {
            try
            {
                if (SupportFrameworkInstalled)
                {
                    SafegetCIP();
                }
                else
                {
                    _status = _appHelper.LocalizationService.GetString("HPUsageTrackingService_Msg_HPFrameNotInst");
                }
            }
            catch (Exception ex)
            {
                _status = _appHelper.LocalizationService.GetString("HPUsageTrackingService_Msg_ExceptOccu");
                _status = _status.Replace("%1", ex.Message);
            }
            catch
            {
                _status = _appHelper.LocalizationService.GetString("HPUsageTrackingService_Msg_UnhandledExcep");
            }
        }
        /// <summary>
        /// Does nothing, and leaves _status unchanged, while tracking is disabled. Exceptions
        /// thrown while sending become the error text with %1 replaced by the exception message.
        /// </summary>
        public void SendFeedback()
        {
            try
            {
                if (IsTBMHPUsageTrackEnabled)
                {
                    if (SupportFrameworkInstalled)
                    {
                        SafeSendFeedback();
                    }
                    else
                    {
                        _status = _appHelper.LocalizationService.GetString("HPUsageTrackingService_Msg_HPFrameNotInst");
                    }
                }
            }
            catch (Exception ex)
            {
                _status = _appHelper.LocalizationService.GetString("HPUsageTrackingService_Msg_ExceptOccu");
                _status = _status.Replace("%1", ex.Message);
            }
        }

        /// <summary>
        /// Uses the same gating as SendFeedback. The report call appends the unused markers and
        /// elapsed time, then sends. Its return code is not kept.
        /// </summary>
        public void SendUsageReport()
        {
            try
            {
                if (IsTBMHPUsageTrackEnabled)
                {
                    if (SupportFrameworkInstalled)
                    {
                        _report.sendUsageReport();
                    }
                    else
                    {
                        _status = _appHelper.LocalizationService.GetString("HPUsageTrackingService_Msg_HPFrameNotInst");
                    }
                }
            }
            catch (Exception ex)
            {
                _status = _appHelper.LocalizationService.GetString("HPUsageTrackingService_Msg_ExceptOccu");
                _status = _status.Replace("%1", ex.Message);
            }
        }

        /// <summary>
        /// Returns the raw consent value, or 0 without a report object, in which case nothing else
        /// changes. Only 1 enables tracking; 0, 2 and any other value disable it. The default
        /// branch writes its message into _status, replacing the return-value text set just above.
        /// </summary>
        public int SafegetCIP()
        {
            int CIP = 0;
            if (_report != null)
            {
                CIP = _report.getCIP();
                _status = _appHelper.LocalizationService.GetString("HPUsageTrackingService_Msg_GetCIPReturn");
                _status = _status.Replace("%1", CIP.ToString());
                switch (CIP)
                {
                    case 0:
                        {
                            _CIPStatus = _appHelper.LocalizationService.GetString("HPUsageTrackingService_Msg_CIPStatus0");
                            IsTBMHPUsageTrackEnabled = false;
                            break;
                        }
                    case 1:
                        {
                            _CIPStatus = _appHelper.LocalizationService.GetString("HPUsageTrackingService_Msg_CIPStatus1");
                            IsTBMHPUsageTrackEnabled = true;
                            break;
                        }
                    case 2:
                        {
                            _CIPStatus = _appHelper.LocalizationService.GetString("HPUsageTrackingService_Msg_CIPStatus2");
                            IsTBMHPUsageTrackEnabled = false;
                            break;
                        }
                    default:
                        {
                            IsTBMHPUsageTrackEnabled = false;
                            _status = _appHelper.LocalizationService.GetString("HPUsageTrackingService_Msg_CIPStatusDefault");
                            break;
                        }
                }
            }
            return CIP;
        }

        /// <summary>
        /// Forwards to TBReporting.LogUsage, which records each attribute only once. The result is
        /// 0 either way, because the TBReporting.LogUsage shown here always returns 0.
        /// </summary>
        public int LogUsage(enDAttrinbuteAppUsageType ePAttrinbuteAppUsageType, string value)
        {
            int bRet = 0;
            if (_report != null)
            {
                bRet = _report.LogUsage(ePAttrinbuteAppUsageType, value);
            }
            return bRet;
        }

        /// <summary>
        /// 0 writes 0 and disables tracking, and 1 writes 1 and enables it. Any other state writes
        /// 1 but leaves IsTBMHPUsageTrackEnabled as it was.
        /// </summary>
        public void SafesetCIP(int state)
        {
            if (_report != null)
            {
                switch (state)
                {
                    case 0:
                        {
                            _report.setCIP(0);
                            IsTBMHPUsageTrackEnabled = false;
                            break;
                        }
                    case 1:
                        {
                            _report.setCIP(1);
                            IsTBMHPUsageTrackEnabled = true;
                            break;
                        }
                    default:
                        {
                            _report.setCIP(1);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Sends feedback with a localized title. The success message is set only if the call
        /// returns without throwing.
        /// </summary>
        private void SafeSendFeedback()
        {
            if (_report != null)
            {
                _report.sendCustomerFeedback(0, _appHelper.LocalizationService.GetString("HPUsageTrackingService_SafeSendFeedback_Title"), 0);
                _status = _appHelper.LocalizationService.GetString("HPUsageTrackingService_Msg_SafeSendFedbkSucc");
            }
        }
        /// <summary>
        /// Sends a separate report built by mySendReport for attribute D_1. The status text
        /// receives the return code in %1 and the framework's send-error text in %2.
        /// </summary>
        public void SafeSendReport()
        {
            if (_report != null)
            {
                int iRet = _report.mySendReport(enDAttrinbuteAppUsageType.D_1, "60");
                _status = _appHelper.LocalizationService.GetString("HPUsageTrackingService_Msg_SafeSendFedbkSucc");
                _status = _status.Replace("%1", iRet.ToString());
                _status = _status.Replace("%2", _report.getSendError());
            }
            else
            {
                _status = _appHelper.LocalizationService.GetString("report is null");
            }
        }

        /// <summary>
        /// Wraps SafeSendReport behind the framework check. On an exception it fills %1 with the
        /// message and %2 with the send error, but only when a report object exists; otherwise
        /// _status is left unchanged.
        /// </summary>
        private void SendReport()
        {
            try
            {
                if (SupportFrameworkInstalled)
                {
                    SafeSendReport();
                }
                else
                {
                    _status = _appHelper.LocalizationService.GetString("HPUsageTrackingService_Msg_HPFrameNotInst");
                }
            }
            catch (Exception ex)
            {
                if (_report != null)
                {
                    _status = _appHelper.LocalizationService.GetString("HPUsageTrackingService_Msg_GetCIPReturn");
                    _status = _status.Replace("%1", ex.Message);
                    _status = _status.Replace("%2", _report.getSendError());
                }
            }
            catch
            {
                _status = _appHelper.LocalizationService.GetString("HPUsageTrackingService_Msg_ExceptOccurred");
            }
        }


    }
}
