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
            // Read-modify-write, so only bit 15 of entry 0x2257 changes and the tuning-start bit 0
            // keeps its state.
            int value = Read(0x2257, 0);
            value = value.SetBit(15, true);
            Write(0x2257, 0, value);
        }
        public AutoTuningMode GetMode()
        {
            AutoTuningMode mode = new AutoTuningMode();
            int value = Read(0x2256, 0);

            // The low four bits give the response preset.
            mode.ResponseMode = (AutoTuningResponseMode)(value & 15);
            // Bits 4-7 give the position mode, so bit 4 set (Trace, as SetMode writes it) gives 1.
            mode.PositionMode = (AutoTuningPositionMode)((value >> 4) & 0xF);
            mode.Unit = (AutoTuningUnit)Read(0x2520, 0);
            mode.Range = Read(0x2431, 0);

            return mode;
        }

        public AutoTuningProgress GetTuningProgress()
        {
            return new AutoTuningProgress()
            {
                Progress = Read(0x2258, 0),
                Error = Read(0x2259, 0)
            };
        }

        public AutoTuningResult GetTuningResult()
        {
            return new AutoTuningResult()
            {
                InPlaceCount = Read(0x5501, 17),
                InPlaceTime = Read(0x5501, 18),
                Overshoot = Read(0x5501, 19),
                ShakeCount = Read(0x5501, 20),
                MaxCurrent = Read(0x5501, 21),
                MaxVelocity = Read(0x5501, 22)
            };
        }

        public void Save()
        {
            Device.SaveParameter();
        }

        public void SetMode(AutoTuningMode mode)
        {
            int value = Read(0x2256, 0);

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
            Write(0x2256, 0, value);

            value = (int)mode.Unit;
            Write(0x2520, 0, value);

            value = mode.Range;
            Write(0x2431, 0, value);
        }

        public void SetRuningSetup(AutoTuningRuningSetup setup)
        {
            Write(0x2004, 0, setup.PresetRate);
            // Positions are scaled by _positionFactor and truncated toward zero. With a factor of
            // 1000, 1.2345 is written as 1234 and reads back as 1.234.
            Write(0x2262, 0, (int)(setup.Start * _positionFactor));
            Write(0x2263, 0, (int)(setup.End * _positionFactor));
            Write(0x2260, 0, setup.VelocityLimit);

            // Run mode and bit 10 share entry 0x2256 with the presets. Only those fields change
            // here, so call this after SetMode, which rewrites the whole word.
            int value = Read(0x2256, 0);
            value = value.SetBit(8, 2, setup.RunMode);
            value = value.SetBit(10, setup.CanBlockTuningFail);
            Write(0x2256, 0, value);
        }
        
        public AutoTuningRuningSetup GetRuningSetup()
        {
            return new AutoTuningRuningSetup()
            {
                RunMode = Read(0x2256, 0).GetBit(8, 2),
                CurrentPosition = GetCurrentPosition(),
                Start = Read(0x2262, 0) / _positionFactor,
                End = Read(0x2263, 0) / _positionFactor,
                TortuialVelocity = Read(0x2604, 0),
                TortuialAcceleration = Read(0x2625, 0),
                PresetRate = Read(0x2004, 0),
                VelocityLimit = Read(0x2260, 0),
                CanBlockTuningFail = Read(0x2256, 0).GetBit(10)
            };
        }

        public double GetCurrentPosition()
        {
            // Subindex 16 of the result block gives the current position, scaled like Start and
            // End.
            return Read(0x5501, 16) / _positionFactor;
        }

        public void SetTortuialConfig(int velocity, int acceleration)
        {
            Write(0x2604, 0, velocity);
            Write(0x2625, 0, acceleration);
        }

        public void StartTuning()
        {
            int value = Read(0x2257, 0);
            // Only bit 0 changes; the other bits of 0x2257, including bit 15 set by Restore, keep
            // their state.
            value = value.SetBit(0, true);
            Write(0x2257, 0, value);
        }

        public void StopTuning()
        {
            int value = Read(0x2257, 0);
            value = value.SetBit(0, false);
            Write(0x2257, 0, value);

            // Bit 0 is cleared before the command is written to 0x2261, the entry that
            // EnableMotion, CW and CCW also write.
            Write(0x2261, 0, 0x5A5A);
        }

        public void EnableMotion(bool stat)
        {
            // Disabling writes 0. EStop depends on this path.
            Write(0x2261, 0, stat ? 0x1A1A : 0);
        }

        public void CW()
        {
            Write(0x2261, 0, 0x2A2A);
        }

        public void CCW()
        {
            Write(0x2261, 0, 0x4A4A);
        }

        public void EStop()
        {
            // This only writes 0x2261. It leaves bit 0 of 0x2257 as it is.
            EnableMotion(false);
        }
    }
}
