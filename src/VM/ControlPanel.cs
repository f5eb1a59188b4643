/*
 * Serves as the view model behind the control panel: it binds an Excel instance, given directly or
 * found by moniker, to three blotters and to the start/stop engine controls. InitializeVMs picks
 * the beta or prod service from the registry, builds an ExcelAdapter, loads metadata from EMSX and
 * then into Excel, and creates or re-initializes the MainPanel. Many settings write through to
 * RegistrySettings as soon as they are set. Most state changes end in NotifyCommonPropertyChange,
 * which raises change events for the whole group of derived properties, so bound views re-read
 * them together.
 */
#region

using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Talrotro.EMSX.ControlPanel.Common;
using Talrotro.EMSX.ControlPanel.Common.Resource;
using Talrotro.EMSX.ControlPanel.Common.Utils;
using Talrotro.EMSX.ControlPanel.Model;
using Talrotro.EMSX.ControlPanel.Widget;
using Talrotro.Util;
using Bloomberg.Util;
using Microsoft.Office.Interop.Excel;
using Application = Microsoft.Office.Interop.Excel.Application;

#endregion

namespace Talrotro.EMSX.ControlPanel.VM
{
    public class ControlPanel : PropertyNotification, IDisposable
    {
        #region Member Variables

        #region Private Variable

        private bool _isBeta;
        private string _connectionStatusString;
        private bool _WantBeta;
        private bool _WantProd;
        private bool m_isRunning;

        private OrderBlotter m_orderBlotter;
        private RouteBlotter m_routeBlotter;
        private StagingBlotter m_stageBlotter;
        private Application m_xlApp;
        private string applicationMoniker;
        private bool m_isStartable;
        /// <summary>
        /// These three start from the stored registry values when the object is created; their
        /// setters write back to the registry.
        /// </summary>
        private string _teamName = RegistrySettings.EmsxSystemDefaultTeamView.Value;
        private bool _isTeamViewEditable = RegistrySettings.EmsxSystemEnableTeamView.Value;
        private bool _caseSensitiveFields = RegistrySettings.EmsxSystemCaseSensitiveFields.Value;
        /// <summary>
        /// Read from the registry delay setting during InitializeVMs and edited through
        /// WaitTimeText.
        /// </summary>
        private long _waitTime;

        #endregion #Private Variable

        #region Public Variable

