namespace Talrotro.EMSX.ControlPanel.Widget
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using Talrotro.EMSX.ControlPanel.Common.Resource;
    using Talrotro.EMSX.ControlPanel.Common;
    using Talrotro.EMSX.ControlPanel.Model;
    using Talrotro.EMSX.ControlPanel.VM;

    using System.ComponentModel;
    using Strings = Talrotro.EMSX.ControlPanel.Common.Resource.Strings;

    /// <summary>
    /// Interaction logic for Console.xaml
    /// </summary>
    public partial class Console : UserControl, INotifyPropertyChanged
    {
        #region Member Variables
        /// <summary>
        /// Order blotter view model
        /// </summary>
        private OrderBlotter m_orderBlotterVM = null;

        /// <summary>
        /// Route blotter view model
        /// </summary>
        private RouteBlotter m_routeBlotterVM = null;

        /// <summary>
        /// Staging blotter view model
        /// </summary>
        private StagingBlotter m_stageBlotterVM = null;

        /// <summary>
        /// Control panel view model
        /// </summary>
        private Talrotro.EMSX.ControlPanel.VM.ControlPanel m_controlPanel = null;
        #endregion Member Variables

        #region Constructors
        public Console()
        {
            // Only the plain buttons are wired here. The split-button menu items name their
            // handlers in Console.xaml, so this file never references those handlers, and a rename
            // must change both files.
            this.InitializeComponent();
            this.m_btnManageStage.Click += this.m_btnManageStage_Click;
            this.m_btnManageRoute.Click += this.m_btnManageRoute_Click;
            this.m_btnManageOrder.Click += this.m_btnManageOrder_Click;
            this.m_gotoStage.Click += this.m_gotoStage_Click;
            this.m_gotoOrder.Click += this.m_gotoOrder_Click;
            this.m_gotoRoute.Click += this.m_gotoRoute_Click;
        }
        #endregion Constructors

        #region Private Helpers

        /// <summary>
        /// Event handler for when go to Route button is clicked
        /// </summary>
        /// <param name="sender">object raising event</param>
        /// <param name="e">event parameters</param>
        private void m_gotoRoute_Click(object sender, RoutedEventArgs e)
        {
            // While ControlPanel is unset, the go-to and manage buttons do nothing. The menu
            // handlers further down have no such null check.
            if (this.m_controlPanel != null)
            {
                this.m_controlPanel.GotoRoute();
            }
        }

        /// <summary>
        /// Event handler for when go to Order button is clicked
        /// </summary>
        /// <param name="sender">object raising event</param>
        /// <param name="e">event parameters</param>
        private void m_gotoOrder_Click(object sender, RoutedEventArgs e)
        {
            if (this.m_controlPanel != null)
            {
                this.m_controlPanel.GotoOrder();
            }
        }

        /// <summary>
        /// Event handler for when go to stage button is clicked
        /// </summary>
        /// <param name="sender">object raising event</param>
        /// <param name="e">event parameters</param>
        private void m_gotoStage_Click(object sender, RoutedEventArgs e)
        {
            if (this.m_controlPanel != null)
            {
                this.m_controlPanel.GotoStage();
            }
        }

        /// <summary>
        /// Event handler for when Manage Order button is clicked
        /// </summary>
        /// <param name="sender">object raising event</param>
        /// <param name="e">event parameters</param>
        private void m_btnManageOrder_Click(object sender, RoutedEventArgs e)
        {
            if (this.m_controlPanel != null)
            {
                this.m_controlPanel.ActivateOrderUI();
            }
        }

        /// <summary>
        /// Event handler for when Manage Route button is clicked
        /// </summary>
        /// <param name="sender">object raising event</param>
        /// <param name="e">event parameters</param>
        private void m_btnManageRoute_Click(object sender, RoutedEventArgs e)
        {
            if (this.m_controlPanel != null)
            {
                this.m_controlPanel.ActivateRouteUI();
            }
        }

        /// <summary>
        /// Event handler for when Manage Stage button is clicked
        /// </summary>
        /// <param name="sender">object raising event</param>
        /// <param name="e">event parameters</param>
        private void m_btnManageStage_Click(object sender, RoutedEventArgs e)
        {
            if (this.m_controlPanel != null)
            {
                this.m_controlPanel.ActivateStageUI();
            }
        }
        #endregion Private Helpers

        #region Public Methods
        /// <summary>
        /// Gets or sets the order blotter view model
        /// </summary>
        public OrderBlotter OrderBlotterVm
        {
            get { return this.m_orderBlotterVM; }
            set
            {
                // Each view model drives three controls: the split button, its go-to button and
                // its manage button. Assigning null clears the DataContext of all three together.
                this.m_orderBlotterVM = value;
                this.m_btnOrder.DataContext = this.OrderBlotterVm;
                this.m_gotoOrder.DataContext = this.OrderBlotterVm;
                this.m_btnManageOrder.DataContext = this.OrderBlotterVm;
            }
        }

        /// <summary>
        /// Gets or sets the route blotter view model
        /// </summary>
        public RouteBlotter RouteBlotterVm
        {
            get { return this.m_routeBlotterVM; }
            set
            {
                // Same three-control pattern for the route row: split button, go-to and manage.
                this.m_routeBlotterVM = value;
                this.m_btnRoute.DataContext = this.RouteBlotterVm;
                this.m_gotoRoute.DataContext = this.RouteBlotterVm;
                this.m_btnManageRoute.DataContext = this.RouteBlotterVm;
            }
        }

        /// <summary>
        /// Gets or sets the staging blotter view model
        /// </summary>
        public StagingBlotter StageBlotterVm
        {
            get { return this.m_stageBlotterVM; }
            set
            {
                // Same three-control pattern for the stage row: split button, go-to and manage.
                this.m_stageBlotterVM = value;
                this.m_btnStage.DataContext = this.StageBlotterVm;
                this.m_gotoStage.DataContext = this.StageBlotterVm;
                this.m_btnManageStage.DataContext = this.StageBlotterVm;
            }
        }

        /// <summary>
        /// Gets or sets the control panel view model
        /// </summary>
        public Talrotro.EMSX.ControlPanel.VM.ControlPanel ControlPanel
        {
            get { return this.m_controlPanel; }
            // Unlike Common.ControlPanel, this setter binds nothing. The view model is only read
            // by the click handlers, which see a new value on their next click.
            set { this.m_controlPanel = value; }
        }
        #endregion Public Methods

        #region Stage Menu Handlers

        /// <summary>
        /// m_btnStageActivate Click Event handler
        /// </summary>
        /// <param name="sender">The source of event</param>
        /// <param name="e">The e EventArg</param>
        private void m_btnStageActivate_Click(object sender, RoutedEventArgs e)
        {
            // Checking if the control panel is connected or workbook is valid
            if (!this.m_controlPanel.IsConnected)
            {
                // ControlPanel must be set before any menu item is clicked, since the check above
                // dereferences it without a null test. When not connected, the refresh runs first
                // because the warning below blocks until dismissed.
                this.m_controlPanel.Refresh();
                // Same message and caption as the disconnected paths in Common and BlotterPanel,
                // so every entry point reports a missing workbook alike.
                MessageBox.Show(Strings.EmsxNoActiveWorkbook, Strings.EmsxMsgLabel, MessageBoxButton.OK, MessageBoxImage.Warning);
                // Returning here means no adapter call is made; the user must choose the item
                // again once a workbook is active.
                return;
            }

            // Calling API method for menu item Activate
            this.m_controlPanel.XlAdapter.StageActivate();
        }

        /// <summary>
        /// m_btnStageDeactivate Click Event handler
        /// </summary>
        /// <param name="sender">The source of event</param>
        /// <param name="e">The e EventArg</param>
        private void m_btnStageDeActivate_Click(object sender, RoutedEventArgs e)
        {
            // Checking if the control panel is connected or workbook is valid
            if (!this.m_controlPanel.IsConnected)
            {
                // Same guard as Activate: refresh, warn, return. StageDeactivate runs only while
                // connected.
                this.m_controlPanel.Refresh();
                MessageBox.Show(Strings.EmsxNoActiveWorkbook, Strings.EmsxMsgLabel, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Calling API method for menu item Deactivate
            this.m_controlPanel.XlAdapter.StageDeactivate();
        }

        /// <summary>
        /// m_btnStageActivateAll Click Event handler
        /// </summary>
        /// <param name="sender">The source of event</param>
        /// <param name="e">The e EventArg</param>
        private void m_btnStageActivateAll_Click(object sender, RoutedEventArgs e)
        {
            // Checking if the control panel is connected or workbook is valid
            if (!this.m_controlPanel.IsConnected)
            {
                // StageActivateAll is called only while connected. As in every menu handler here,
                // no exception from the adapter is caught in this class; it reaches the
                // dispatcher.
                this.m_controlPanel.Refresh();
                MessageBox.Show(Strings.EmsxNoActiveWorkbook, Strings.EmsxMsgLabel, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Calling API method for menu item ActivateAll
            this.m_controlPanel.XlAdapter.StageActivateAll();
        }

        /// <summary>
        /// m_btnStageDeActivateAll Click Event handler
        /// </summary>
        /// <param name="sender">The source of event</param>
        /// <param name="e">The e EventArg</param>
        private void m_btnStageDeActivateAll_Click(object sender, RoutedEventArgs e)
        {
            // Checking if the control panel is connected or workbook is valid
            if (!this.m_controlPanel.IsConnected)
            {
                // Same guard: StageDeactivateAll runs only while connected.
                this.m_controlPanel.Refresh();
                MessageBox.Show(Strings.EmsxNoActiveWorkbook, Strings.EmsxMsgLabel, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Calling API method for menu item DeactivateAll
            this.m_controlPanel.XlAdapter.StageDeactivateAll();
        }

        /// <summary>
        /// m_btnStageClone Click Event handler
        /// </summary>
        /// <param name="sender">The source of event</param>
        /// <param name="e">The e EventArg</param>
        private void m_btnStageClone_Click(object sender, RoutedEventArgs e)
        {
            // Checking if the control panel is connected or workbook is valid
            if (!this.m_controlPanel.IsConnected)
            {
                // Same guard: StageClone runs only while connected.
                this.m_controlPanel.Refresh();
                MessageBox.Show(Strings.EmsxNoActiveWorkbook, Strings.EmsxMsgLabel, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Calling API method for menu item Clone
            this.m_controlPanel.XlAdapter.StageClone();
        }

        /// <summary>
        ///  m_btnStageHideProcessed Click Event handler
        /// </summary>
        /// <param name="sender">The source of event</param>
        /// <param name="e">The e EventArg</param>
        private void m_btnStageHideProcessed_Click(object sender, RoutedEventArgs e)
        {
            // Checking if the control panel is connected or workbook is valid
            if (!this.m_controlPanel.IsConnected)
            {
                // Same guard: StageHide runs only while connected. Show Processed below is its
                // menu counterpart and uses the same guard.
                this.m_controlPanel.Refresh();
                MessageBox.Show(Strings.EmsxNoActiveWorkbook, Strings.EmsxMsgLabel, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Calling API method for menu item Hide
            this.m_controlPanel.XlAdapter.StageHide();
        }

        /// <summary>
        /// m_btnStageShowProcessed Click Event handler
        /// </summary>
        /// <param name="sender">The source of event</param>
        /// <param name="e">The e EventArg</param>
        private void m_btnStageShowProcessed_Click(object sender, RoutedEventArgs e)
        {
            // Checking if the control panel is connected or workbook is valid
            if (!this.m_controlPanel.IsConnected)
            {
                // Same guard: StageShow runs only while connected.
                this.m_controlPanel.Refresh();
                MessageBox.Show(Strings.EmsxNoActiveWorkbook, Strings.EmsxMsgLabel, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Calling API method for menu item Show
            this.m_controlPanel.XlAdapter.StageShow();
        }
        #endregion Stage Menu Handlers

        #region Order Menu Handlers

        /// <summary>
        /// m_btnRouteOrder Click Event handler
        /// </summary>
        /// <param name="sender">The source of event</param>
        /// <param name="e">The e EventArg</param>
        private void m_btnRouteOrder_Click(object sender, RoutedEventArgs e)
        {
            // Checking if the control panel is connected or workbook is valid
            if (!this.m_controlPanel.IsConnected)
            {
                // Order menu handlers use the stage guard unchanged. OrderRoute runs only while
                // connected, and its exceptions are not caught here.
                this.m_controlPanel.Refresh();
                MessageBox.Show(Strings.EmsxNoActiveWorkbook, Strings.EmsxMsgLabel, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Calling API method 
            this.m_controlPanel.XlAdapter.OrderRoute();
        }
        
        /// <summary>
        ///  m_btnCancelOrderConditionally Click Event handler
        /// </summary>
        /// <param name="sender">The source of event</param>
        /// <param name="e">The e EventArg</param>
        private void m_btnCancelOrderConditionally_Click(object sender, RoutedEventArgs e)
        {
            // Checking if the control panel is connected or workbook is valid
            if (!this.m_controlPanel.IsConnected)
            {
                // Same guard: OrderCancel runs only while connected.
                this.m_controlPanel.Refresh();
                MessageBox.Show(Strings.EmsxNoActiveWorkbook, Strings.EmsxMsgLabel, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Calling API method
            this.m_controlPanel.XlAdapter.OrderCancel();
        }

        /// <summary>
        /// m_btnCloneOrderConditionally Click Event handler
        /// </summary>
        /// <param name="sender">The source of event</param>
        /// <param name="e">The e EventArg</param>
        private void m_btnCloneOrderConditionally_Click(object sender, RoutedEventArgs e)
        {
            // Checking if the control panel is connected or workbook is valid
            if (!this.m_controlPanel.IsConnected)
            {
                // Same guard: OrderClone runs only while connected.
                this.m_controlPanel.Refresh();
                MessageBox.Show(Strings.EmsxNoActiveWorkbook, Strings.EmsxMsgLabel, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Calling API method
            this.m_controlPanel.XlAdapter.OrderClone();
        }
        #endregion Order Menu Handlers

        #region Route Menu Handlers

        /// <summary>
        ///  m_btnCancelRouteConditionally Click Event handler
        /// </summary>
        /// <param name="sender">The source of event</param>
        /// <param name="e">The e EventArg</param>
        private void m_btnCancelRouteConditionally_Click(object sender, RoutedEventArgs e)
        {
            // Checking if the control panel is connected or workbook is valid
            if (!this.m_controlPanel.IsConnected)
            {
                // Route menu handlers use the same guard. RouteCancel runs only while connected.
                this.m_controlPanel.Refresh();
                MessageBox.Show(Strings.EmsxNoActiveWorkbook, Strings.EmsxMsgLabel, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Calling API method
            this.m_controlPanel.XlAdapter.RouteCancel();
        }

        /// <summary>
        /// m_btnCloneRouteConditionally Click Event handler
        /// </summary>
        /// <param name="sender">The source of event</param>
        /// <param name="e">The e EventArg</param>
        private void m_btnCloneRouteConditionally_Click(object sender, RoutedEventArgs e)
        {
            // Checking if the control panel is connected or workbook is valid
            if (!this.m_controlPanel.IsConnected)
            {
                // Same guard: RouteClone runs only while connected.
                this.m_controlPanel.Refresh();
                MessageBox.Show(Strings.EmsxNoActiveWorkbook, Strings.EmsxMsgLabel, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Calling API method
            this.m_controlPanel.XlAdapter.RouteClone();
        }
        #endregion Route Menu Handlers

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Changed Event Handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fires property changed event
        /// </summary>
        /// <param name="info">name of property changed</param>
        protected void NotifyPropertyChanged(string info)
        {
            // Raised with this control as sender; when no handler is attached, nothing is raised.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion
    }
}
