/*
 * Drives one axis through enable, disable, alarm clearing, emergency stop, mode change and
 * positioning by writing control words and checking status words in a shared PdoState. Each Do
 * call runs at most one step of the current Action and stores the next step in Step. The caller
 * starts an action by setting Action, Step and Timeout, plus Argument and Callback where needed,
 * then calls Do repeatedly. Waiting steps count their calls in Timeout and give up past a limit. A
 * finishing step sets Result, returns Action to Idle and invokes Callback. It leaves Step and
 * Timeout at their last values, so both must be cleared before the next action.
 */
using System;

namespace Evmenex.EtherCAT.Pdo
{
    public class PdoStateMachine
    {
        /// <summary>
        /// Shared process-data buffers read and written by every action; the parameterless
        /// constructor leaves this null.
        /// </summary>
        protected PdoState state;
        public PdoStateMachine()
        {

        }
        public PdoStateMachine(int slaveNumber, UInt16 slaveAxis, PdoState state)
        {
            SlaveNumber = slaveNumber;
            SlaveAxis = slaveAxis;
            this.state = state;
        }
        public int SlaveNumber { get; set; }
        public UInt16 SlaveAxis { get; set; }
        public PdoAction Action { get; set; }
        public Int32 Step { get; set; }
        /// <summary>
        /// Counts Do calls spent in a waiting step; only Enable and ClearAlarm clear it between
        /// their own phases.
        /// </summary>
        public Int32 Timeout { get; set; }
        /// <summary>
        /// Must hold a boxed sbyte for ToggleMode and a PPMode for Locate; unboxing a boxed int as
        /// sbyte throws InvalidCastException.
        /// </summary>
        public object Argument { get; set; }
        /// <summary>
        /// Among these actions only Enable, ClearAlarm and Locate set Running when they start work;
        /// the others leave the previous Result in place until they finish.
        /// </summary>
        public PdoActionResult Result { get; set; }
        /// <summary>
        /// Invoked once from the finishing step, after Action is already back to Idle, and nothing
        /// in this object is changed after it returns.
        /// </summary>
        public Action<PdoStateMachine> Callback { get; set; }
        /// <summary>
        /// The axis index is passed in rather than taken from SlaveAxis, and it selects the element
        /// of the PdoState arrays that this action touches.
        /// </summary>
        public void Do(int axisIndex)
        {
            switch (Action)
            {
                case PdoAction.Idle:
                    break;
                case PdoAction.Enable:
                    Enable(axisIndex);
                    break;
                case PdoAction.Disable:
                    Disable(axisIndex);
                    break;
                case PdoAction.ClearAlarm:
                    ClearAlarm(axisIndex);
                    break;
                case PdoAction.EmergencyStop:
                    EmergencyStop(axisIndex);
                    break;
                case PdoAction.DisableAfterEmergencyStop:
                    DisableAfterEmergencyStop(axisIndex);
                    break;
                case PdoAction.ToggleMode:
                    ToggleMode(axisIndex);
                    break;
                case PdoAction.Locate:
                    Locate(axisIndex);
                    break;
                case PdoAction.BackToZero:
                    BackToZero(axisIndex);
                    break;
                default:
                    break;
            }
        }

        void Enable(int axisIndex)
        {
            switch (Step)
            {
                case 0:
                    Result = PdoActionResult.Running;
                    state.SetControlWord(axisIndex, 0x06); //06h, shutdown
                    Step = 1;
                    break;
                case 1:
                    {
                        // Example: status 0x0231 passes the mask, while 0x0250 (bits 4, 6 and 9)
                        // masks to 0x0210 and keeps waiting.
                        var statusWord = state.GetStatusWord(axisIndex);
                        //9 Remote, 5 Quick Stop, 4 Voltage Enabled, 0 Ready to Switch On
                        if ((statusWord & 0x0231) == 0x0231)
                        {
                            // 0x010F sets bits 0 to 3 and bit 8, the halt bit of the CiA 402
                            // control word, so the drive is enabled with halt set.
                            state.SetControlWord(axisIndex, 0x010F);//enable power
                            Step = 2;
                            // Clearing Timeout here gives the second wait its own budget.
                            Timeout = 0;
                        }
                        else
                        {
                            // With Timeout starting at 0, the step fails on its 1002nd
                            // unsuccessful call, when Timeout is 1001, and the next Do call
                            // reports the failure.
                            if (Timeout > 1000)
                            {
                                Step = 4;
                            }
                            else
                            {
                                Step = 1;
                            }
                            Timeout++;
                        }
                    }
                    break;
                case 2:
                    {
                        // Compared with step 1, this mask adds bits 1 and 2, so 0x0233 still waits
                        // while 0x0237 passes.
                        var statusWord = state.GetStatusWord(axisIndex);
                        //9 Remote, 5 Quick Stop, 4 Voltage Enabled, 2 Operation Enabled, 1 Switched On, 0 Ready to Switch On
                        if ((statusWord & 0x237) == 0x237)
                        {
                            Step = 3;
                        }
                        else
                        {
                            if (Timeout > 1000)
                            {
                                Step = 4;
                            }
                            else
                            {
                                Step = 2;
                            }
                            Timeout++;
                        }
                    }
                    break;
                // Step stays 3 after this; with Action back to Idle, further Do calls do nothing
                // until the caller sets a new action.
                case 3:
                    Action = PdoAction.Idle;
                    Result = PdoActionResult.Success;
                    if (Callback != null)
                    {
                        Callback(this);
                    }
                    break;
                case 4:
                    Action = PdoAction.Idle;
                    Result = PdoActionResult.Fail;
                    if (Callback != null)
                    {
                        Callback(this);
                    }
                    break;
            }
        }

