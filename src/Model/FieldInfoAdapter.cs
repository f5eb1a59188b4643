/*
 * Wraps a FieldInfo as a selectable row in a blotter's field picker, exposing its display name and
 * a bindable IsSelected flag. A field whose category includes the System flag starts selected,
 * cannot be toggled and is hidden. Each selection change is reported to the parent Blotter before
 * PropertyChanged is raised.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Talrotro.EMSX.ControlPanel.Model
{
    public class FieldInfoAdapter : INotifyPropertyChanged
    {
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Runs on every assignment, even when the value does not change, so the parent
                // also hears repeats. The constructor's assignment reaches the parent too, before
                // any PropertyChanged subscriber can exist.
                _isSelected = value;
                if (_parent != null)
                {
                    _parent.OnSelectionChange(this);
                }
                NotifyPropertyChanged("IsSelected");
            }
        }
        bool _isSelected;
        public string DisplayName
        {
            get
            {
                return FieldInfo.DisplayName;
            }
        }
        public FieldInfoAdapter(FieldInfo fieldInfo, VM.Blotter parent)
        {
            FieldInfo = fieldInfo;
            _parent = parent;
            // Masking with System tests only that bit, so a field that has System plus other
            // flags, such as the ticker, still counts as required.
            IsSelected = (Category.System == (fieldInfo.Category & Category.System));//required category , it's a must have, should be checked 
        }
        public bool IsEnabled
        {
            get
            {
                return (Category.System != (FieldInfo.Category & Category.System));
            }
        }
        public bool IsSystem
        {
            get
            {
                return (Category.System == (FieldInfo.Category & Category.System));
            }
        }

        public Visibility Visibility
        {
            get
            {
                if (IsSystem)
                {
                    // Hidden rather than Collapsed keeps the row's layout space while not drawing
                    // it.
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }
        #region Properties

        public FieldInfo FieldInfo { get; private set; }

        #endregion

        private VM.Blotter _parent;

        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
