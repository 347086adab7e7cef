/*
 * Holds one process-data output record and one input record per axis and gives range-checked
 * access to their fields. Output fields carry what is commanded: control word, targets and mode of
 * operation. Input fields carry what comes back: status word, displayed mode, actual values and
 * digital inputs. PdoStateMachine writes the control word and reads the status word through these
 * methods. Every getter returns 0 and every setter does nothing when the axis index is outside the
 * array, so a bad index cannot be told apart from a real zero.
 */
using Evmenex.EtherCAT.Interop;
using System;

namespace Evmenex.EtherCAT.Pdo
{
    public class PdoState
    {
        PdoInput[] input;
        PdoOutput[] output;
        /// <summary>
        /// The array lengths are fixed by axisCount here; with axisCount 0, every accessor falls
        /// into its out-of-range branch.
        /// </summary>
        public PdoState(int axisCount)
        {
            input = new PdoInput[axisCount];
            output = new PdoOutput[axisCount];
        }

        /// <summary>
        /// Exposes the array itself, not a copy, so elements can be changed directly without the
        /// range checks below.
        /// </summary>
        public PdoInput[] Input => input;

        public PdoOutput[] Output => output;

        public ushort GetControlWord(int axisIndex)
        {
            // Output accessors check against output.Length and input accessors against
            // input.Length; both are equal because the constructor sizes them alike.
            if (axisIndex < 0 || axisIndex >= output.Length)
            {
                return 0;
            }
            // Returns the last commanded value held here, which Locate reads back to add bits 5
            // and 6.
            return output[axisIndex].controlword;
        }

        public void SetControlWord(int axisIndex, ushort value)
        {
            if (axisIndex < 0 || axisIndex >= output.Length)
            {
                return;
            }
            // Example: for axisCount 2, index 2 or -1 is ignored, and only 0 and 1 are stored.
            output[axisIndex].controlword = value;
        }

        public int GetTargetPosition(int axisIndex)
        {
            if (axisIndex < 0 || axisIndex >= output.Length)
            {
                return 0;
            }
            return output[axisIndex].target_position;
        }

        public void SetTargetPosition(int axisIndex, int value)
        {
            if (axisIndex < 0 || axisIndex >= output.Length)
            {
                return;
            }
            output[axisIndex].target_position = value;
        }

        public int GetTargetVelocity(int axisIndex)
        {
            if (axisIndex < 0 || axisIndex >= output.Length)
            {
                return 0;
            }
            return output[axisIndex].target_velocity;
        }

        public void SetTargetVelocity(int axisIndex, int value)
        {
            if (axisIndex < 0 || axisIndex >= output.Length)
            {
                return;
            }
            output[axisIndex].target_velocity = value;
        }

        public short GetTargetTorque(int axisIndex)
        {
            if (axisIndex < 0 || axisIndex >= output.Length)
            {
                return 0;
            }
            return output[axisIndex].target_torque;
        }

        public void SetTargetTorque(int axisIndex, short value)
        {
            if (axisIndex < 0 || axisIndex >= output.Length)
            {
                return;
            }
            output[axisIndex].target_torque = value;
        }

        /// <summary>
        /// Mode of operation requested for the axis; ToggleMode sets it and then waits for the
        /// displayed mode to match.
        /// </summary>
        public sbyte GetModesOfOper(int axisIndex)
        {
            if (axisIndex < 0 || axisIndex >= output.Length)
            {
                return 0;
            }
            return output[axisIndex].modes_of_oper;
        }

        public void SetModesOfOper(int axisIndex, sbyte value)
        {
            if (axisIndex < 0 || axisIndex >= output.Length)
            {
                return;
            }
            output[axisIndex].modes_of_oper = value;
        }

        /// <summary>
        /// Status word of the axis, the value every waiting step of PdoStateMachine tests with its
        /// bit masks.
        /// </summary>
        public ushort GetStatusWord(int axisIndex)
        {
            if (axisIndex < 0 || axisIndex >= input.Length)
            {
                return 0;
            }
            return input[axisIndex].statusword;
        }

        public void SetStatusWord(int axisIndex, ushort value)
        {
            if (axisIndex < 0 || axisIndex >= input.Length)
            {
                return;
            }
            input[axisIndex].statusword = value;
        }

        /// <summary>
        /// Displayed mode of operation, compared against the requested mode in ToggleMode.
        /// </summary>
        public sbyte GetModesOfOperDisp(int axisIndex)
        {
            if (axisIndex < 0 || axisIndex >= input.Length)
            {
                return 0;
            }
            return input[axisIndex].modes_of_oper_disp;
        }

        public void SetModesOfOperDisp(int axisIndex, sbyte value)
        {
            if (axisIndex < 0 || axisIndex >= input.Length)
            {
                return;
            }
            input[axisIndex].modes_of_oper_disp = value;
        }

        /// <summary>
        /// Actual values are plain 32-bit or 16-bit integers passed through unchanged; no unit
        /// scaling happens here.
        /// </summary>
        public int GetActualPosition(int axisIndex)
        {
            if (axisIndex < 0 || axisIndex >= input.Length)
            {
                return 0;
            }
            return input[axisIndex].actual_position;
        }

        public void SetActualPosition(int axisIndex, int value)
        {
            if (axisIndex < 0 || axisIndex >= input.Length)
            {
                return;
            }
            input[axisIndex].actual_position = value;
        }

        public int GetActualVelocity(int axisIndex)
        {
            if (axisIndex < 0 || axisIndex >= input.Length)
            {
                return 0;
            }
            return input[axisIndex].actual_velocity;
        }

        public void SetActualVelocity(int axisIndex, int value)
        {
            if (axisIndex < 0 || axisIndex >= input.Length)
            {
                return;
            }
            input[axisIndex].actual_velocity = value;
        }

        public short GetActualTorque(int axisIndex)
        {
            if (axisIndex < 0 || axisIndex >= input.Length)
            {
                return 0;
            }
            return input[axisIndex].actual_torque;
        }

        public void SetActualTorque(int axisIndex, short value)
        {
            if (axisIndex < 0 || axisIndex >= input.Length)
            {
                return;
            }
            input[axisIndex].actual_torque = value;
        }

        /// <summary>
        /// Digital inputs are a 32-bit bit field returned as stored.
        /// </summary>
        public UInt32 GetDigitalInputs(int axisIndex)
        {
            if (axisIndex < 0 || axisIndex >= input.Length)
            {
                return 0;
            }
            return input[axisIndex].digital_inputs;
        }

        public void SetDigitalInputs(int axisIndex, UInt32 value)
        {
            if (axisIndex < 0 || axisIndex >= input.Length)
            {
                return;
            }
            input[axisIndex].digital_inputs = value;
        }
    }
}
