/*
 * PdoAction names nine command codes, from Idle 0 to DisableAfterEmergencyStop 0x08, and
 * PdoActionResult gives four outcome values: None, Running, Success and Fail.
 */
namespace Evmenex.EtherCAT.Pdo
{
    public enum PdoAction
    {
        Idle = 0,
        Enable = 0x01,
        Disable = 0x02,
        ClearAlarm = 0x03,
        EmergencyStop = 0x04,
        ToggleMode = 0x05,
        Locate = 0x06,
        BackToZero = 0x07,
        DisableAfterEmergencyStop = 0x08
    }

    public enum PdoActionResult
    {
        None = 0,
        Running = 1,
        Success = 2,
        Fail = 3
    }
}
