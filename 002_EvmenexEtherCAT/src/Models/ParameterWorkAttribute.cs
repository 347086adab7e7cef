/*
 * Lists when a changed parameter takes effect, numbered 0 to 4.
 */
namespace Evmenex.EtherCAT.Models
{
    /// <summary>
    /// 参数生效方式
    /// </summary>
    public enum ParameterWorkAttribute
    {
        Immediately = 0,
        PowerOffRestart = 1,
        Reenabling = 2,
        Halt = 3,
        ResetParameter = 4
    }
}
