/*
 * Extends the framework's Reporting class to build one ApplicationData record of indexed
 * properties and pass it to the base sendReport. The constructor starts a stopwatch and a
 * seven-slot table recording which usage attributes have been logged. Init adds the application
 * properties at "a" indexes 0–3, and LogUsage adds at most one "d" property per attribute.
 * sendUsageReport fills the unlogged attributes with fixed negative values, adds the elapsed time
 * and a trailing property at indexes 4 and 5, then sends. LogUsage needs the _appData that Init
 * creates, while mySendReport builds and sends its own record without touching that state.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Text;
using HP.SupportFramework.HPSFReporting;

namespace tbmgr.Service
{
    public class TBReporting : Reporting
    {
        #region declaration

        public bool IsCeementInstalled { get { return m_IsCeementInstalled; } set { m_IsCeementInstalled = value; } }

        /// <summary>
        /// HPUsageTrackingService compares the framework version against these. At 0.0, any
        /// reported version meets the minimum.
        /// </summary>
        public const int MinMajorVersion = 0;
        public const int MinMinorVersion = 0;
        /// <summary>
        /// Set by Init from the "TBM" resource and used only as the application name in
        /// mySendReport.
        /// </summary>
        private string sApplicationName;
        private bool m_IsCeementInstalled;
        /// <summary>
        /// One flag per attribute, D_1 to D_7 at indexes 0 to 6. A flag turns true when LogUsage
        /// records that attribute, and any later value for it is dropped.
        /// </summary>
        private bool[] _dItems;

        ApplicationData _appData = null;
        /// <summary>
        /// Started at construction, so the time sent is measured from when this object was created.
        /// </summary>
        Stopwatch _stopWatch = null;
        int _logIndex = 0;

        #endregion declaration

        public TBReporting()
        {
            _stopWatch = new Stopwatch();
            _stopWatch.Start();
            _logIndex = 0;
            _dItems = new bool[7];
        }

        /// <summary>
        /// appName and version become "a" properties 0 and 1, followed by fixed values at 2 and 3.
        /// The application name read here is used only by mySendReport.
        /// </summary>
        public void Init(string appName, string version)
        {
            //set applicaiton name
            string assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            // Creating a ResourceManager does not look anything up. A missing culture set throws
            // at GetString, which sends control to the default set below.
            try
            {
                ResourceManager resourceManager = new ResourceManager(assemblyName + ".Resources." + LocalizationService.Instance.theCurrentCulture() + ".Resource", System.Reflection.Assembly.GetExecutingAssembly());
                sApplicationName = resourceManager.GetString("TBM");
            }
            catch
            {
                ResourceManager resourceManager = new ResourceManager(assemblyName + ".Properties.Resources", System.Reflection.Assembly.GetExecutingAssembly());
                sApplicationName = resourceManager.GetString("TBM");
            }
            _appData = new ApplicationData();
            if (_appData != null)
            {
                _Property prop1 = new _Property();
                prop1.Value = appName; 
                prop1.Index = 0;
                prop1.Type = "a"; 
                _Property prop2 = new _Property();
                prop2.Value = version; 
                prop2.Index = 1;
                prop2.Type = "a";
                _Property prop3 = new _Property();
                prop3.Value = "1";
                prop3.Index = 2;
                prop3.Type = "a";
                _Property prop4 = new _Property();
                prop4.Value = "2";
                prop4.Index = 3;
                prop4.Type = "a";
                _appData.addProperty(prop1);
                _appData.addProperty(prop2);
                _appData.addProperty(prop3);
                _appData.addProperty(prop4);

            }

        }

        /// <summary>
        /// For each of the seven slots not yet logged, adds a "d" property at that index holding
        /// -(N*1000+1) for attribute N. For example, index 2 (D_3) gets "-3001". The flags
        /// themselves are not changed.
        /// </summary>
        public void UpdateRemainingAttributesToUnused()
        {
            for (int i = 0; i < 7; i++)
            {
                if (_dItems[i] == false)
                {

                    bool flag = true;
                    string sValue = "";
                    _Property prop;
                    switch (i)
                    {
                        case 0:
                            {
                                sValue = "-1001";
                                break;
                            }
                        case 1:
                            {
                                sValue = "-2001";
                                break;
                            }
                        case 2:
                            {
                                sValue = "-3001";
                                break;
                            }
                        case 3:
                            {
                                sValue = "-4001";
                                break;
                            }
                        case 4:
                            {
                                sValue = "-5001";
                                break;
                            }
                        case 5:
                            {
                                sValue = "-6001";
                                break;
                            }
                        case 6:
                            {
                                sValue = "-7001";
                                break;
                            }
                        default:
                            {
                                flag = false;
                                break;
                            }

                    }
                    if (flag)
                    {
                        prop = new _Property();
                        prop.Value = sValue;
                        prop.Index = i;
                        prop.Type = "d";
                        _appData.addProperty(prop);
                    }
                }

            }

        }

        /// <summary>
        /// Maps D_1–D_7 to indexes 0–6. The first call for an attribute adds a "d" property with
        /// the caller's value; repeat calls and other enum values add nothing. For example,
        /// LogUsage(D_4, "x") then LogUsage(D_4, "y") records only "x" at index 3. It always
        /// returns 0.
        /// </summary>
        public int LogUsage(enDAttrinbuteAppUsageType ePAttrinbuteAppUsageType, string value)
        {
            int result = 0;
            _Property prop = new _Property();
            bool flag = true;
            int index = 0;
            switch (ePAttrinbuteAppUsageType)
            {
                case enDAttrinbuteAppUsageType.D_1:
                    {
                        index = 0;
                        if (_dItems[index] == false)
                        { _dItems[0] = true; }
                        else { flag = false; }
                        break;
                    }
                case enDAttrinbuteAppUsageType.D_2:
                    {
                        index = 1;
                        if (_dItems[index] == false)
                        { _dItems[1] = true; }
                        else { flag = false; }
                        break;
                    }
                case enDAttrinbuteAppUsageType.D_3:
                    {
                        index = 2;
                        if (_dItems[index] == false)
                        { _dItems[2] = true; }
                        else { flag = false; }
                        break;
                    }
                case enDAttrinbuteAppUsageType.D_4:
                    {
                        index = 3;
                        if (_dItems[index] == false)
                        { _dItems[3] = true; }
                        else { flag = false; }
                        break;
                    }
                case enDAttrinbuteAppUsageType.D_5:
                    {
                        index = 4;
                        if (_dItems[index] == false)
                        { _dItems[4] = true; }
                        else { flag = false; }
                        break;
                    }
                case enDAttrinbuteAppUsageType.D_6:
                    {
                        index = 5;
                        if (_dItems[index] == false)
                        { _dItems[5] = true; }
                        else { flag = false; }
                        break;
                    }
                case enDAttrinbuteAppUsageType.D_7:
                    {
                        index = 6;
                        if (_dItems[index] == false)
                        { _dItems[6] = true; }
                        else { flag = false; }
                        break;
                    }
                default:
                    {
                        flag = false;
                        break;
                    }
            }
            if (flag)
            {
                prop.Value = value;
                prop.Index = index;
                prop.Type = "d";
                _appData.addProperty(prop);
            }


            return result;
        }



        /// <summary>
        /// Returns 255 when Init has not run or when an exception is swallowed; otherwise it
        /// returns the base sendReport's result. Unlogged attributes must be filled in before
        /// sending so that every one of the seven indexes carries a value.
        /// </summary>
        public int sendUsageReport()
        {
            int result = 255;
            try
            {
                if (_appData != null)
                {
                    UpdateRemainingAttributesToUnused();
                    // Stopping freezes the time. Calling Stop again does nothing and the stopwatch
                    // is never restarted, so a later call sends the same elapsed time.
                    _stopWatch.Stop();
                    TimeSpan ts = _stopWatch.Elapsed;

                    // Format the TimeSpan value.
                    string elapsedTime = String.Format("{0:00}.{1:00}.{2:00}.{3:00}",
                          ts.Hours, ts.Minutes, ts.Seconds,
                          ts.Milliseconds / 10);

                    _Property propTimeParam = new _Property();
                    propTimeParam.Value = elapsedTime;
                    // Indexes 4 and 5 continue the "a" sequence that Init started at 0–3.
                    propTimeParam.Index = 4;
                    propTimeParam.Type = "a";
                    _Property prop4 = new _Property();
                    prop4.Value = "0";
                    prop4.Index = 5;
                    prop4.Type = "a";

                    _appData.addProperty(propTimeParam); ;
                    _appData.addProperty(prop4);
                    result = sendReport(_appData, 0);
                }
            }
            catch (Exception ex)
            {

            }

            return result;
        }
        /// <summary>
        /// Builds a new record, separate from _appData: six "a" properties at indexes 0–5 with the
        /// stored application name and fixed values, then ten "d" properties at indexes 0–9. It
        /// returns the base sendReport result, or 255 if an exception is swallowed.
        /// </summary>
        public int mySendReport(enDAttrinbuteAppUsageType eDAttrinbuteAppUsageType, string sData)
        {
            int result = 255;
            try
            {
                ApplicationData ad = new ApplicationData();
                if (ad != null)
                {
                    _Property prop = new _Property();
                    prop.Value = sApplicationName;
                    prop.Index = 0;
                    prop.Type = "a";
                    _Property prop1 = new _Property();
                    prop1.Value = "4.0.0.0";
                    prop1.Index = 1;
                    prop1.Type = "a";
                    _Property prop2 = new _Property();
                    prop2.Value = "1";
                    prop2.Index = 2;
                    prop2.Type = "a";
                    _Property prop3 = new _Property();
                    prop3.Value = "70";
                    prop3.Index = 3;
                    prop3.Type = "a";
                    _Property propTimeParam = new _Property();
                    propTimeParam.Value = "00.00.00.00";
                    propTimeParam.Index = 4;
                    propTimeParam.Type = "a";
                    _Property prop4 = new _Property();
                    prop4.Value = "0";
                    prop4.Index = 5;
                    prop4.Type = "a";

                    ad.addProperty(prop);
                    ad.addProperty(prop1);
                    ad.addProperty(prop2);
                    ad.addProperty(prop3);
                    ad.addProperty(propTimeParam);
                    ad.addProperty(prop4);

                    _Property prop5 = new _Property();
                    // Enum ToString gives the member name, so every "d" property holds text such
                    // as "D_1" rather than a number.
                    prop5.Value = eDAttrinbuteAppUsageType.ToString();
                    prop5.Index = 0;
                    prop5.Type = "d";


                    _Property prop6 = new _Property();
                    prop6.Value = eDAttrinbuteAppUsageType.ToString();
                    prop6.Index = 1;
                    prop6.Type = "d";

                    _Property prop7 = new _Property();
                    prop7.Value = eDAttrinbuteAppUsageType.ToString();
                    prop7.Index = 2;
                    prop7.Type = "d";

                    _Property prop8 = new _Property();
                    prop8.Value = eDAttrinbuteAppUsageType.ToString();
                    prop8.Index = 3;
                    prop8.Type = "d";


                    _Property prop9 = new _Property();
                    prop9.Value = eDAttrinbuteAppUsageType.ToString();
                    prop9.Index = 4;
                    prop9.Type = "d";


                    _Property prop10 = new _Property();
                    prop10.Value = eDAttrinbuteAppUsageType.ToString();
                    prop10.Index = 5;
                    prop10.Type = "d";

                    _Property prop11 = new _Property();
                    prop11.Value = eDAttrinbuteAppUsageType.ToString();
                    prop11.Index = 6;
                    prop11.Type = "d";
                    _Property prop12 = new _Property();
                    prop12.Value = eDAttrinbuteAppUsageType.ToString();
                    prop12.Index = 7;
                    prop12.Type = "d";

                    _Property prop13 = new _Property();
                    prop13.Value = eDAttrinbuteAppUsageType.ToString(); ;
                    prop13.Index = 8;
                    prop13.Type = "d";


                    _Property prop14 = new _Property();
                    prop14.Value = eDAttrinbuteAppUsageType.ToString();
                    prop14.Index = 9;
                    prop14.Type = "d";






                    ad.addProperty(prop5);
                    ad.addProperty(prop6);
                    ad.addProperty(prop7);
                    ad.addProperty(prop8);
                    ad.addProperty(prop9);
                    ad.addProperty(prop10);
                    ad.addProperty(prop11);
                    ad.addProperty(prop12);
                    ad.addProperty(prop13);
                    ad.addProperty(prop14);

                    result = sendReport(ad, 0);
                }
            }
            catch (Exception ex)
            {

            }

            return result;
        }
    }
}
