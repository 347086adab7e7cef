/*
 * Holds a side-by-side comparison of two slave lists, one row per slave number. Each
 * SlaveItemCompareViewModel row stores the name and SlaveVersion from both sides plus a match
 * flag. CompareNetworkViewModel collects the rows in CompareResult through AddResult and also
 * exposes an EnableImport flag. Both classes implement INotifyPropertyChanged directly and raise
 * it from setters only when the new value differs.
 */
using Evmenex.EtherCAT.Models;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Evmenex.EtherCAT.ViewModels
{
    public class SlaveItemCompareViewModel:INotifyPropertyChanged
    {
        private int _number;
        private string _slaveName0;
        private SlaveVersion _version0;
        private string _slaveName1;
        private SlaveVersion _version1;
        private  bool _result;

        /// <summary>
        /// Leaves every field at its default, so Result is false.
        /// </summary>
        public SlaveItemCompareViewModel() { }
        public SlaveItemCompareViewModel(int number,string slaveName0,SlaveVersion version0,
            string slaveName1, SlaveVersion version1)
        {
            this.Number = number;
            this.SlaveName0 = slaveName0;
            this.Version0 = version0;
            this.SlaveName1 = slaveName1;
            this.Version1 = version1;

            // Result is computed once, here: names must match by ordinal string equality and
            // versions by SlaveVersion's == operator. Changing a name or version later does not
            // recompute it.
            this.Result = SlaveName0 == slaveName1 && Version0 == Version1;

        }
        public int Number
        {
            get { return _number; }
            set
            {
                if (_number == value)
                {
                    return;
                }

                _number = value;
                OnPropertyChanged(nameof(Number));
            }
        }

        public string SlaveName0
        {
            get { return _slaveName0; }
            set
            {
                // Ordinal comparison, so names that differ only in letter case count as different
                // and raise a notification.
                if (string.Equals(_slaveName0, value, StringComparison.Ordinal))
                {
                    return;
                }

                _slaveName0 = value;
                OnPropertyChanged(nameof(SlaveName0));
            }
        }

        public SlaveVersion Version0
        {
            get { return _version0; }
            set
            {
                // Uses SlaveVersion's == operator to decide whether the value changed.
                if (_version0 == value)
                {
                    return;
                }

                _version0 = value;
                OnPropertyChanged(nameof(Version0));
            }
        }
        public string SlaveName1
        {
            get { return _slaveName1; }
            set
            {
                if (string.Equals(_slaveName1, value, StringComparison.Ordinal))
                {
                    return;
                }

                _slaveName1 = value;
                OnPropertyChanged(nameof(SlaveName1));
            }
        }

        public SlaveVersion Version1
        {
            get { return _version1; }
            set
            {
                if (_version1 == value)
                {
                    return;
                }

                _version1 = value;
                OnPropertyChanged(nameof(Version1));
            }
        }
        public  bool Result
        {
            get { return _result; }
            set
            {
                if (_result == value)
                {
                    return;
                }

                _result = value;
                OnPropertyChanged(nameof(Result));
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call means raising the event with no subscribers does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }

    public class CompareNetworkViewModel:INotifyPropertyChanged
    {
        private ObservableCollection<SlaveItemCompareViewModel> _compareResult;
        private bool _enableImport;
        public CompareNetworkViewModel()
        {
            // The collection exists from construction, so AddResult can append without a null
            // check.
            CompareResult = new ObservableCollection<SlaveItemCompareViewModel>();
        }
        public ObservableCollection<SlaveItemCompareViewModel> CompareResult
        {
            get { return _compareResult; }
            set
            {
                // Assigning the same instance does nothing; any other instance replaces the list
                // and notifies.
                if (Equals(_compareResult, value))
                {
                    return;
                }
                _compareResult = value;
                OnPropertyChanged(nameof(CompareResult));
            }
        }

        public bool EnableImport
        {
            get { return _enableImport; }
            set
            {
                if (_enableImport == value)
                {
                    return;
                }
                _enableImport = value;
                OnPropertyChanged(nameof(EnableImport));
            }
        }

        /// <summary>
        /// Each call appends a new row; adding the same number twice gives two rows.
        /// </summary>
        public void AddResult(int number, string slave0,SlaveVersion version0, string slave1 , SlaveVersion version1)
        {
            this.CompareResult.Add(new SlaveItemCompareViewModel(number, slave0, version0, slave1, version1));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
  
}
