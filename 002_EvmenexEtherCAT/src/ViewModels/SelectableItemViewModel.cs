/*
 * Pairs any value with a selection flag for list binding; both setters skip equal values and
 * otherwise notify through ModelBase.SetProperty under the property's name.
 */
using Evmenex.EtherCAT.Models;

namespace Evmenex.EtherCAT.ViewModels
{
    public class SelectableItemViewModel<T> : ModelBase
    {
        public SelectableItemViewModel()
        {
        }

        public SelectableItemViewModel(T vm, bool isSelected)
        {
            VM = vm;
            IsSelected = isSelected;
        }

        public T VM
        {
            get { return _vm; }
            set { if (Equals(_vm, value)) { return; } SetProperty(ref _vm, value, "VM"); }
        }
        private T _vm;

        public bool IsSelected
        {
            get { return _isSelected; }
            set { if (_isSelected == value) { return; } SetProperty(ref _isSelected, value, "IsSelected"); }
        }
        private bool _isSelected;
    }
}
