/*
 * Backs a multi-axis tuning result list in which each SelectAutoTuningAxisViewModel wraps one
 * AutoTuningViewModel as a selectable row in Axises. The Select, Save, Restore and Close commands
 * are assigned from outside. Changing IsSelectAll runs Select with the new value, while
 * ResetSelectAll changes the same flag without running it.
 */
using Evmenex.EtherCAT.Models;
using System.Collections.ObjectModel;

namespace Evmenex.EtherCAT.ViewModels
{
    public class SelectAutoTuningAxisViewModel : SelectableItemViewModel<AutoTuningViewModel>
    {
        /// <summary>
        /// The wrapped view model is stored in VM from the base class.
        /// </summary>
        public SelectAutoTuningAxisViewModel(AutoTuningViewModel model) 
        {
            VM = model;
        }
    }
    public class MultiAxisAutoTuningResultViewModel:ModelBase
    {
        private bool _isSelectAll;
        private DelegateCommand<bool> _select;
        private DelegateCommand _save;
        private DelegateCommand _restore;
        private DelegateCommand _close;
        private bool _canClose;

        public MultiAxisAutoTuningResultViewModel()
        {
            Axises = new ObservableCollection<SelectAutoTuningAxisViewModel>();
        }

        public ObservableCollection<SelectAutoTuningAxisViewModel> Axises { get; }

        public bool IsSelectAll
        {
            get { return _isSelectAll; }
            set
            {
                if (_isSelectAll == value)
                {
                    return;
                }
                // Select runs only after the new value is stored, and the setter calls it
                // directly, so Select must be assigned before IsSelectAll can change.
                if (SetProperty(ref _isSelectAll, value))
                {
                    Select.Execute(_isSelectAll);
                }
            }
        }
        public DelegateCommand<bool> Select
        {
            get { return _select; }
            set
            {
                if (Equals(Select, value))
                {
                    return;
                }
                SetProperty(ref _select, value);
            }
        }

        public DelegateCommand Save
        {
            get { return _save; }
            set
            {
                if (Equals(_save, value))
                {
                    return;
                }
                SetProperty(ref _save, value);
            }
        }

        public DelegateCommand Restore
        {
            get { return _restore; }
            set
            {
                if (Equals(_restore, value))
                {
                    return;
                }
                SetProperty(ref _restore, value);
            }
        }
        public DelegateCommand Close
        {
            get { return _close; }
            set
            {
                if (Equals(_close, value))
                {
                    return;
                }
                SetProperty(ref _close, value);
            }
        }

        public bool CanClose
        {
            get { return  _canClose; }
            set
            {
                if (_canClose == value)
                {
                    return;
                }
                _canClose = value;
                OnPropertyChanged(nameof(CanClose));
            }
        }

        /// <summary>
        /// Writes the backing field and raises IsSelectAll's notification without executing Select,
        /// so the displayed flag can change without applying a selection through Select.
        /// </summary>
        public void ResetSelectAll(bool value)
        {
            SetProperty(ref _isSelectAll, value, nameof(IsSelectAll));
        }
    }
}
