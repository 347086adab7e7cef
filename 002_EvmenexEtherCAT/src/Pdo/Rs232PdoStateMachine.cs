/*
 * Adds homing to the base step machine for Rs232 drives. BackToZero writes 0x0F, waits until
 * status bit 15 is set, then writes 0x1F and reports success, failing after about a thousand
 * waiting calls. Steps use the ActionStep numbering, so the caller must start with Step 0.
 */
using System;

namespace Evmenex.EtherCAT.Pdo
{
    public class Rs232PdoStateMachine : PdoStateMachine
    {
        /// <summary>
        /// Leaves the shared PdoState null; only the three-argument constructor supplies one.
        /// </summary>
        public Rs232PdoStateMachine()
        {

        }

        public Rs232PdoStateMachine(int slaveNumber, UInt16 slaveAxis, PdoState state)
            : base(slaveNumber, slaveAxis, state)
        {

        }
        protected override void BackToZero(int axisIndex)
        {
            switch ((ActionStep)Step)
            {
                case ActionStep.Init:
                    {
                        state.SetControlWord(axisIndex, 0xF);
                        Step = (int)ActionStep.Check;
                    }
                    break;
                case ActionStep.Check:
                    {
                        var statusWord = state.GetStatusWord(axisIndex);
                        if ((statusWord & 0x8000) == 0x8000)
                        {
                            // 0x1F sets bit 4 on top of 0x0F; success is reported on the next call
                            // without waiting for homing to finish.
                            state.SetControlWord(axisIndex, 0x1F);
                            Step = (int)ActionStep.Success;
                        }
                        else
                        {
                            if (Timeout > 1000)
                            {
                                Step = (int)ActionStep.Fail;
                            }
                            else
                            {
                                Step = (int)ActionStep.Check;
                            }
                            Timeout++;
                        }
                    }
                    break;
                case ActionStep.Success:
                    Action = PdoAction.Idle;
                    Result = PdoActionResult.Success;
                    if (Callback != null)
                    {
                        Callback(this);
                    }
                    break;
                case ActionStep.Fail:
                    Action = PdoAction.Idle;
                    Result = PdoActionResult.Fail;
                    if (Callback != null)
                    {
                        Callback(this);
                    }
                    break;
                // A Step outside 0 to 3 ends the action without setting Result or invoking
                // Callback.
                default:
                    Action = PdoAction.Idle;
                    break;
            }
        }
    }
}
