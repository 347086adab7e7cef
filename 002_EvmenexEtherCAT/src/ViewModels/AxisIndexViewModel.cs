/*
 * Extends ObjectIndexViewModel with an axis number and that axis's collection of object-index
 * sets. PropertyChanged is raised only when a value actually changes.
 */
using System.Collections.ObjectModel;

namespace Evmenex.EtherCAT.ViewModels
{
    public class AxisIndexViewModel : ObjectIndexViewModel
    {
        private int _axisIndex;

        private ObservableCollection<ObjectIndexSetViewModel> _axisCollection;
        public int AxisIndex
        {
            get { return _axisIndex; }
            set
            {
                if (_axisIndex == value)
                {
                    return;
                }

                _axisIndex = value;
                OnPropertyChanged(nameof(AxisIndex));
            }
        }
        public ObservableCollection<ObjectIndexSetViewModel> AxisCollection
        {
            get { return _axisCollection; }
            set
            {
                // Equals compares the collections by reference, so assigning a new collection with
                // the same items still notifies.
                if (Equals(AxisCollection, value))
                {
                    return;
                }

                _axisCollection = value;
                OnPropertyChanged(nameof(AxisCollection));
            }
        }

    }
}
