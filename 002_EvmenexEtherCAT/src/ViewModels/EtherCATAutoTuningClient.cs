using Evmenex.EtherCAT.Device;
using Evmenex.EtherCAT.Models;
using System;

namespace Evmenex.EtherCAT.ViewModels
{
    /// <summary>
    /// Client for one drive axis. Every call goes straight to the drive through Read and Write on
    /// an index and subindex, so each setter takes effect on the drive at once, not when Save is
    /// called.
    /// </summary>
    public class EtherCATAutoTuningClient : ParameterClientBase, IAutoTuningBase
    {
        public EtherCATAutoTuningClient(EtherCATDevice device, int axis)
        {
            Device = device; Axis = axis;
        }

        public void Backup()
        {
            // Do nothing
        }

        public void Restore()
        {
            // Read-modify-write, so only bit 15 of entry 8791 changes and the tuning-start bit 0
            // keeps its state.
            int value = Read(8791, 0);
            value = value.SetBit(15, true);
            Write(8791, 0, value);
        }
        public AutoTuningMode GetMode()
        {
            AutoTuningMode mode = new AutoTuningMode();
            int value = Read(8790, 0);

            // The low four bits give the response preset.
            mode.ResponseMode = (AutoTuningResponseMode)(value & 15);
            // Bits 4-7 give the position mode, so bit 4 set (Trace, as SetMode writes it) gives 1.
            mode.PositionMode = (AutoTuningPositionMode)((value >> 4) & 0xF);
            mode.Unit = (AutoTuningUnit)Read(9504, 0);
            mode.Range = Read(9265, 0);

            return mode;
        }

        public AutoTuningProgress GetTuningProgress()
        {
            return new AutoTuningProgress()
            {
                Progress = Read(8792, 0),
                Error = Read(8793, 0)
            };
        }

        public AutoTuningResult GetTuningResult()
        {
            return new AutoTuningResult()
            {
                InPlaceCount = Read(21761, 17),
                InPlaceTime = Read(21761, 18),
                Overshoot = Read(21761, 19),
                ShakeCount = Read(21761, 20),
                MaxCurrent = Read(21761, 21),
                MaxVelocity = Read(21761, 22)
            };
        }

        public void Save()
        {
            Device.SaveParameter();
        }

        public void SetMode(AutoTuningMode mode)
        {
            int value = Read(8790, 0);

            // Bit 0-1
            switch (mode.ResponseMode)
            {
                case AutoTuningResponseMode.High:
                    // These cases assign rather than combine, so the word starts from the response
                    // bits alone and the position bit below is ORed onto it.
                    value = 0x0002;
                    break;
                case AutoTuningResponseMode.Middle:
                    value = 0x0000;
                    break;
                case AutoTuningResponseMode.Low:
                    value = 0x0001;
                    break;
            }
                
            // Bit 4
            switch (mode.PositionMode)
            {
                case AutoTuningPositionMode.Position:
                    value |= 0x0000;
                    break;
                case AutoTuningPositionMode.Trace:
                    value |= 0x0010;
                    break;
            }

            // The whole word is written back, so any bits not set above in this method are cleared
            // on the drive, including the run-mode field and bit 10.
            Write(8790, 0, value);

            value = (int)mode.Unit;
            Write(9504, 0, value);

            value = mode.Range;
            Write(9265, 0, value);
        }

        public void SetRuningSetup(AutoTuningRuningSetup setup)
        {
            Write(8196, 0, setup.PresetRate);
            // Positions are scaled by _positionFactor and truncated toward zero. With a factor of
            // 1000, 1.2345 is written as 1234 and reads back as 1.234.
            Write(8802, 0, (int)(setup.Start * _positionFactor));
            Write(8803, 0, (int)(setup.End * _positionFactor));
            Write(8800, 0, setup.VelocityLimit);

            // Run mode and bit 10 share entry 8790 with the presets. Only those fields change
            // here, so call this after SetMode, which rewrites the whole word.
            int value = Read(8790, 0);
            value = value.SetBit(8, 2, setup.RunMode);
            value = value.SetBit(10, setup.CanBlockTuningFail);
            Write(8790, 0, value);
        }
        
        public AutoTuningRuningSetup GetRuningSetup()
        {
            return new AutoTuningRuningSetup()
            {
                RunMode = Read(8790, 0).GetBit(8, 2),
                CurrentPosition = GetCurrentPosition(),
                Start = Read(8802, 0) / _positionFactor,
                End = Read(8803, 0) / _positionFactor,
                TortuialVelocity = Read(9732, 0),
                TortuialAcceleration = Read(9765, 0),
                PresetRate = Read(8196, 0),
                VelocityLimit = Read(8800, 0),
                CanBlockTuningFail = Read(8790, 0).GetBit(10)
            };
        }

        public double GetCurrentPosition()
        {
            // Subindex 16 of the result block gives the current position, scaled like Start and
            // End.
            return Read(21761, 16) / _positionFactor;
        }

        public void SetTortuialConfig(int velocity, int acceleration)
        {
            Write(9732, 0, velocity);
            Write(9765, 0, acceleration);
        }

        public void StartTuning()
        {
            int value = Read(8791, 0);
            // Only bit 0 changes; the other bits of 8791, including bit 15 set by Restore, keep
            // their state.
            value = value.SetBit(0, true);
            Write(8791, 0, value);
        }

        public void StopTuning()
        {
            int value = Read(8791, 0);
            value = value.SetBit(0, false);
            Write(8791, 0, value);

            // Bit 0 is cleared before the command is written to 8801, the entry that EnableMotion,
            // CW and CCW also write.
            Write(8801, 0, 23130);
        }

        public void EnableMotion(bool stat)
        {
            // Disabling writes 0. EStop depends on this path.
            Write(8801, 0, stat ? 6682 : 0);
        }

        public void CW()
        {
            Write(8801, 0, 10794);
        }

        public void CCW()
        {
            Write(8801, 0, 19018);
        }

        public void EStop()
        {
            // This only writes 8801. It leaves bit 0 of 8791 as it is.
            EnableMotion(false);
        }
    }
}
