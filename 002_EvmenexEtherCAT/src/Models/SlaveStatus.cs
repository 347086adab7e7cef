/*
 * Slave states with the same numbers as EC_SM, from Na -1 to Error 16.
 */
namespace Evmenex.EtherCAT.Models
{
    public enum SlaveStatus
    {
        Na = -1,
        None = 0,
        Init = 1,
        PreOperation = 2,
        Boot = 3,
        SafeOperation = 4,
        Operation = 8,
        Error = 16
    }
}
