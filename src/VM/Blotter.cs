/*
 * View-model for a blotter's field picker: AvailableFields holds the candidate fields for the
 * blotter type and SelectedFields the chosen ones. Assigning ExcelAdapter runs
 * LoadDataFromAdapter, which restores the selection from the schema stored in Excel or falls back
 * to LoadDefaults. The subclasses join the selection into a comma-separated list and pass it to a
 * VBA create or update call. On success they mark the blotter present and operable; otherwise they
 * ask ControlPanel to refresh. ControlPanel must be set before the operability and enablement
 * properties are read.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Collections.Specialized;
using Talrotro.EMSX.ControlPanel.Common;
using Talrotro.EMSX.ControlPanel.Model;
using Talrotro.EMSX.ControlPanel.Common.Resource;


namespace Talrotro.EMSX.ControlPanel.VM
{
    /// <summary>
    /// Blotter controller
    /// Contains available and selected fields
    /// </summary>
    public class Blotter : PropertyNotification, IDisposable
    {
        /// <summary>
        /// Backing flag for IsBlotterPresent, assigned only in that setter so the ControlPanel
        /// callback and notifications fire; subclasses read it for their captions.
        /// </summary>
        protected bool _isBlotterPresent;
        ExcelAdapter _excelAdapter;
        /// <summary>
        /// Used as the prefix of the revert-to-defaults warning, and set by each subclass
        /// constructor.
        /// </summary>
        protected string m_blotterName = null;

        //Two ObservableCollection for list box
        protected ObservableCollection<FieldInfoAdapter> m_availableFields = new ObservableCollection<FieldInfoAdapter>();
        protected ObservableCollection<FieldInfoAdapter> m_selectedFields = new ObservableCollection<FieldInfoAdapter>();

        /// <summary>
        /// Selects which stored schema and presence check the adapter uses; each subclass
        /// overwrites the Stage default in its constructor.
        /// </summary>
        protected BlotterType m_blotterType = BlotterType.Stage;

        public Blotter()
        {
            // Any add, remove or clear on the selection marks the blotter dirty, and the Excel
            // loaders reset the flag after they finish.
            m_selectedFields.CollectionChanged += m_selectedFields_CollectionChanged;
        }

        protected void m_selectedFields_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsDirty = true;
        }

        public bool IsDirty { get; set; }

        /// <summary>
        /// The stored schema is read only when an adapter exists and reports a blotter of this
        /// type; otherwise defaults are applied and IsDirty is left as it is.
        /// </summary>
        public void LoadDataFromAdapter()
        {
            if (ExcelAdapter == null || !ExcelAdapter.IsBlotterPresent(m_blotterType))
            {
                LoadDefaults();
                return;
            }

            LoadFromExcel();
            IsDirty = false;
        }

        /// <summary>
        /// Rejects a schema if any saved entry failed to resolve, or if any available field flagged
        /// IsSystem is missing from it by display name.
        /// </summary>
        protected virtual bool IsSchemaValid(Schema schema)
        {
            if (schema.HadInvalid)
                return false;

            // check if the system fields are present
            foreach (FieldInfoAdapter fia in AvailableFields)
            {
                if (fia.IsSystem && schema.GetFieldByDisplayName(fia.DisplayName) == null)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Presence is set before the schema is read, so ControlPanel learns of the blotter even
        /// when the stored schema is null or empty and the method returns with the previous
        /// selection untouched.
        /// </summary>
        protected virtual void LoadFromExcel()
        {
            IsBlotterPresent = true;
            Schema schema = ExcelAdapter.GetBlotterSchema(m_blotterType);

            // this should never happen unless something is wrong with storage
            if (schema == null || schema.Length == 0)
                return;

            // SelectedFields is emptied before the flags are reset, and disabled adapters keep
            // their current flag.
            SelectedFields.Clear();
            //reset in available list, otherwise FieldInfoAdapter will not receive change event
            foreach (FieldInfoAdapter fia in m_availableFields)
            {
                if (fia.IsEnabled)
                    fia.IsSelected = false;
            }

            // An invalid schema is replaced. LoadDefaults marks the blotter absent and
            // UpdateBlotter writes the defaults back. A successful subclass update marks the
            // blotter present again, while the base UpdateBlotter does nothing.
            if (!IsSchemaValid(schema))
            {
                MessageBox.Show(m_blotterName + " " + Strings.RevertingToDef, Strings.EmsxMsgLabel, MessageBoxButton.OK, MessageBoxImage.Warning);
                LoadDefaults();
                UpdateBlotter();
                return;
            }
                
            // turn on fields in blotter
            foreach (FieldInfo fi in schema.Fields)
            {
                // Each schema field turns on the first available adapter with the same display
                // name; schema fields with no matching adapter are ignored.
                foreach (FieldInfoAdapter fia in m_availableFields)
                {
                    if (fia.DisplayName != fi.DisplayName)
                        continue;
                    fia.IsSelected = true;          // all fields stored in selected list
                    break;
                }
            }

            IsDirty = false;        // turn off because loading

            NotifyCommonPropertyChange();
        }

        /// <summary>
        /// The base versions do nothing; each subclass builds its own field list and VBA call.
        /// </summary>
        public virtual void CreateBlotter() { }
        public virtual void UpdateBlotter() { }
        public virtual string SelectedFieldNames() { return ""; }

        public virtual bool IsOrderBlotter() { return false; }

        public virtual bool IsStageBlotter() { return false; }
        public virtual bool IsRouteBlotter() { return false; }

        /// <summary>
        /// Selects every field carrying the Required category bit plus the five fields named below,
        /// and unflags every other adapter, including ones selected before. Also marks the blotter
        /// absent, which causes no change or callback when it already was, as during construction.
        /// </summary>
        protected void LoadDefaults()
        {
            IsBlotterPresent = false;
            SelectedFields.Clear();

            foreach (FieldInfoAdapter fia in AvailableFields)
            {
                if ((fia.FieldInfo.Category & Category.Required) == Category.Required)
                    fia.IsSelected = true;
                else if(fia.FieldInfo.Name == "EMSX_GTD_DATE"
                    || fia.FieldInfo.Name == "EMSX_LIMIT_PRICE"
                    || fia.FieldInfo.Name == "EMSX_AVG_PRICE"
                    || fia.FieldInfo.Name == "EMSX_STOP_PRICE"
                    || fia.FieldInfo.Name == "EMSX_TRADER")
                {
                    fia.IsSelected = true;
                }
                else
                    fia.IsSelected = false;
            }

            NotifyCommonPropertyChange();
        }

        /// <summary>
        /// Mirrors an adapter's IsSelected flag into SelectedFields; the Contains check keeps a
        /// field from being listed twice when it is flagged again.
        /// </summary>
        public void OnSelectionChange(FieldInfoAdapter field)
        {
            if (field.IsSelected)
            {
                if (!SelectedFields.Contains(field))
                    SelectedFields.Add(field);
            }
            else
            {
                SelectedFields.Remove(field);
            }
        }

        /// <summary>
        /// Raises change events for every listed property derived from presence or running state,
        /// so bindings re-read them together.
        /// </summary>
        protected void NotifyCommonPropertyChange()
        {
            NotifyPropertyChanged("ManageCaption");
            NotifyPropertyChanged("ExtendedCaption");
            NotifyPropertyChanged("AvailableFields");
            NotifyPropertyChanged("SelectedFields");
            NotifyPropertyChanged("IsBlotterPresent");
            NotifyPropertyChanged("IsBlotterOperable");
            NotifyPropertyChanged("CreateVisibility");
            NotifyPropertyChanged("UpdateVisibility");
            NotifyPropertyChanged("CreateEnabled");
            NotifyPropertyChanged("UpdateEnabled");
        }

        public string ManageCaption
        {
            get
            {
                return _isBlotterPresent ? Strings.EditBlotter : Strings.BuildBlotter;
            }
        }

        public virtual string ExtendedCaption
        {
            get
            {
                return _isBlotterPresent ? Strings.EditBlotter : Strings.BuildBlotter;
            }

        }

        public bool IsBlotterPresent        // in the Excel
        {
            get { return _isBlotterPresent; }
            set
            {
                // Only a real change notifies. ControlPanel is informed when attached, which it is
                // not during construction.
                if (_isBlotterPresent != value)
                {
                    _isBlotterPresent = value;
                    if(ControlPanel != null)
                        ControlPanel.BlotterIsPresent(this, value);     // we call it here because this is the only way to access EMSX Adapter
                    NotifyCommonPropertyChange();
                }
            }
        }

        /// <summary>
        /// The getter reads IsRunning on ControlPanel, so ControlPanel must be non-null.
        /// </summary>
        public bool IsBlotterOperable   
        {
            get
            {
                return _isBlotterPresent && ControlPanel.IsRunning;
            }
            // The assigned value is ignored; any assignment only re-raises the notifications,
            // which the subclass create and update methods use after a successful VBA call.
            set                             // we replace set so it can still be Set
            {
                NotifyCommonPropertyChange();
            }
        }

        public Visibility ActionVisibility
        {
            get
            {
                return ControlPanel.IsRunning ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Create and update controls are mutually exclusive: create shows only while no blotter is
        /// present, update only while one is.
        /// </summary>
        public Visibility CreateVisibility
        {
            get
            {
                return IsBlotterPresent ? Visibility.Hidden : Visibility.Visible;
            }
        }

        public Visibility UpdateVisibility
        {
            get
            {
                return IsBlotterPresent ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Both are enabled only while ControlPanel is not running, and both require ControlPanel
        /// to be non-null.
        /// </summary>
        public bool CreateEnabled { get { return !ControlPanel.IsRunning; } }
        public bool UpdateEnabled { get { return !ControlPanel.IsRunning; } }

        public ObservableCollection<FieldInfoAdapter> AvailableFields { get { return m_availableFields; } }
        public ObservableCollection<FieldInfoAdapter> SelectedFields { get { return m_selectedFields; } }

        public ExcelAdapter ExcelAdapter
        {
            get
            {
                return _excelAdapter;
            }

            // Every assignment, including null, reloads the selection; null leads to the defaults.
            set
            {
                _excelAdapter = value;
                NotifyPropertyChanged("ExcelAdapter");
                LoadDataFromAdapter();
            }
        }

        public ControlPanel ControlPanel { get; set; }

        /// <summary>
        /// Drops the two references only; the field collections and the selection handler stay in
        /// place.
        /// </summary>
        public void Dispose()
        {
            _excelAdapter = null;
            ControlPanel = null;
        }
    }

    /// <summary>
    /// specialized version for order blotter
    /// </summary>
    public class OrderBlotter : Blotter
    {
        /// <summary>
        /// Fixed leading columns; the trailing comma lets the selected display names follow
        /// directly.
        /// </summary>
        const string k_OrderDefaultFields = "Request Status,Sequence Number,";

        public OrderBlotter()
        {
            m_blotterType = BlotterType.Order;
            m_blotterName = "Order Blotter";

            // Offers Order-category fields carrying the User bit, skipping fields whose Category
            // is exactly System.
            FieldInfo[] data = MetaDataManager.theMDM.GetFieldsByCategory(Category.Order);
            foreach (FieldInfo fi in data)
            {
                if (fi.Category == Category.System)
                    continue;
                if ((fi.Category & Category.User) == Category.User)
                {
                    FieldInfoAdapter fia = new FieldInfoAdapter(fi, this);
                    m_availableFields.Add(fia);
                }
            }
            LoadDefaults();
        }

        public override string ExtendedCaption
        {
            get
            {
                return _isBlotterPresent ? Strings.EditOrderBlotter : Strings.BuildOrderBlotter;
            }

        }

        public override bool IsOrderBlotter() { return true; }

        /// <summary>
        /// Example: with fields A and B selected the list is "Request Status,Sequence Number,A,B".
        /// With none selected, removing the last character strips the prefix's own trailing comma,
        /// giving "Request Status,Sequence Number".
        /// </summary>
        public override void CreateBlotter()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(k_OrderDefaultFields);
            foreach (FieldInfoAdapter fia in SelectedFields)
            {
                sb.Append(fia.DisplayName);
                sb.Append(',');
            }
            sb.Remove(sb.Length - 1, 1);

            // HydrateEnums must succeed first, because the && skips the VBA create call otherwise.
            // On success the route UI is activated; on any failure ControlPanel is refreshed.
            if (ExcelAdapter.HydrateEnums() && ExcelAdapter.CallVBAFunc1RunningTable<bool, string>(Constants.vba_CreateOrderBlotter, sb.ToString()))
            {
                IsBlotterPresent = true;
                IsBlotterOperable = true;
                ControlPanel.ActivateRouteUI();
                return;
            }
            ControlPanel.Refresh();
        }

        public override void UpdateBlotter()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(k_OrderDefaultFields);
            foreach (FieldInfoAdapter fia in SelectedFields)
            {
                sb.Append(fia.DisplayName);
                sb.Append(',');
            }
            sb.Remove(sb.Length - 1, 1);

            // Unlike CreateBlotter, the update skips HydrateEnums and activates no further UI.
            if (ExcelAdapter.CallVBAFunc1RunningTable<bool, string>(Constants.vba_UpdateOrderBlotter, sb.ToString()))
            {
                IsBlotterPresent = true;
                IsBlotterOperable = true;
                return;
            }
            ControlPanel.Refresh();
        }

        /// <summary>
        /// Uses the same display-name prefix, but follows it with internal field names rather than
        /// display names, leaving out fields whose Category is exactly System.
        /// </summary>
        public override string SelectedFieldNames()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(k_OrderDefaultFields);
            foreach (FieldInfoAdapter fia in SelectedFields)
            {
                if (fia.FieldInfo.Category == Category.System)
                    continue;
                sb.Append(fia.FieldInfo.Name);
                sb.Append(',');
            }
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }
    }

    /// <summary>
    /// Stage blotter
    /// </summary>
    public class StagingBlotter : Blotter
    {
        /// <summary>
        /// Five fixed leading columns for the stage blotter, with a trailing comma for the selected
        /// names.
        /// </summary>
        const string k_StageDefaultFields = "Action Trigger,Action,Request Status,Sequence Number,Route Number,";

        public StagingBlotter()
        {
            m_blotterType = BlotterType.Stage;
            m_blotterName = "Staging Blotter";

            // Offers every Input-category field except those whose Category is exactly System;
            // unlike the order blotter, no User bit is required.
            FieldInfo[] data = MetaDataManager.theMDM.GetFieldsByCategory(Category.Input);
            foreach (FieldInfo fi in data)
            {
                if (fi.Category == Category.System)
                    continue;
                FieldInfoAdapter fia = new FieldInfoAdapter(fi, this);
                m_availableFields.Add(fia);
            }
            LoadDefaults();
        }

        public override string ExtendedCaption
        {
            get
            {
                return _isBlotterPresent ? Strings.EditStageBlotter : Strings.BuildStageBlotter;
            }

        }

        public override bool IsStageBlotter() { return true; }

        public override void CreateBlotter()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(k_StageDefaultFields);
            foreach (FieldInfoAdapter fia in SelectedFields)
            {
                sb.Append(fia.DisplayName);
                sb.Append(',');
            }
            sb.Remove(sb.Length - 1, 1);

            // Success activates the order UI; failure, including a failed HydrateEnums, refreshes
            // ControlPanel.
            if (ExcelAdapter.HydrateEnums() && ExcelAdapter.CallVBAFunc1RunningTable<bool, string>(Constants.vba_CreateStageBlotter, sb.ToString()))
            {
                IsBlotterPresent = true;
                IsBlotterOperable = true;
                ControlPanel.ActivateOrderUI();
                return;
            }
            ControlPanel.Refresh();
        }

        public override void UpdateBlotter()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(k_StageDefaultFields);
            foreach (FieldInfoAdapter fia in SelectedFields)
            {
                sb.Append(fia.DisplayName);
                sb.Append(',');
            }
            sb.Remove(sb.Length - 1, 1);

            // The update path has no HydrateEnums call and no UI activation.
            if (ExcelAdapter.CallVBAFunc1RunningTable<bool, string>(Constants.vba_UpdateStageBlotter, sb.ToString()))
            {
                IsBlotterPresent = true;
                IsBlotterOperable = true;
                return;
            }
            ControlPanel.Refresh();
        }

        /// <summary>
        /// Joins internal names after the display-name prefix and skips fields whose Category is
        /// exactly System.
        /// </summary>
        public override string SelectedFieldNames()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(k_StageDefaultFields);
            foreach (FieldInfoAdapter fia in SelectedFields)
            {
                if (fia.FieldInfo.Category == Category.System)
                    continue;
                sb.Append(fia.FieldInfo.Name);
                sb.Append(',');
            }
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }
    }

    /// <summary>
    /// Route blotter
    /// </summary>
    public class RouteBlotter : Blotter
    {
        /// <summary>
        /// Three fixed leading columns, ending in Route Number.
        /// </summary>
        const string k_RouteDefaultFields = "Request Status,Sequence Number,Route Number,";

        public RouteBlotter()
        {
            m_blotterType = BlotterType.Route;
            m_blotterName = "Route Blotter";

            // Offers every Route-category field except those whose Category is exactly System.
            FieldInfo[] data = MetaDataManager.theMDM.GetFieldsByCategory(Category.Route);
            foreach (FieldInfo fi in data)
            {
                if (fi.Category == Category.System)
                    continue;
                FieldInfoAdapter fia = new FieldInfoAdapter(fi, this);
                m_availableFields.Add(fia);
            }
            LoadDefaults();
        }

        public override string ExtendedCaption
        {
            get
            {
                return _isBlotterPresent ? Strings.EditRouteBlotter : Strings.BuildRouteBlotter;
            }

        }

        public override bool IsRouteBlotter() { return true; }

        public override void CreateBlotter()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(k_RouteDefaultFields);
            foreach (FieldInfoAdapter fia in SelectedFields)
            {
                sb.Append(fia.DisplayName);
                sb.Append(',');
            }
            sb.Remove(sb.Length - 1, 1);

            // Success activates the main console UI; otherwise ControlPanel is refreshed.
            if (ExcelAdapter.HydrateEnums() && ExcelAdapter.CallVBAFunc1RunningTable<bool, string>(Constants.vba_CreateRouteBlotter, sb.ToString()))
            {
                IsBlotterPresent = true;
                IsBlotterOperable = true;
                ControlPanel.ActivateMainConsoleUI();
                return;
            }
            ControlPanel.Refresh();
        }

        public override void UpdateBlotter()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(k_RouteDefaultFields);
            foreach (FieldInfoAdapter fia in SelectedFields)
            {
                sb.Append(fia.DisplayName);
                sb.Append(',');
            }
            sb.Remove(sb.Length - 1, 1);

            // As with the other blotters, the update has no HydrateEnums call and no UI
            // activation.
            if (ExcelAdapter.CallVBAFunc1RunningTable<bool, string>(
                Constants.vba_UpdateRouteBlotter, sb.ToString()))
            {
                IsBlotterPresent = true;
                IsBlotterOperable = true;
                return;
            }
            ControlPanel.Refresh();
        }

        /// <summary>
        /// With nothing selected, the result is "Request Status,Sequence Number,Route Number" once
        /// the final comma is removed.
        /// </summary>
        public override string SelectedFieldNames()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(k_RouteDefaultFields);
            foreach (FieldInfoAdapter fia in SelectedFields)
            {
                if (fia.FieldInfo.Category == Category.System)
                    continue;
                sb.Append(fia.FieldInfo.Name);
                sb.Append(',');
            }
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }
    }

}
