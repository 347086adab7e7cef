namespace Evmenex.EtherCAT.ViewModels
{
    using System;
    using PropertyChanged;

    /// <summary>
    /// MotionSimulator view model class
    /// </summary>
    [Serializable]
    [AddINotifyPropertyChangedInterface]
    public class MotionSimulatorViewModel
    {
        #region Property

        /// <summary>
        /// The device tree view model
        /// </summary>
        public DeviceTreeViewModel DeviceTreeVM { get; set; }

        /// <summary>
        /// The control motor view model
        /// </summary>
        public ControlMotorViewModel ControlMotorVM { get; set; }

        /// <summary>
        /// The control word status word view model
        /// </summary>
        public ControlWordStatusWordViewModel ControlWordVM { get; set; }

        /// <summary>
        /// The digital input view model
        /// </summary>
        public DigitalInputViewModel DigitalInputVM { get; set; }

        /// <summary>
        /// The Homing mode view model
        /// </summary>
        public HMViewModel HMVM { get; set; }

        /// <summary>
        /// The Profile Torque mode view model
        /// </summary>
        public PTViewModel PTVM { get; set; }

        /// <summary>
        /// The Profile Velocity mode view model
        /// </summary>
        public PVViewModel PVVM { get; set; }

        /// <summary>
        /// The Profile Position mode view model
        /// </summary>
        public PPViewModel PPVM { get; set; }

        /// <summary>
        /// Is the view visiable
        /// </summary>
        public bool IsViewVisiable { get; set; }

        #endregion  // Property

        #region Constructor

        /// <summary>
        /// Initializes a new instance of <see cref="MotionSimulatorViewModel"/>
        /// </summary>
        public MotionSimulatorViewModel()
        {
            // All child view models are built eagerly, so bindings never see null unless a caller
            // assigns null through a public setter. PropertyChanged.Fody weaves change
            // notification into these auto-properties, so replacing a child updates existing
            // bindings. Nothing here links the children to each other.
            DeviceTreeVM = new DeviceTreeViewModel();
            ControlMotorVM = new ControlMotorViewModel();
            ControlWordVM = new ControlWordStatusWordViewModel();
            DigitalInputVM = new DigitalInputViewModel();
            HMVM = new HMViewModel();
            PTVM = new PTViewModel();
            PVVM = new PVViewModel();
            // IsViewVisiable is not set here and starts false.
            PPVM = new PPViewModel();
        }

        #endregion  // Constructor
    }
}
