/*
 * Hosts the console's panels and hands each view model to the child views that show it. Each
 * blotter property setter pushes its model to that blotter's list, the main console and the common
 * panel, and sets the expander's data context; the ControlPanel setter does the same for the
 * console, blotters, settings and status bar. The cookie constructor builds a host adapter and a
 * control panel and starts view model setup, while the other constructors take the models directly
 * or leave them empty. On Loaded the expanders are enabled, or disabled with an error message when
 * a blotter model is missing, and every blotter list is sized to half the panel height and resized
 * with it. Unloaded, host finalize and disconnect all lead to Clean, which disposes the models and
 * closes the adapter.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Talrotro.EMSX.ControlPanel.Common.Resource;
using Talrotro.EMSX.ControlPanel.Model;
using Talrotro.EMSX.ControlPanel.VM;
using Bloomberg.OfficeTools.Infrastructure.UI.Contracts;
using Bloomberg.OfficeTools.Tool;
using Bloomberg.Util;
using NLog;
using Strings = Talrotro.EMSX.ControlPanel.Common.Resource.Strings;
using Bloomberg.Util.ServiceAdapters.Excel;
using Bloomberg.Util.ServiceAdapters;

#endregion

namespace Talrotro.EMSX.ControlPanel.Widget
{
    using ControlPanel = Talrotro.EMSX.ControlPanel.VM.ControlPanel;

    /// <summary>
    ///     Interaction logic for MainPanel.xaml
    /// </summary>
    public partial class MainPanel : UserControl, IView, IUserInterfaceHostEventSink, ISmartClientHostEventSink,
        IOfficeHostEventSink {

        /// <summary>
        /// Set only by the cookie constructor and null under the others, which is why Clean checks
        /// it.
        /// </summary>
        private readonly SmartClientHostAdapter _smartClientHostAdapter;
        private bool isLoaded = false;

        private OrderBlotter m_orderBlotterVM;
        private RouteBlotter m_routeBlotterVM;
        private StagingBlotter m_stageBlotterVM;

        private string _rotCookie;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #region ActiveX Enter Point

        /// <summary>
        /// Entry point for the host: it passes its cookie and receives the panel as a UIElement.
        /// </summary>
        public static UIElement CreateRootElement(Object cookie) {
            return new MainPanel(cookie);
        }

        public MainPanel(Object cookie) {
            InitializeComponent();
            // The dispatcher context is built from the thread that creates the panel, and the
            // panel passes itself as both event sinks.
            _smartClientHostAdapter = new SmartClientHostAdapter(cookie, new System.Windows.Threading.DispatcherSynchronizationContext
                (System.Windows.Threading.Dispatcher.CurrentDispatcher), this, this);


            _rotCookie = _smartClientHostAdapter.OfficeApplicationMoniker;
            // The setter wires the new control panel into every child view before initialization
            // starts.
            ControlPanel = new ControlPanel();
            // ControlPane is assigned before InitializeVMs runs, so the panel is already attached
            // when initialization starts.
            ControlPanel.ControlPane = this;

            ControlPanel.InitializeVMs(null, _smartClientHostAdapter.OfficeApplicationMoniker, true);
            Loaded += MainPanel_Loaded;
            Unloaded += MainPanel_Unloaded;
            SendMeteringTail();
        }

        #endregion

        #region for Unit Test

        /// <summary>
        /// No models or adapter are set here, so Loaded takes the error branch unless
        /// InitializeBlotters supplies the blotters first.
        /// </summary>
        public MainPanel() {
            InitializeComponent();
            Loaded += MainPanel_Loaded;
            Unloaded += MainPanel_Unloaded;
            SendMeteringTail();
        }

        #endregion

        public MainPanel(OrderBlotter orderBlotter, RouteBlotter routeBlotter,
            StagingBlotter stagingBlotter, ControlPanel controlPanel) {
            InitializeComponent();
            // The blotters are assigned all together or not at all; if any one is null, all three
            // stay null and Loaded reports the failure.
            if (orderBlotter != null && routeBlotter != null && stagingBlotter != null) {
                OrderBlotterVm = orderBlotter;
                RouteBlotterVm = routeBlotter;
                StageBlotterVm = stagingBlotter;
            }
            // This runs even when the blotters were skipped; the setter reads value.IsStartable,
            // so controlPanel must not be null.
            ControlPanel = controlPanel;
            Loaded += MainPanel_Loaded;
            Unloaded += MainPanel_Unloaded;
            SendMeteringTail();
        }

        ~MainPanel() {
            Clean();
        }

        private void MainPanel_Loaded(object sender, RoutedEventArgs e) {
            // One missing model is enough to disable all four expanders.
            if (OrderBlotterVm == null || RouteBlotterVm == null || StageBlotterVm == null) {
                MessageBox.Show(
                    ErrorMessages.InitializingEngine + MetaDataManager.FailureMessage,
                    Strings.EmsxMsgLabel, MessageBoxButton.OK, MessageBoxImage.Error);
                m_mainConsoleEx.IsEnabled = false;
                m_mainConsoleEx.IsExpanded = false;

                m_stageBlotterEx.IsEnabled = false;
                m_stageBlotterEx.IsExpanded = false;

                m_orderBlotterEx.IsEnabled = false;
                m_orderBlotterEx.IsExpanded = false;

                m_routeBlotterEx.IsEnabled = false;
                m_routeBlotterEx.IsExpanded = false;

                // The panel itself stays enabled; only the expanders are disabled and collapsed.
                IsEnabled = true;
            } else {
                m_stageBlotterEx.IsEnabled = true;
                m_orderBlotterEx.IsEnabled = true;
                m_routeBlotterEx.IsEnabled = true;

                IsEnabled = true;
            }
            // ReInit checks this flag and changes nothing until the panel has loaded.
            isLoaded = true;

            // The handler is attached here rather than in a constructor, so the sizing below uses
            // the height that layout produced. For example, a height of 601 gives 300.5, and the
            // cast truncates that to 300 for each list.
            SizeChanged += MainPanel_SizeChanged;
            double blSize = RenderSize.Height / 2;
            m_orderBlotter.SetListHeights((int)blSize);
            m_routeBlotter.SetListHeights((int)blSize);
            m_stageBlotter.SetListHeights((int)blSize);
        }

        private void MainPanel_Unloaded(object sender, RoutedEventArgs e) {
            Clean();
        }

        /// <summary>
        /// This acts only after Loaded and only when all three blotters are non-null; otherwise the
        /// current models stay in place.
        /// </summary>
        public void ReInit(OrderBlotter orderBlotter, RouteBlotter routeBlotter,
            StagingBlotter stagingBlotter, ControlPanel controlPanel) {
            if (orderBlotter != null && routeBlotter != null && stagingBlotter != null &&
                isLoaded) {
                OrderBlotterVm = orderBlotter;
                RouteBlotterVm = routeBlotter;
                StageBlotterVm = stagingBlotter;
                m_mainConsoleEx.IsEnabled = true;
                m_stageBlotterEx.IsEnabled = true;
                m_orderBlotterEx.IsEnabled = true;
                m_routeBlotterEx.IsEnabled = true;
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Same as ReInit but without the loaded check, so it can supply the models before the
        /// panel loads.
        /// </summary>
        public void InitializeBlotters(OrderBlotter orderBlotter, RouteBlotter routeBlotter,
            StagingBlotter stagingBlotter, ControlPanel controlPanel) {
            if (orderBlotter != null && routeBlotter != null && stagingBlotter != null) {
                OrderBlotterVm = orderBlotter;
                RouteBlotterVm = routeBlotter;
                StageBlotterVm = stagingBlotter;
                m_mainConsoleEx.IsEnabled = true;
                m_stageBlotterEx.IsEnabled = true;
                m_orderBlotterEx.IsEnabled = true;
                m_routeBlotterEx.IsEnabled = true;
                IsEnabled = true;
            }
        }

        private void MainPanel_SizeChanged(object sender, SizeChangedEventArgs e) {
            double blSize = (RenderSize.Height / 2);
            m_orderBlotter.SetListHeights((int)blSize);
            m_routeBlotter.SetListHeights((int)blSize);
            m_stageBlotter.SetListHeights((int)blSize);
        }


        /// <summary>
        /// One assignment updates four consumers; the expander's data context is read back through
        /// the getter and so equals value.
        /// </summary>
        public OrderBlotter OrderBlotterVm {
            get { return m_orderBlotterVM; }
            set {
                m_orderBlotterVM = value;
                m_orderBlotter.Blotter = value;
                m_mainConsole.OrderBlotterVm = value;
                m_commonPanel.OrderBlotter = value;
                m_orderBlotterEx.DataContext = OrderBlotterVm;
            }
        }

        public RouteBlotter RouteBlotterVm {
            get { return m_routeBlotterVM; }
            set {
                m_routeBlotterVM = value;
                m_routeBlotter.Blotter = value;
                m_mainConsole.RouteBlotterVm = value;
                m_commonPanel.RouteBlotter = value;
                m_routeBlotterEx.DataContext = RouteBlotterVm;
            }
        }

        public StagingBlotter StageBlotterVm {
            get { return m_stageBlotterVM; }
            set {
                m_stageBlotterVM = value;
                m_stageBlotter.Blotter = value;
                m_mainConsole.StageBlotterVm = value;
                m_commonPanel.StagingBlotter = value;
                m_stageBlotterEx.DataContext = StageBlotterVm;
            }
        }

        private ControlPanel m_controlPanel;

        /// <summary>
        /// After wiring, the main console expander is opened when the model reports it is
        /// startable; a false value leaves it as it was.
        /// </summary>
        public ControlPanel ControlPanel {
            get { return m_controlPanel; }
            set {
                m_controlPanel = value;
                m_mainConsoleEx.DataContext = ControlPanel;
                m_mainConsole.ControlPanel = value;
                DataContext = m_controlPanel;
                m_stageBlotter.ControlPanel = value;
                m_orderBlotter.ControlPanel = value;
                m_routeBlotter.ControlPanel = value;
                m_commonPanel.ControlPanel = value;
                m_Settings.ControlPanel = value;
                m_statusBar.DataContext = m_controlPanel;
                if (value.IsStartable) {
                    ActivateMainExpander();
                }
            }
        }

        public void ActivateStageExpander() {
            m_stageBlotterEx.IsExpanded = true;
        }

        public void ActivateOrderExpander() {
            m_orderBlotterEx.IsExpanded = true;
        }

        public void ActivateRouteExpander() {
            m_routeBlotterEx.IsExpanded = true;
        }

        public void ActivateMainExpander() {
            m_mainConsoleEx.IsExpanded = true;
        }

        #region IView Members

        public string Title {
            get { return Strings.EMSXConsole; }
        }

        /// <summary>
        /// Returning true lets the application close without any prompt.
        /// </summary>
        public bool OnApplicationCloseRequested(Object requestCorrelator, IDictionary<string, string> args) {
            // No action needed to allow the close.
            return true;
        }

        public void OnRemoteCloseRequested(Object requestCorrelator, IDictionary<string, string> args) {
            // This implementation doesn't support remote close.
        }

        public void OnActivateRequested(Object requestCorrelator, IDictionary<string, string> args) {
            // Each activation sends an "OPEN" metering event with a fresh GUID.
            ToolMetering.SendBevoEvent("emsx-dotnet", Guid.NewGuid(), true, "OPEN", "");
        }

        public void OnDeactivateRequested(IDictionary<string, string> args) {
            // This implementation stays activated all times.
        }

        public void OnDisplayHelp(IDictionary<string, string> args) {
            // No help is needed.
        }

        public void OnInitialize(IDictionary<string, string> args) {
            // No action needed on initialize.
        }

        /// <summary>
        /// Finalization from the host runs the same teardown as Unloaded.
        /// </summary>
        public void OnFinalize(IDictionary<string, string> args) {
            Clean();
        }

        #endregion

        #region ISmartClientHostEventSink Members

        public void OnSmartClientHostConnected() {
        }

        /// <summary>
        /// Losing the host connection also tears down the models and the adapter.
        /// </summary>
        public void OnSmartClientHostDisconnected() {
            Clean();
        }

        #endregion

        #region SmartClientHostAdapter.IEventSink

        public void OnCellChanged(ExcelAddress newCellAddress) {
        }

        public void OnWorksheetActivated(string worksheetName) {
        }

        public void OnWorksheetDeactivated(string worksheetName) {
        }

        public void OnWorkbookBeforeClose(string workbookName) {
        }

        #endregion

        #region Clean Up

        /// <summary>
        /// Each model is disposed only when it is set, and the adapter is closed only when the
        /// cookie constructor created it. Clean is reached from Unloaded, OnFinalize, host
        /// disconnect and the finalizer.
        /// </summary>
        public void Clean() {
            if (OrderBlotterVm != null) OrderBlotterVm.Dispose();
            if (RouteBlotterVm != null) RouteBlotterVm.Dispose();
            if (StageBlotterVm != null) StageBlotterVm.Dispose();
            if (ControlPanel != null) ControlPanel.Dispose();
            if (_smartClientHostAdapter != null) {
                _smartClientHostAdapter.Close(true);
            }
        }

        #region metering

        /// <summary>
        /// Every constructor calls this, so each panel instance sends one metering record that
        /// holds a single key-value pair.
        /// </summary>
        private void SendMeteringTail() {
            var paramz = new KeyValuePair<string, string>[1];
            paramz[0] = new KeyValuePair<string, string>("xl_func", "EMSX_PanelLoaded");
            ToolMetering.SendMeteringTail(paramz);
        }

        private void OnDispose(object sender, EventArgs e) {
            Clean();
        }

        #endregion metering

        #endregion Clean Up
    }
}
