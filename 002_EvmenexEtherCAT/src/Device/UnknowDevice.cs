/*
 * Three EtherCAT device types that differ only in saving and restoring parameters: one always
 * reports failure, while the other two write a fixed value to subindex 1 of object 0x1010 (save)
 * or 0x1011 (restore) and return whether that write succeeded.
 */
using Evmenex.EtherCAT.Models;

namespace Evmenex.EtherCAT.Device
{
    public class UnknowDevice : EtherCATDevice
    {
        public UnknowDevice(SlaveInformation info, int number) : base(info, number)
        {
        }

        /// <summary>
        /// Returns false without touching the device, so callers cannot tell unsupported from
        /// failed.
        /// </summary>
        public override bool SaveParameter() => false;

        public override bool RestoreParameter() => false;
    }

    public class Rs232Device: EtherCATDevice
    {
        public Rs232Device(SlaveInformation info, int number) : base(info, number)
        {
        }

        public override bool SaveParameter() => Write(0x1010, 1, 0x65766173).Success;

        public override bool RestoreParameter() => Write(0x1011, 1, 0x64616F6C).Success;
    }

    public class GmdDevice : EtherCATDevice
    {
        public GmdDevice(SlaveInformation info, int number) : base(info, number)
        {
        }

        /// <summary>
        /// Same entries as Rs232Device, but a different constant for each operation.
        /// </summary>
        public override bool SaveParameter() => Write(0x1010, 1, 0x73617665).Success;

        public override bool RestoreParameter() => Write(0x1011, 1, 0x6C6F6164).Success;
    }
}
