/*
 * Simulator modes coded 0x01, 0x03, 0x04 and 0x06, with None as 0.
 */
namespace Evmenex.EtherCAT.ViewModels
{
    public enum MotionSimulatorMode
    {
        None = 0,
        HM = 0x06,
        PP = 0x01,
        PT = 0x04,
        PV = 0x03
    }
}