        [SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors")]
        private static readonly Missing na = Missing.Value;

        #endregion

        #endregion // Member Variables

        #region Construction

        /// <summary>
        /// Starts as not connected until InitializeVMs succeeds in loading metadata.
        /// </summary>
        public ControlPanel()
        {
            ConnectionStatusBool = false;
            ConnectionStatusString = Strings.EmsxNotConnected;

            IsXL2003 = false;
        }

        #endregion


        /// <summary>
        /// Opens the options dialog by running a VBA sub through the adapter, so XlAdapter must
        /// already exist, which InitializeVMs ensures.
        /// </summary>
        public void OpenSettings()
        {
            XlAdapter.CallVBASub1RunningTable("OptionsTool_ITool_Activate", "EMSX");
        }

        public bool IsXL2003 { get; private set; }

        #region System Default Settings
        /// <summary>
        /// Setters here store the value and persist it to the registry at once, but raise no change
        /// notification themselves.
        /// </summary>
        public string TeamName
        {
            get
            {
                return _teamName;
            }
            set
            {
                _teamName = value;
                RegistrySettings.EmsxSystemDefaultTeamView.Value = value;
            }
        }

        public bool IsTeamViewEditable
        {
            get
            {
                return _isTeamViewEditable;
            }
            set
            {
                _isTeamViewEditable = value;
                RegistrySettings.EmsxSystemEnableTeamView.Value = value;
            }
        }

        public string ConnectionStatusString
        {
            get
            {
                return _connectionStatusString;
            }
            private set
            {
                _connectionStatusString = value;
            }
        }

        public bool ConnectionStatusBool { get; private set; }

        /// <summary>
        /// Not connected gives RGB (178, 34, 32), since 255-77=178, 255-221=34 and 255-223=32. When
        /// connected, beta gives (255, 215, 0) and prod gives (100, 149, 237).
        /// </summary>
        public Color StatusColor
        {
            get
            {
                if (!ConnectionStatusBool)
                {
                    return Color.FromRgb(255 - 77, 255 - 221, 255 - 223);
                }

                if (IsBeta)
                {
                    return Color.FromRgb(255, 215, 0);
                }
                else
                {
                    return Color.FromRgb(100, 149, 237);
                }
            }
        }
        #endregion

        public void ReInit()
        {
        }

        /// <summary>
        /// Can run more than once: WantBeta and WantProd call it again while not connected, and the
        /// registry value just written by IsBeta then picks the service.
        /// </summary>
        public void InitializeVMs(Application xlApp = null, string appMoniker = null, bool isSmartClient = true)
        {
            // Defaults to beta; only a stored Prod setting switches the flags and the service name
            // below.
            _isBeta = true;
            _WantBeta = true;
            _WantProd = false;
            Title = Strings.EMSXConsole;
            PropertyManager.thePM.EmsxService = @"//blp/emapisvc_beta";

            if (RegistrySettings.EmsxSystem.Value == EmsxSystemSetting.Prod)
            {
                _isBeta = false;
                _WantBeta = false;
                _WantProd = true;
                PropertyManager.thePM.EmsxService = @"//blp/emapisvc";
            }

            // The XlApp setter throws on null, so a null app falls back to finding Excel by
            // moniker; both setters replace XlAdapter.
            if (xlApp != null)
            {
                XlApp = xlApp;
            }
            else
            {
                ApplicationMoniker = appMoniker;
            }

            // Then switch it based on the returned value
            if (MetaDataManager.theMDM.HydrateFromEmsx())
            {
                ConnectionStatusBool = true;

                if (IsBeta)
                {
                    ConnectionStatusString = "BETA";
                }
                else
                {
                    ConnectionStatusString = "PROD";
                }

                if (!XlAdapter.HydrateMetaData())
                {
                    MessageBox.Show(Talrotro.EMSX.ControlPanel.Common.Resource.ErrorMessages.ErrorInitializingEngine, Talrotro.EMSX.ControlPanel.Common.Resource.Strings.EmsxMsgLabel, MessageBoxButton.OK, MessageBoxImage.Error);
                    // Metadata in hand but Excel unable to take it is fatal: the user is shown the
                    // error and then initialization aborts.
                    throw new Exception("Unable to hydrate engine with metadata");
                }
                else
                {
                    // Set the logger.
                    Logger.XlAdapter = XlAdapter;
                }

                // New blotters are built on every successful call, each linked back to this panel
                // and to the current adapter.
                m_stageBlotter = new StagingBlotter();
                m_routeBlotter = new RouteBlotter();
                m_orderBlotter = new OrderBlotter();

                m_orderBlotter.ControlPanel = this;
                m_routeBlotter.ControlPanel = this;
                m_stageBlotter.ControlPanel = this;

                m_stageBlotter.ExcelAdapter = XlAdapter;
                m_routeBlotter.ExcelAdapter = XlAdapter;
                m_orderBlotter.ExcelAdapter = XlAdapter;

                // Initialize the WaitTime shown on the control panel
                _waitTime = RegistrySettings.EmsxSystemDefaultDelayInSeconds.Value;

                // Now create the Main Window here
                if (isSmartClient == true)
                {
                    // The smart-client path expects ControlPane to be assigned before this call,
                    // since it only fills in the blotters.
                    ControlPane.InitializeBlotters(m_orderBlotter, m_routeBlotter, m_stageBlotter, this);
                }
                else
                {
                    if (ControlPane == null)
                    {
                        ControlPane = new MainPanel(m_orderBlotter, m_routeBlotter, m_stageBlotter, this);
                    }
                    else
                    {
                        ControlPane.ReInit(m_orderBlotter, m_routeBlotter, m_stageBlotter, this);
                    }
                }
            }
            else
            {
                // On failure no blotters exist, so the panel is created with nulls; m_orderBlotter
                // and the other blotter fields stay null, which the null checks in Refresh and
                // Dispose depend on.
                if (ControlPane == null)
                {
                    ControlPane = new MainPanel(null, null, null, this);
                }
            }

            // The status, the beta/prod choice and their colours were set above without a
            // notification, and the views read them before.
            NotifyCommonPropertyChange();
        }

        /// <summary>
        /// Does nothing while the engine is really running. If the engine stopped on its own,
        /// IsRunning is cleared, and then the workbook link and the blotter data are reloaded.
        /// </summary>
        public void Refresh()
        {
            if (IsRunning != false)
            {
                if (XlAdapter.IsEngineRunning() != false)
                {
                    //
                    // The engine is still running, so don't refresh.
                    //
                    return;
                }

                //
                // Set the engine as not running
                //
                IsRunning = false;
            }

            if (XlAdapter != null)
            {
                XlAdapter.RefreshWorkbookConnectionRunningTable();

                // There are no blotters while the metadata could not be loaded.
                if (m_orderBlotter != null)
                {
                    m_orderBlotter.LoadDataFromAdapter();
                    m_stageBlotter.LoadDataFromAdapter();
                    m_routeBlotter.LoadDataFromAdapter();
                }
            }

            NotifyCommonPropertyChange();
        }

        public ExcelAdapter XlAdapter { get; private set; }
        public Application XlApp
        {
            get
            {
                return m_xlApp;
            }

            // Every assignment creates a new ExcelAdapter for the given app.
            private set
            {
                if (value == null)
                {
                    throw new Exception("Cannot initialize Emsx control panel without valid excel app!");
                }

                m_xlApp = value;
                XlAdapter = new ExcelAdapter(m_xlApp);
            }
        }

        public string ApplicationMoniker
        {
            get
            {
                return applicationMoniker;
            }

            private set
            {
                applicationMoniker = value;
                XlAdapter = new ExcelAdapter(applicationMoniker);
            }
        }


        public MainPanel ControlPane { get; set; }

        /// <summary>
        /// Both arguments are ignored: the state is recomputed from all three blotters, so starting
        /// is possible while any one of them is present. The blotters must exist.
        /// </summary>
        public void BlotterIsPresent(Blotter blotter, bool isPresent)
        {
            if (m_orderBlotter.IsBlotterPresent || m_routeBlotter.IsBlotterPresent || m_stageBlotter.IsBlotterPresent)
            {
                IsStartable = true;
            }
            else
            {
                IsStartable = false;
            }
        }

        public bool IsBeta
        {
            get
            {
                return _isBeta;
            }

            // Persists the choice to the registry and refreshes the bound properties, including
            // StatusColor.
            set
            {
                _isBeta = value;

                if (_isBeta)
                {
                    RegistrySettings.EmsxSystem.Value = EmsxSystemSetting.Beta;
                }
                else
                {
                    RegistrySettings.EmsxSystem.Value = EmsxSystemSetting.Prod;
                }
                NotifyCommonPropertyChange();
            }
        }

        public bool CaseSensitiveFields
        {
            get
            {
                return _caseSensitiveFields;
            }

            set
            {
                _caseSensitiveFields = value;
                RegistrySettings.EmsxSystemCaseSensitiveFields.Value = value;
            }
        }

        public bool WantBeta
        {
            get
            {
                return _WantBeta;
            }

            // The two Want flags are always set as opposites, so exactly one is true. Example:
            // WantBeta = false gives _WantProd true, status "PROD", IsBeta false and registry
            // Prod. If not yet connected, initialization then runs again against the prod service.
            set
            {
                _WantBeta = value;
                _WantProd = !value;

                ConnectionStatusString = value ? "BETA" : "PROD";

                IsBeta = _WantBeta;

                NotifyCommonPropertyChange();

                if (!ConnectionStatusBool)
                {
                    InitializeVMs(XlApp, applicationMoniker, false);
                }
            }
        }

        public bool WantProd
        {
            get
            {
                return _WantProd;
            }

            set
            {
                _WantProd = value;
                _WantBeta = !value;

                ConnectionStatusString = value ? "PROD" : "BETA";

                IsBeta = !_WantProd;

                NotifyCommonPropertyChange();

                if (!ConnectionStatusBool)
                {
                    InitializeVMs(XlApp, applicationMoniker, false);
                }
            }
        }

        /// <summary>
        /// The beta option can be picked only while stopped and while prod is chosen; IsProdEnabled
        /// is the mirror. The empty setters keep the properties bindable in both directions without
        /// changing anything.
        /// </summary>
        public bool IsBetaEnabled
        {
            get
            {
                return IsStopped && WantProd;
            }

            private set
            {
            }
        }

        public bool IsProdEnabled
        {
            get
            {
                return IsStopped && WantBeta;
            }

            private set
            {
            }
        }

        public bool IsAutoActivate { get; set; }

        /// <summary>
        /// Passes the current settings and each blotter's selected fields to the engine. The
        /// blotters must exist, so this needs a successful InitializeVMs first.
        /// </summary>
        public void StartEmsx()
        {
            bool isRunningRefresh = false;

            if (XlAdapter.StartEmsx(WaitTime, IsBeta, CaseSensitiveFields, TeamName, IsAutoActivate, m_orderBlotter.SelectedFieldNames(), m_routeBlotter.SelectedFieldNames(), m_stageBlotter.SelectedFieldNames()))
            {
                IsRunning = true;

                m_orderBlotter.IsBlotterOperable = true;
                m_routeBlotter.IsBlotterOperable = true;
                m_stageBlotter.IsBlotterOperable = true;

                ActivateMainConsoleUI();
            }
            else
            {
                //
                // We need to check what happened exactly to determine whether configuration was wrong or we didn't start it
                //
                Refresh();
                isRunningRefresh = true;
            }

            // No need to call NotifyCommonPropertyChange() if the engine refreshes properly. Refresh calls
            // NotifyCommonPropertyChange when the engine is not running
            if (!isRunningRefresh)
            {
                NotifyCommonPropertyChange();
            }
        }

        /// <summary>
        /// If the engine refuses to stop, nothing changes, including notifications.
        /// </summary>
        public void StopEmsx()
        {
            if (XlAdapter.StopEmsx())
            {
                IsRunning = false;

                m_orderBlotter.IsBlotterOperable = false;
                m_routeBlotter.IsBlotterOperable = false;
                m_stageBlotter.IsBlotterOperable = false;

                NotifyCommonPropertyChange();
            }
        }

        /// <summary>
        /// These Goto methods need a workbook to be active. Without one they refresh the panel
        /// state and then warn the user.
        /// </summary>
        public void GotoStage()
        {
            if (IsConnected)
            {
                XlAdapter.GotoStage();
            }
            else
            {
                Refresh();
                MessageBox.Show(Talrotro.EMSX.ControlPanel.Common.Resource.Strings.EmsxNoActiveWorkbook, Talrotro.EMSX.ControlPanel.Common.Resource.Strings.EmsxMsgLabel, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        public void GotoOrder()
        {
            if (IsConnected)
            {
                XlAdapter.GotoOrder();
            }
            else
            {
                Refresh();
                MessageBox.Show(Talrotro.EMSX.ControlPanel.Common.Resource.Strings.EmsxNoActiveWorkbook, Talrotro.EMSX.ControlPanel.Common.Resource.Strings.EmsxMsgLabel, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        public void GotoRoute()
        {
            if (IsConnected)
            {
                XlAdapter.GotoRoute();
            }
            else
            {
                Refresh();
                MessageBox.Show(Talrotro.EMSX.ControlPanel.Common.Resource.Strings.EmsxNoActiveWorkbook, Talrotro.EMSX.ControlPanel.Common.Resource.Strings.EmsxMsgLabel, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// The check is whether Excel has an active workbook, not whether the API is connected.
        /// With no direct app, the instance is rented by moniker and the delegate sets the captured
        /// result.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                bool ret = false;

                if (m_xlApp != null)
                {
                    if (m_xlApp.ActiveWorkbook != null)
                    {
                        ret = true;
                    }
                }
                else
                {
                    RunningTableUtil.RentExcelInstance(applicationMoniker, delegate(Application a)
                    {
                        if (a.ActiveWorkbook != null)
                        {
                            ret = true;
                        }
                    });
                }
                return ret;
            }
        }

        public bool IsRunning
        {
            get
            {
                return m_isRunning;
            }

            // Notifies only on a real change, so setting the same value raises no events.
            set
            {
                if (m_isRunning != value)
                {
                    m_isRunning = value;
                    NotifyCommonPropertyChange();
                }
            }
        }

        public bool IsStopped
        {
            get
            {
                return !m_isRunning;
            }
        }

        public bool IsStartable
        {
            get { return m_isStartable; }
            set
            {
                if (m_isStartable != value)
                {
                    m_isStartable = value;
                    NotifyCommonPropertyChange();
                }
            }
        }

        /// <summary>
        /// Raises change events for the state-derived properties as a group, because they depend on
        /// each other; a single setter alone would leave views stale.
        /// </summary>
        public void NotifyCommonPropertyChange()
        {
            NotifyPropertyChanged(@"IsConnected");
            NotifyPropertyChanged(@"IsStartable");
            NotifyPropertyChanged(@"IsRunning");
            NotifyPropertyChanged(@"IsStopped");
            NotifyPropertyChanged(@"StartVisibility");
            NotifyPropertyChanged(@"StopVisibility");
            NotifyPropertyChanged(@"ConnectionStatusString");
            NotifyPropertyChanged(@"ConnectionStatusBool");
            NotifyPropertyChanged(@"IsTeamViewEditable");
            NotifyPropertyChanged(@"WantBeta");
            NotifyPropertyChanged(@"WantProd");
            NotifyPropertyChanged(@"IsBetaEnabled");
            NotifyPropertyChanged(@"IsProdEnabled");
            NotifyPropertyChanged(@"StatusColor");
            NotifyPropertyChanged(@"WaitTimeText");
        }

        public Visibility StartVisibility
        {
            get
            {
                return IsRunning ? Visibility.Hidden : Visibility.Visible;
            }
        }

        public Visibility StopVisibility
        {
            get
            {
                return IsRunning ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public bool IsStartStopEnabled
        {
            get
            {
                // Needs both loaded metadata and an active workbook.
                return ConnectionStatusBool && IsConnected;
            }
        }

        public long WaitTime
        {
            get { return _waitTime; }
        }
        public string WaitTimeText
        {
            get { return _waitTime.ToString(); }
            // Blank or whitespace input gives 0 and negative numbers become 0; e.g. "-5" stores 0.
            // Input that isn't a number, or null, throws inside the try, so neither the value nor
            // the registry changes. The notify in finally then makes the box show the stored value
            // again.
            set
            {
                try
                {
                    if (string.IsNullOrEmpty(value.Trim()))
                    {
                        _waitTime = 0;
                    }
                    else
                    {
                        _waitTime = Convert.ToInt32(value);
                        if (_waitTime < 0)
                        {
                            _waitTime = 0;
                        }
                    }
                    RegistrySettings.EmsxSystemDefaultDelayInSeconds.Value = (int)_waitTime;
                }
                catch
                {
                }
                finally
                {
                    NotifyCommonPropertyChange();
                }
            }
        }

        public string AssemblyPath
        {
            get
            {
                // Directory part of the executing assembly's CodeBase, which is a URI string, not
                // a plain file path.
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        /// <summary>
        /// These Activate methods call ControlPane directly, so they need the panel to exist.
        /// </summary>
        public void ActivateStageUI()
        {
            ControlPane.ActivateStageExpander();
        }

        public void ActivateOrderUI()
        {
            ControlPane.ActivateOrderExpander();
        }

        public void ActivateRouteUI()
        {
            ControlPane.ActivateRouteExpander();
        }

        public void ActivateMainConsoleUI()
        {
            ControlPane.ActivateMainExpander();
        }

        /// <summary>
        /// Does the work only when a panel exists. Because ControlPane is cleared first, a second
        /// call does nothing. Each blotter and the adapter is disposed and then set to null.
        /// </summary>
        public void Dispose()
        {
            if (ControlPane != null)
            {
                ControlPane = null;

                if (m_orderBlotter != null)
                {
                    m_orderBlotter.Dispose();
                    m_orderBlotter = null;
                }

                if (m_routeBlotter != null)
                {
                    m_routeBlotter.Dispose();
                    m_routeBlotter = null;
                }

                if (m_stageBlotter != null)
                {
                    m_stageBlotter.Dispose();
                    m_stageBlotter = null;
                }

                if (XlAdapter != null)
                {
                    XlAdapter.Dispose();
                    XlAdapter = null;
                }
            }
        }

        public bool IsShuttingDown { get; set; }

        public string Title { get; private set; }
    }
}
