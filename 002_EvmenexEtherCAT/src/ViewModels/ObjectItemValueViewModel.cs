/*
 * Holds one selectable value of an object dictionary entry: a number plus its display text. Each
 * setter raises PropertyChanged only when the value really changes, and the text is compared
 * ordinally. ObjectItemViewModel builds one instance per value item to fill its drop-down list.
 */
using System;
using System.ComponentModel;

namespace Evmenex.EtherCAT.ViewModels
{
    /// <summary>
    /// 对象字典项取值范围ViewModel
    /// </summary>
    public class ObjectItemValueViewModel : INotifyPropertyChanged
    {
        public ObjectItemValueViewModel()
        { }

        /// <summary>
        /// The property setters run here. A handler can only be attached after construction, so no
        /// events reach anyone.
        /// </summary>
        public ObjectItemValueViewModel(int number, string valueString)
        {
            Number = number;
            ValueString = valueString;
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        #region Number

        private int _Number;
        /// <summary>
        /// 取值
        /// </summary>
        public int Number
        {
            get { return _Number; }
            set
            {
                if (_Number != value)
                {
                    _Number = value;
                    OnPropertyChanged(nameof(Number));
                }
            }
        }

        #endregion

        #region ValueString

        private string _ValueString;
        /// <summary>
        /// 值描述
        /// </summary>
        public string ValueString
        {
            get { return _ValueString; }
            set
            {
                // Ordinal comparison means that text differing only in case still counts as a
                // change and raises the event.
                if (!string.Equals(_ValueString, value, StringComparison.Ordinal))
                {
                    _ValueString = value;
                    OnPropertyChanged(nameof(ValueString));
                }
            }
        }

        #endregion

        #endregion

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Both setters go through this method. Derived classes can raise events for custom
        /// arguments through it.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
