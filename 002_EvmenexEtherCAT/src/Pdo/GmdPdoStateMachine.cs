/*
 * Gmd variant of the PDO state machine, which carries out back-to-zero as a stepped sequence on
 * one axis's control and status words in the shared PdoState. Passes move Step from Init to Check
 * and then to Success or Fail. A final pass sets Action back to Idle, stores Result and invokes
 * Callback.
 */
using System;

namespace Evmenex.EtherCAT.Pdo
{
    public class GmdPdoStateMachine : PdoStateMachine
    {
        public GmdPdoStateMachine() { }

        public GmdPdoStateMachine(int slaveNumber, ushort slaveAxis, PdoState state) : base(slaveNumber, slaveAxis, state) { }

        /// <summary>
        /// Called again on each refresh pass, and each call moves one step. Check repeats until bit
        /// 12 (0x1000) of the status word is clear, or fails once Timeout exceeds 1000.
        /// </summary>
        protected override void BackToZero(int axisIndex)
        {
            switch (Step)
            {
                case (int)ActionStep.Init:
                    // This value differs from the later 0x001f write only in bit 4 (0x0010): the
                    // bit is written clear first and set only once status bit 12 has cleared.
                    state.SetControlWord(axisIndex, 0x000f);
                    Step = (int)ActionStep.Check;
                    break;
                case (int)ActionStep.Check:
                    ushort status = state.GetStatusWord(axisIndex);
                    bool arrived = (status & 0x1000) == 0;
                    if (arrived)
                    {
                        state.SetControlWord(axisIndex, 0x001f);
                        Step = (int)ActionStep.Success;
                    }
                    else if (Timeout > 1000)
                    {
                        Step = (int)ActionStep.Fail;
                    }
                    else
                    {
                        Step = (int)ActionStep.Check;
                    }
                    // Timeout counts Check passes and is tested before the increment, so the
                    // 1002nd pass that still sees the bit set moves to Fail.
                    Timeout++;
                    break;
                // Success and Fail are reported on the pass after Check decides, not in the same
                // pass.
                case (int)ActionStep.Success:
                    Action = PdoAction.Idle;
                    Result = PdoActionResult.Success;
                    Callback?.Invoke(this);
                    break;
                case (int)ActionStep.Fail:
                    Action = PdoAction.Idle;
                    Result = PdoActionResult.Fail;
                    Callback?.Invoke(this);
                    break;
                default:
                    Action = PdoAction.Idle;
                    break;
            }
        }
    }
}
