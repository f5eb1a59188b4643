/*
 * Lets the user edit the control panel's team-view and related options. The ControlPanel setter
 * makes the model the data context of the team checkbox, team name, time and case-sensitivity
 * fields. Clicking the team checkbox, or a change in whether it is enabled, recomputes the model's
 * IsTeamViewEditable and then raises NotifyCommonPropertyChange. Both handlers read ControlPanel,
 * so it must be assigned before the user can interact with the checkbox.
 */
#region Using Directives

using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Talrotro.EMSX.ControlPanel.Common.Resource;
using Talrotro.EMSX.ControlPanel.VM;
using Bloomberg.Util;
using Strings = Talrotro.EMSX.ControlPanel.Common.Resource.Strings;

#endregion

namespace Talrotro.EMSX.ControlPanel.Widget
{
    using ControlPanel = Talrotro.EMSX.ControlPanel.VM.ControlPanel;

    /// <summary>
    ///     Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : UserControl, INotifyPropertyChanged {
        public Settings() {
            InitializeComponent();
            m_chkTeamEnabled.Click += m_chkTeamEnabled_Click;
            m_chkTeamEnabled.IsEnabledChanged += m_chkTeamEnabled_IsEnabledChanged;
            m_txtTeamName.Text = "";
            // Setting IsChecked in code does not raise Click, so this initial registry value does
            // not touch the model, which is still unset here.
            m_chkTeamEnabled.IsChecked = RegistrySettings.EmsxSystemEnableTeamView.Value;
        }

        /// <summary>
        /// The flag is true only when the checkbox is both enabled and checked; an enabled but
        /// unchecked box gives false.
        /// </summary>
        private void m_chkTeamEnabled_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) {
            ControlPanel.IsTeamViewEditable = false;
            if (m_chkTeamEnabled.IsEnabled) {
                if (m_chkTeamEnabled.IsChecked.Value) {
                    ControlPanel.IsTeamViewEditable = true;
                }
            }
            ControlPanel.NotifyCommonPropertyChange();
        }

        /// <summary>
        /// Unchecking clears the team name before editing is turned off; checking keeps the current
        /// name.
        /// </summary>
        private void m_chkTeamEnabled_Click(object sender, RoutedEventArgs e) {
            if (!m_chkTeamEnabled.IsChecked.Value) {
                ControlPanel.TeamName = "";
            }
            ControlPanel.IsTeamViewEditable = m_chkTeamEnabled.IsChecked.Value;
            ControlPanel.NotifyCommonPropertyChange();
        }

        private ControlPanel m_controlPanel;

        public bool IsTeamViewEditable {
            // Requires the box to be checked and the control panel to be stopped.
            get { return m_chkTeamEnabled.IsChecked.Value && ControlPanel.IsStopped; }
        }

        public ControlPanel ControlPanel {
            get { return m_controlPanel; }
            set {
                m_controlPanel = value;
                m_chkTeamEnabled.DataContext = ControlPanel;
                m_txtTeamName.DataContext = ControlPanel;

                m_txtTime.DataContext = ControlPanel;
                m_chkCaseSensitiveFields.DataContext = m_controlPanel;
            }
        }

        /// <summary>
        /// The event is raised only when a handler is attached.
        /// </summary>
        protected void NotifyPropertyChanged(string info) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
    }
}
