/*
 * Four axis conditions, from Offline through Disable and Enable to Fault.
 */
namespace Evmenex.EtherCAT.ViewModels
{
    public enum AxisState
    {
        Offline = 0,
        Disable = 1,
        Enable = 2,
        Fault = 3
    }
}
