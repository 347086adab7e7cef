/*
 * Gives derived clients a device and an axis number. Write and Read pass an index and subindex
 * straight to that device's 32-bit calls, so Device must be assigned before either is used.
 */
using Evmenex.EtherCAT.Device;

namespace Evmenex.EtherCAT.ViewModels
{
    public class ParameterClientBase
    {
        private EtherCATDevice _device;

        public EtherCATDevice Device
        {
            get { return _device; }
            set { _device = value; }
        }

        private int axis;
        public int Axis
        {
            get { return axis; }
            set { axis = value; }
        }

        /// <summary>
        /// Starts at 1.0, and being protected, derived classes can change it.
        /// </summary>
        protected double _positionFactor = 1.0;

        public ParameterClientBase()
        {

        }

        public void Write(ushort index, byte subindex, int value)
        {
            _device.WriteInt32(index, subindex, value);
        }

        public int Read(ushort index, byte subindex)
        {
            _device.ReadInt32(index, subindex, out int value);
            return value;
        }
    }
}
