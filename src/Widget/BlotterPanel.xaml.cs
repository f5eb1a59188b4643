/*
 * Hosts the blotter field pickers and the build and update buttons. Both button handlers go
 * through the ControlPanel view model's connection check before calling into the Blotter view
 * model. Assigning Blotter binds the two lists and the buttons to that view model and hooks the
 * reorder event. A drag in the selected list is then mirrored by moving the item within
 * Blotter.SelectedFields. ControlPanel and Blotter must both be set before any button is clicked,
 * since the handlers dereference them without null checks.
 */
namespace Talrotro.EMSX.ControlPanel.Widget
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using Talrotro.EMSX.ControlPanel.Common;
    using Talrotro.EMSX.ControlPanel.Common.Utils;
    using Talrotro.EMSX.ControlPanel.Model;
    using Talrotro.EMSX.ControlPanel.Widget.Controls;
    using Talrotro.EMSX.ControlPanel.VM;

    using Strings = Talrotro.EMSX.ControlPanel.Common.Resource.Strings;

    /// <summary>
    /// Interaction logic for BlotterPanel.xaml
    /// </summary>
    public partial class BlotterPanel : UserControl, INotifyPropertyChanged
    {
        #region Member Variables

        /// <summary>
        /// the view model
        /// </summary>
        private Blotter m_blotter;
        #endregion Variables
        /// <summary>
        /// Constructor
        /// </summary>
        public BlotterPanel()
        {
            this.InitializeComponent();
            // Handlers are attached in code right after InitializeComponent, once the named
            // buttons exist.
            this.m_btnUpdateTable.Click += this.updateTable;
            this.m_btnBuildTable.Click += this.buildTable;
        }
        public void SetListHeights(int height)
        {
            // Both lists always get the same height; any exception thrown while setting it is
            // swallowed, so this call never fails.
            try
            {
                this.m_lstAvailableFields.Height = height;
                this.m_lstSelectedFields.Height = height;
            }
            catch { }
        }

        /// <summary>
        ///  Event handler for build table Button
        /// </summary>
        /// <param name="sender">object raising event</param>
        /// <param name="e">e parameter</param>
        private void buildTable(object sender, RoutedEventArgs e)
        {
            if (this.ControlPanel.IsConnected == true)
            {
                Blotter.CreateBlotter();
                // On XL2003 the selected-field list is locked once a table has been built.
                if (this.ControlPanel.IsXL2003)
                {
                    this.m_lstSelectedFields.IsEnabled = false;
                }
                // Raised after the blotter call so bindings on shared control-panel properties
                // pick up the new state.
                this.ControlPanel.NotifyCommonPropertyChange();
            }
            else
            {
                // Refresh runs before the warning so the panel re-reads its state before the user
                // sees the message.
                this.ControlPanel.Refresh();
                MessageBox.Show(Strings.EmsxNoActiveWorkbook, Strings.EmsxMsgLabel, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Event handler for update table button
        /// </summary>
        /// <param name="sender">object raising event</param>
        /// <param name="e">e parameter</param>
        private void updateTable(object sender, RoutedEventArgs e)
        {
            if (this.ControlPanel.IsConnected == true)
            {
                // Same connection gate as buildTable, but updates the existing table and never
                // locks the field list.
                Blotter.UpdateBlotter();
                this.ControlPanel.NotifyCommonPropertyChange();
            }
            else
            {
                this.ControlPanel.Refresh();
                MessageBox.Show(Strings.EmsxNoActiveWorkbook, Strings.EmsxMsgLabel, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        #region Properties
        /// <summary>
        /// Gets or sets the view model for the blotter
        /// </summary>
        public Blotter Blotter
        {
            get { return this.m_blotter; }
            set
            {
                this.m_blotter = value;
                // The value must be non-null, because this line reads through the property just
                // assigned.
                this.m_lstAvailableFields.ItemsSource = this.Blotter.AvailableFields;
                this.m_btnUpdateTable.DataContext = this.Blotter;
                this.m_btnBuildTable.DataContext = this.Blotter;
                this.m_lstSelectedFields.ItemsSource = this.Blotter.SelectedFields;
                this.m_lstSelectedFields.ItemsReordered += this.m_lstSelectedFields_ItemsReordered;
            }
        }

        /// <summary>
        /// Gets or sets the control panel viewmodel
        /// </summary>
        public Talrotro.EMSX.ControlPanel.VM.ControlPanel ControlPanel { get; set; }

        private void m_lstSelectedFields_ItemsReordered(object sender, RoutedEventArgs e)
        {
            // Worked example: list [A,B,C] with A dragged to the end gives OriginalItemIndex 0 and
            // SelectedIndex 2. RemoveAt(0) leaves [B,C], and Insert(2, A) appends, giving [B,C,A].
            // Removal comes first, so newIndex counts positions in the shortened list.
            int newIndex = m_lstSelectedFields.SelectedIndex;
            int oldIndex = m_lstSelectedFields.OriginalItemIndex;

            FieldInfoAdapter item = m_blotter.SelectedFields[oldIndex];
            m_blotter.SelectedFields.RemoveAt(oldIndex);
            m_blotter.SelectedFields.Insert(newIndex, item);
        }

        #endregion Properties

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
            // With no subscribers the event is null, and the call does nothing.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion
    }

}
