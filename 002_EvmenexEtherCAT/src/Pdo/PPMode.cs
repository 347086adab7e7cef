/*
 * Carries the two control-word flags that Locate sets into bits 5 and 6.
 */
namespace Evmenex.EtherCAT.Pdo
{
    public class PPMode
    {
        public bool OnlineChangePosition { get; set; }
        public bool AbsoluteMode { get; set; }
    }
}
