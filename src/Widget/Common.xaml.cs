namespace Talrotro.EMSX.ControlPanel.Widget
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Talrotro.EMSX.ControlPanel.Common;
    
    using Talrotro.EMSX.ControlPanel.Common.Utils;
    using Talrotro.EMSX.ControlPanel.VM;
    using Talrotro.EMSX.ControlPanel.Common.Resource;

    using Strings = Talrotro.EMSX.ControlPanel.Common.Resource.Strings;
    using Talrotro.Util.Help;

    /// <summary>
    /// Interaction logic for Common.xaml
    /// </summary>
    public partial class Common : UserControl
    {
        #region Member Variables
        /// <summary>
        /// Control panel view model
        /// </summary>
        private Talrotro.EMSX.ControlPanel.VM.ControlPanel m_controlPanel;
        #endregion Member Variables

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public Common()
        {
            // InitializeComponent must run first. The named buttons are null until it creates
            // them, and the wiring below would throw.
            this.InitializeComponent();
            this.m_refresh.Click += this.m_refresh_Click;
            this.m_help.Click += this.m_help_Click;

            this.m_btnStartEMSX.Click += this.btnStartEMSX_Click;
            this.m_btnStopEMSX.Click += this.btnStopEMSX_Click;
            this.m_settings.Click += this.m_settings_Click;
        }
        #endregion Constructors

        #region Event Handlers
        /// <summary>
        /// Event handler
        /// </summary>
        /// <param name="sender">object raising event</param>
        /// <param name="e">event paramter</param>
        private void m_settings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Settings open only while connected. Otherwise the click is ignored, with no
                // refresh and no warning as Start and Stop give.
                if (this.m_controlPanel.IsConnected == true)
                    this.m_controlPanel.OpenSettings();

            }

            catch (Exception ex)
            {
                // Every exception ends here and only reaches the log, including the one thrown
                // while ControlPanel is unassigned; the user sees nothing.
                Logger.Error("Exception when attempting to open settings - " + ex);
            }
        }

        /// <summary>
        /// Event handler
        /// </summary>
        /// <param name="sender">object raising event</param>
        /// <param name="e">event paramter</param>
        private void btnStartEMSX_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.m_controlPanel.IsConnected == true)
                    this.m_controlPanel.StartEmsx();
                else
                {
                    // Refresh runs before the warning because MessageBox.Show blocks this handler
                    // until the user dismisses it.
                    this.m_controlPanel.Refresh();
                    MessageBox.Show(Strings.EmsxNoActiveWorkbook, Strings.EmsxMsgLabel, MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            }

            catch (Exception ex)
            {
                Logger.Error("Exception when attempting to start emsx - " + ex);
                // Any exception, whatever its cause, is logged and then shown as the same
                // no-active-workbook warning as the disconnected branch.
                MessageBox.Show(Strings.EmsxNoActiveWorkbook, Strings.EmsxMsgLabel, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Event handler
        /// </summary>
        /// <param name="sender">object raising event</param>
        /// <param name="e">event paramter</param>
        private void btnStopEMSX_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.m_controlPanel.IsConnected == true)
                    this.m_controlPanel.StopEmsx();
                else
                {
                    // Same order as Start: refresh, then the blocking warning.
                    this.m_controlPanel.Refresh();
                    MessageBox.Show(Strings.EmsxNoActiveWorkbook, Strings.EmsxMsgLabel, MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            }

            catch (Exception ex)
            {
                Logger.Error("Exception when attempting to stop emsx - " + ex);
                MessageBox.Show(Strings.EmsxNoActiveWorkbook, Strings.EmsxMsgLabel, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Event Handler
        /// </summary>
        /// <param name="sender">object raising event</param>
        /// <param name="e">parameters for event</param>
        private void m_help_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The clicked element is passed on; "as" yields null rather than throwing if the
                // sender is not a FrameworkElement.
                HelpProvider.ShowHelp(sender as FrameworkElement);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception when attempting to launch help - " + ex);
            }
        }

        /// <summary>
        /// Event handler for refresh button.
        /// </summary>
        /// <param name="sender">object raising the event</param>
        /// <param name="e">event parameters</param>
        private void m_refresh_Click(object sender, RoutedEventArgs e)
        {
            // A null ControlPanel throws inside this try and is logged, so Refresh does nothing
            // until one is assigned.
            try
            {
                this.ControlPanel.Refresh();
            }
            catch (Exception ex)
            {
                Logger.Error("Exception when attempting to refresh control panel - " + ex);
            }
        }
        #endregion Event Handlers

        #region Properties
        /// <summary>
        /// Gets or sets the control panel viewmodel
        /// </summary>
        public Talrotro.EMSX.ControlPanel.VM.ControlPanel ControlPanel
        {
            get { return this.m_controlPanel; }
            set
            {
                this.m_controlPanel = value;
                // Only Start and Stop receive the view model as DataContext, so only they can bind
                // to it; Settings, Refresh and Help get none.
                this.m_btnStartEMSX.DataContext = this.ControlPanel;
                this.m_btnStopEMSX.DataContext = this.ControlPanel;
            }
        }

        /// <summary>
        /// Gets or sets the order blotter viewmodel
        /// </summary>
        public OrderBlotter OrderBlotter { get; set; }

        /// <summary>
        /// Gets or sets the route blotter viewmodel
        /// </summary>
        public RouteBlotter RouteBlotter { get; set; }

        /// <summary>
        /// Gets or sets the staging blotter viewmodel
        /// </summary>
        public StagingBlotter StagingBlotter { get; set; }
        #endregion Properties
    }
}
