/*
 * Holds twenty-two on/off input states as bool properties and raises PropertyChanged for a
 * property only when its value actually flips. Each setter compares the incoming value with its
 * backing field and returns early when they are equal. Otherwise it stores the value and passes
 * the property's name to OnPropertyChanged, which invokes any subscribers. No property reads or
 * affects another one, and values enter only through the setters. A listener learns which input
 * changed from the event's property name and reads the new state from the property itself.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
namespace Evmenex.EtherCAT.ViewModels
{
    public class DigitalInputViewModel :INotifyPropertyChanged
    {
        /// <summary>
        /// None of these fields is initialised, so every input reads false after construction and
        /// no event is raised for that starting state. The first write of true is what produces the
        /// first notification.
        /// </summary>
        private bool _EXT2;
        private bool _ZSingal;
        private bool _EXI1;
        private bool _Brake;
        private bool _InPlace;
        private bool _EmergencyStop;
        private bool _EDM;
        private bool _STO2;
        private bool _STO1;
        private bool _Origin;
        private bool _PositiveLimit;
        private bool _NegativeLimit;
        private bool _IN10;
        private bool _IN9;
        private bool _IN8;
        private bool _IN7;
        private bool _IN6;
        private bool _IN5;
        private bool _IN4;
        private bool _IN3;
        private bool _IN2;
        private bool _IN1;
        public bool EXT2
        {
            get => this._EXT2;

            set
            {
                // Guarding on equality means repeated writes of the same state raise an event only
                // at the first change. For example, setting EXT2 to true three times in a row,
                // starting from false, raises one event, and the later two writes return here.
                if ((this._EXT2 == value))

                    return;
                this._EXT2 = value;

                // Each property passes its own nameof, so listeners can tell which input changed
                // from PropertyName alone. A mismatched name here would report the change under
                // another input's name.
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(EXT2)));
            }
        }

        /// <summary>
        /// ZSingal follows the same compare, store and notify steps as EXT2. Bindings must use the
        /// name exactly as written, because nameof yields it unchanged.
        /// </summary>
        public bool ZSingal
        {
            get => this._ZSingal;

            set
            {
                if ((this._ZSingal == value))

                    return;
                this._ZSingal = value;

                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ZSingal)));
            }
        }

        public bool EXI1
        {
            get => this._EXI1;

            set
            {
                if ((this._EXI1 == value))

                    return;
                this._EXI1 = value;

                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(EXI1)));
            }
        }

        public bool Brake
        {
            get => this._Brake;

            set
            {
                if ((this._Brake == value))

                    return;
                this._Brake = value;

                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Brake)));
            }
        }

        public bool InPlace
        {
            get => this._InPlace;

            set
            {
                if ((this._InPlace == value))

                    return;
                this._InPlace = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(InPlace)));
            }
        }

        public bool EmergencyStop
        {
            get => this._EmergencyStop;

            set
            {
                // A false-to-true and a true-to-false transition each raise exactly one event. The
                // event arguments carry only the name, so a listener that cares about the
                // direction must read EmergencyStop itself.
                if ((this._EmergencyStop == value))
                    return;

                this._EmergencyStop = value;

                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(EmergencyStop)));
            }
        }

        public bool EDM
        {
            get => this._EDM;

            set
            {
                if ((this._EDM == value))

                    return;
                this._EDM = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(EDM)));
            }
        }

        public bool STO2
        {
            get => this._STO2;

            set
            {
                if ((this._STO2 == value))

                    return;

                // The store comes before the event, so a handler that reads STO2 during
                // notification already sees the new value.
                this._STO2 = value;

                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(STO2)));
            }
        }

        public bool STO1
        {
            get => this._STO1;

            set
            {
                if ((this._STO1 == value))

                    return;

                this._STO1 = value;

                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(STO1)));
            }
        }

        public bool Origin
        {
            get => this._Origin;

            set
            {
                if ((this._Origin == value))

                    return;
                this._Origin = value;

                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Origin)));
            }
        }

        public bool PositiveLimit
        {
            get => this._PositiveLimit;

            set
            {
                if ((this._PositiveLimit == value))

                    return;
                // PositiveLimit and NegativeLimit are independent flags; nothing here stops both
                // being true at once or raises a combined event.
                this._PositiveLimit = value;

                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(PositiveLimit)));
            }
        }

        public bool NegativeLimit
        {
            get => this._NegativeLimit;

            set
            {
                if ((this._NegativeLimit == value))

                    return;
                this._NegativeLimit = value;

                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(NegativeLimit)));
            }
        }

        /// <summary>
        /// The numbered inputs are declared from IN10 down to IN1. The order has no effect, since
        /// each one has its own field and event name.
        /// </summary>
        public bool IN10
        {
            get => this._IN10;

            set
            {
                if ((this._IN10 == value))

                    return;
                this._IN10 = value;

                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IN10)));
            }
        }

        public bool IN9
        {
            get => this._IN9;

            set
            {
                if ((this._IN9 == value))

                    return;
                this._IN9 = value;

                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IN9)));
            }
        }

        public bool IN8
        {
            get => this._IN8;

            set
            {
                if ((this._IN8 == value))

                    return;
                this._IN8 = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IN8)));
            }
        }

        public bool IN7
        {
            get => this._IN7;

            set
            {
                if ((this._IN7 == value))

                    return;
                this._IN7 = value;

                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IN7)));
            }
        }

        public bool IN6
        {
            get => this._IN6;

            set
            {
                if ((this._IN6 == value))

                    return;
                this._IN6 = value;

                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IN6)));
            }
        }

        public bool IN5
        {
            get => this._IN5;

            set
            {
                if ((this._IN5 == value))

                    return;
                this._IN5 = value;

                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IN5)));
            }
        }

        public bool IN4
        {
            get => this._IN4;

            set
            {
                if ((this._IN4 == value))

                    return;
                this._IN4 = value;

                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IN4)));
            }
        }

        public bool IN3
        {
            get => this._IN3;

            set
            {
                if ((this._IN3 == value))

                    return;
                this._IN3 = value;

                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IN3)));
            }
        }

        public bool IN2
        {
            get => this._IN2;

            set
            {
                if ((this._IN2 == value))

                    return;
                this._IN2 = value;

                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IN2)));
            }
        }

        public bool IN1
        {
            get => this._IN1;

            set
            {
                if ((this._IN1 == value))

                    return;
                this._IN1 = value;

                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IN1)));
            }
        }

        /// <summary>
        /// The constructor does no work; the false starting values come from the default values of
        /// the bool fields.
        /// </summary>
        public DigitalInputViewModel()
        {
        }

        /// <summary>
        /// The attribute targets the compiler-generated delegate field of the event, so serializers
        /// that honour NonSerialized skip the subscriber list.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // With no subscribers the ?. operator turns this into a no-op. With subscribers, each
            // handler runs synchronously on the thread that called the setter.
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