        /// <summary>
        /// Uses whatever Timeout holds on entry, since this action never clears it.
        /// </summary>
        void Disable(int axisIndex)
        {
            switch (Step)
            {
                case 0:
                    // Succeeds when the drive is back at Ready to Switch On (the 0x0231 bits with
                    // Switched On and Operation Enabled clear), not at Switch On Disabled.
                    state.SetControlWord(axisIndex, 0x06);//disable power
                    Step = 1;
                    break;
                case 1:
                    {
                        // The 0x0237 mask needs bits 1 and 2 clear: 0x0231 passes, but 0x0233 or
                        // 0x0237 keeps waiting.
                        var statusWord = state.GetStatusWord(axisIndex);
                        //9 Remote, 5 Quick Stop, 4 Voltage Enabled, 0 Ready to Switch On
                        if ((statusWord & 0x0237) == 0x0231)
                        {
                            Step = 2;
                        }
                        else
                        {
                            if (Timeout > 1000)
                            {
                                Step = 3;
                            }
                            else
                            {
                                Step = 1;
                            }
                            Timeout++;
                        }
                    }
                    break;
                case 2:
                    Result = PdoActionResult.Success;
                    Action = PdoAction.Idle;
                    if (Callback != null)
                    {
                        Callback(this);
                    }
                    break;
                case 3:
                    Result = PdoActionResult.Fail;
                    Action = PdoAction.Idle;
                    if (Callback != null)
                    {
                        Callback(this);
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs in two phases: control word 0 to reach Switch On Disabled, then 0x06 to reach Ready
        /// to Switch On. Timeout is not cleared between the two waits, so both share one budget of
        /// about a thousand calls.
        /// </summary>
        void DisableAfterEmergencyStop(int axisIndex)
        {
            switch (Step)
            {
                case 0:
                    state.SetControlWord(axisIndex, 0);//Switch on Disabled
                    Step = 1;
                    break;
                case 1:
                    {
                        // Example: 0x0250 passes because bits 6 and 9 are set, while 0x0231 keeps
                        // waiting because bit 6 is clear.
                        var statusWord = state.GetStatusWord(axisIndex);
                        //9 Remote, 6 Switch On Disabled
                        if ((statusWord & 0x240) == 0x240)
                        {
                            Step = 2;
                        }
                        else
                        {
                            if (Timeout > 1000)
                            {
                                Step = 5;
                            }
                            else
                            {
                                Step = 1;
                            }
                            Timeout++;
                        }
                    }
                    break;
                case 2:
                    state.SetControlWord(axisIndex, 0x06);//disable power
                    Step = 3;
                    break;
                case 3:
                    {
                        // Here the mask only checks that the 0x0231 bits are set, unlike Disable,
                        // which also requires bits 1 and 2 to be clear.
                        var statusWord = state.GetStatusWord(axisIndex);
                        //9 Remote, 5 Quick Stop, 4 Voltage Enabled, 0 Ready to Switch On
                        if ((statusWord & 0x0231) == 0x0231)
                        {
                            Step = 4;
                        }
                        else
                        {
                            if (Timeout > 1000)
                            {
                                Step = 5;
                            }
                            else
                            {
                                Step = 3;
                            }
                            Timeout++;
                        }
                    }
                    break;
                case 4:
                    Result = PdoActionResult.Success;
                    Action = PdoAction.Idle;
                    if (Callback != null)
                    {
                        Callback(this);
                    }
                    break;
                case 5:
                    Result = PdoActionResult.Fail;
                    Action = PdoAction.Idle;
                    if (Callback != null)
                    {
                        Callback(this);
                    }
                    break;
            }
        }

        void ClearAlarm(int axisIndex)
        {
            switch (Step)
            {
                case 0:
                    // A low nibble of 0x8 means Fault is set with bits 0 to 2 clear. Example:
                    // 0x0218 masks to 0x8 and starts clearing, while 0x0231 masks to 0x1 and goes
                    // straight to success without setting Running.
                    if ((state.GetStatusWord(axisIndex) & 0xf) == 0x8)
                    {
                        Result = PdoActionResult.Running;
                        // Writing 0 first and waiting before 0x80 gives bit 7 a change from 0 to
                        // 1.
                        state.SetControlWord(axisIndex, 0);//disable power
                        Step = 1;
                    }
                    else
                    {
                        Step = 5;//没有报警
                    }
                    break;
                case 1:
                    // Timeout is incremented right after being cleared, so the next wait starts at
                    // 1. Trace from Timeout 0: step 1 takes 4 calls (0 to 3), step 2 one call, and
                    // step 3 six calls (1 to 6). Step 4 then starts with Timeout 1.
                    if (Timeout > 2)
                    {
                        Timeout = 0;
                        Step = 2;
                    }
                    else
                    {
                        Step = 1;
                    }
                    Timeout++;
                    break;
                case 2:
                    // 0x80 is bit 7 alone, the fault-reset bit; every other control bit is 0 while
                    // it is held.
                    state.SetControlWord(axisIndex, 0x80);//fault reset
                    Step = 3;
                    break;
                case 3:
                    if (Timeout > 5)
                    {
                        Timeout = 0;
                        Step = 4;
                    }
                    else
                    {
                        Step = 3;
                    }
                    Timeout++;
                    break;
                case 4:
                    // Keeps waiting while the fault nibble reads 0x8. Once it changes, 0x06 is
                    // written, and success follows on the next call without checking the resulting
                    // state.
                    if ((state.GetStatusWord(axisIndex) & 0xf) == 0x8)
                    {
                        if (Timeout > 1000)//此处将检查时长调的严格
                        {
                            Step = 6;
                        }
                        else
                        {
                            Step = 4;
                        }
                        Timeout++;
                    }
                    else
                    {
                        state.SetControlWord(axisIndex, 0x06);//回套装驱动
                        Step = 5;
                    }
                    break;
                case 5:
                    Action = PdoAction.Idle;
                    Result = PdoActionResult.Success;
                    if (Callback != null)
                    {
                        Callback(this);
                    }
                    break;
                case 6:
                    Action = PdoAction.Idle;
                    Result = PdoActionResult.Fail;
                    if (Callback != null)
                    {
                        Callback(this);
                    }
                    break;
            }
        }

        /// <summary>
        /// Wait limit used only by EmergencyStop; the other actions use their own literal limits.
        /// </summary>
        const int MaxTimeout = 10;
        /// <summary>
        /// Step values shared with subclasses such as Rs232PdoStateMachine; the numbers must match
        /// the integers stored in Step.
        /// </summary>
        protected enum ActionStep
        {
            Init = 0,
            Check = 1,
            Success = 2,
            Fail = 3,
        }
        void EmergencyStop(int axisIndex)
        {
            switch ((ActionStep)Step)
            {
                case ActionStep.Init:
                    // 0x0002 keeps bit 1 set and clears bit 2, which in the CiA 402 control word
                    // is the Quick Stop command.
                    state.SetControlWord(axisIndex, 0x0002);
                    Step = (int)ActionStep.Check;
                    break;
                case ActionStep.Check:
                    // No status is checked. From Timeout 0 the step waits 11 calls (0 to 10) and
                    // moves to Success on the twelfth, and Result is never set to Fail.
                    if (Timeout > MaxTimeout)
                    {
                        Step = (int)ActionStep.Success;
                    }
                    else
                    {
                        Step = (int)ActionStep.Check;
                    }
                    Timeout++;
                    break;
                case ActionStep.Success:
                    Action = PdoAction.Idle;
                    Result=PdoActionResult.Success;
                    if (Callback != null)
                    {
                        Callback(this);
                    }
                    break;
            }
        }

        void ToggleMode(int axisIndex)
        {
            // The cast runs on every call, including the finishing steps, so Argument must stay a
            // boxed sbyte until the action ends.
            sbyte mode = (sbyte)Argument;
            switch (Step)
            {
                case 0:
                    {
                        var statusWord = state.GetStatusWord(axisIndex);
                        // 0x17 means bits 0, 1, 2 and 4 set with bit 3 clear. In that state 0x10F
                        // is sent again, so the enable command stays in the output while the mode
                        // changes.
                        if ((statusWord & 0x1F) == 0x17)
                        {
                            state.SetControlWord(axisIndex, 0x10F);
                        }
                        // The requested mode is written in the same call, before any reply is
                        // checked.
                        state.SetModesOfOper(axisIndex, mode);
                        Step = 1;
                    }
                    break;
                case 1:
                    // Succeeds as soon as the displayed mode equals the requested one; this step
                    // does not look at the status word.
                    if (state.GetModesOfOperDisp(axisIndex) == mode)
                    {
                        Step = 2;
                    }
                    else
                    {
                        if (Timeout > 1000)
                        {
                            Step = 3;
                        }
                        else
                        {
                            Step = 1;
                        }
                        Timeout++;
                    }
                    break;
                case 2:
                    Action = PdoAction.Idle;
                    Result = PdoActionResult.Success;
                    if (Callback != null)
                    {
                        Callback(this);
                    }
                    break;
                case 3:
                    Action = PdoAction.Idle;
                    Result = PdoActionResult.Fail;
                    if (Callback != null)
                    {
                        Callback(this);
                    }
                    break;
            }
        }

        void Locate(int axisIndex)
        {
            // Cast on every call, as in ToggleMode, so a PPMode is needed until the action
            // finishes.
            var mode = (PPMode)Argument;
            switch (Step)
            {
                case 0:
                    {
                        var statusWord = state.GetStatusWord(axisIndex);
                        {
                            // A low nibble of 8 means the drive is in fault, so the action goes
                            // straight to failure without writing anything.
                            if ((statusWord & 0xF) != 8)
                            {
                                // Writing 0x0F first clears bits 4 to 6, so each else branch below
                                // leaves the word unchanged and only the set branches alter it.
                                // Example: OnlineChangePosition true and AbsoluteMode false give
                                // 0x2F.
                                state.SetControlWord(axisIndex, 0xF);
                                ushort controlWord = state.GetControlWord(axisIndex);
                                if (mode.OnlineChangePosition)
                                {
                                    controlWord |= (0x1 << 5);
                                }
                                else
                                {
                                    // 0xFFFF ^ (1 << 5) is 0xFFDF, a mask that clears bit 5 only.
                                    controlWord &= (0xFFFF ^ (0x1 << 5));
                                }
                                if (mode.AbsoluteMode)
                                {
                                    controlWord |= (0x1 << 6);
                                }
                                else
                                {
                                    controlWord &= (0xFFFF ^ (0x1 << 6));
                                }
                                state.SetControlWord(axisIndex, controlWord);
                                Result = PdoActionResult.Running;
                                Step = 1;
                                break;
                            }
                        }
                        Step = 3;
                        break;
                    }
                case 1:
                    {
                        var statusWord = state.GetStatusWord(axisIndex);
                        // Proceeds when bit 15 is set or bit 12 is clear. Example: 0x0237 passes
                        // because bit 12 is clear, while 0x1237 waits unless bit 15 is also set.
                        if ((statusWord & 0x8000) == 0x8000 || (statusWord & 0x1000) == 0)
                        {
                            // 0x1F adds bit 4, the new-set-point bit, and bits 5 and 6 are rebuilt
                            // as in step 0; with the example flags the word becomes 0x3F.
                            state.SetControlWord(axisIndex, 0x1F);
                            ushort controlWord = state.GetControlWord(axisIndex);
                            if (mode.OnlineChangePosition)
                            {
                                controlWord |= (0x1 << 5);
                            }
                            else
                            {
                                controlWord &= (0xFFFF ^ (0x1 << 5));
                            }
                            if (mode.AbsoluteMode)
                            {
                                controlWord |= (0x1 << 6);
                            }
                            else
                            {
                                controlWord &= (0xFFFF ^ (0x1 << 6));
                            }
                            state.SetControlWord(axisIndex, controlWord);
                            // Success here only means the set point was issued; the step does not
                            // wait for the drive to report the target reached.
                            Step = 2;
                        }
                        else
                        {
                            if (Timeout > 1000)
                            {
                                Step = 3;
                            }
                            else
                            {
                                Step = 1;
                            }
                            Timeout++;
                        }
                        break;
                    }
                case 2:
                    Action = PdoAction.Idle;
                    Result = PdoActionResult.Success;
                    if (Callback != null)
                    {
                        Callback(this);
                    }
                    break;
                case 3:
                    Action = PdoAction.Idle;
                    Result = PdoActionResult.Fail;
                    if (Callback != null)
                    {
                        Callback(this);
                    }
                    break;
            }
        }

        /// <summary>
        /// 回零方式不同，导致此处有区别
        /// </summary>
        /// <param name="axisIndex"></param>
        protected virtual void BackToZero(int axisIndex)
        {

        }
    }
}
