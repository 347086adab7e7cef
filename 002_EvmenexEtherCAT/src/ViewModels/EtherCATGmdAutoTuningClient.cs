#region using

using System;
using Evmenex.EtherCAT.Device;
using Evmenex.EtherCAT.Models;

#endregion

namespace Evmenex.EtherCAT.ViewModels
{
    public class EtherCATGmdAutoTuningClient : ParameterClientBase, IAutoTuningBase
    {
        #region Constructors

        /// <summary>
        /// 默认构造函数
        /// </summary>
        /// <param name="device"></param>
        /// <param name="axis"></param>
        public EtherCATGmdAutoTuningClient(EtherCATDevice device, int axis)
        {
            Device = device;
            Axis = axis;
        }

        #endregion

        #region Public Methods

        public void Backup()
        {
        }

        /// <summary>
        /// Only bit 15 of 0x2021/14 is set. The other bits are kept.
        /// </summary>
        public void Restore()
        {
            var value = Read(0x2021, 14);
            value = value.SetBit(15, true);
            Write(0x2021, 14, value);
        }

        public AutoTuningMode GetMode()
        {
            var value = default(AutoTuningMode);
            // Word 13 holds the response in bits 0-1 and the position mode in bits 4-7, as SetMode
            // writes them; the unit is read where SetMode writes it.
            var bits = Read(0x2021, 13);
            value.ResponseMode = (AutoTuningResponseMode) (bits & 0x0F);
            value.PositionMode = (AutoTuningPositionMode) ((bits >> 4) & 0x0F);
            value.Unit = (AutoTuningUnit) Read(0x2000, 0x34);
            value.Range = Read(0x2010, 20);
            return value;
        }

        public AutoTuningProgress GetTuningProgress()
        {
            return new AutoTuningProgress
            {
                Progress = Read(0x2021, 15),
                Error = Read(0x2021, 16)
            };
        }

        public AutoTuningResult GetTuningResult()
        {
            return new AutoTuningResult
            {
                InPlaceCount = Read(0x2021, 33),
                InPlaceTime = Read(0x2021, 34),
                Overshoot = Read(0x2021, 35),
                ShakeCount = Read(0x2021, 36),
                MaxCurrent = Read(0x2021, 37),
                MaxVelocity = Read(0x2021, 38)
            };
        }

        public void Save()
        {
            this.Device.SaveParameter();
        }

        /// <summary>
        /// Each response mode replaces the word read from 0x2021/13 with a fixed value. If no case
        /// matches, the read word is kept, and the position-mode bits are ORed into it.
        /// </summary>
        public void SetMode(AutoTuningMode mode)
        {
            var runMode = Read(0x2021, 13);
            switch (mode.ResponseMode)
            {
                case AutoTuningResponseMode.High:
                    runMode = 0x02;
                    break;
                case AutoTuningResponseMode.Middle:
                    runMode = 0x00;
                    break;
                case AutoTuningResponseMode.Low:
                    runMode = 0x01;
                    break;
            }

            switch (mode.PositionMode)
            {
                case AutoTuningPositionMode.Position:
                    runMode |= 0x00;
                    break;
                case AutoTuningPositionMode.Trace:
                    runMode |= 0x10;
                    break;
            }

            Write(0x2021, 13, runMode);
            runMode = (int) mode.Unit;
            Write(0x2000, 0x34, runMode);
            runMode = mode.Range;
            Write(0x2010, 20, runMode);
        }

        public void SetRuningSetup(AutoTuningRuningSetup setup)
        {
            Write(0x2021, 4, setup.PresetRate);
            // Start and End are scaled to drive units and truncated to int. With a factor of 1000,
            // a Start of 1.2345 is written as 1234 and reads back as 1.234.
            Write(0x2021, 18, (int) (setup.Start * _positionFactor));
            Write(0x2021, 19, (int) (setup.End * _positionFactor));
            Write(0x2021, 17, setup.VelocityLimit);
            var value = Read(0x2021, 13);
            // Writes the 2-bit run-mode field at bit 8. The rest of word 13 is kept, including bit
            // 10 set next.
            value = value.SetBit(8, 2, setup.RunMode);
            value = value.SetBit(10, setup.CanBlockTuningFail);
            Write(0x2021, 13, value);
        }

        public AutoTuningRuningSetup GetRuningSetup()
        {
            // RunMode is the 2-bit field at bit 8 of word 13, where SetRuningSetup writes it.
            // CanBlockTuningFail comes from bit 10 of that same word.
            return new AutoTuningRuningSetup
            {
                RunMode = Read(0x2021, 13).GetBit(8, 2),
                CurrentPosition = GetCurrentPosition(),
                Start = Read(0x2021, 18) / _positionFactor,
                End = Read(0x2021, 19) / _positionFactor,
                TortuialVelocity=Read(0x2047,26),
                TortuialAcceleration=Read(0x2047,30),
                PresetRate = Read(0x2021, 4),
                VelocityLimit = Read(0x2021, 17),
                CanBlockTuningFail = Read(0x2021, 13).GetBit(10)
            };
        }

        /// <summary>
        /// 获取当前位置
        /// </summary>
        public double GetCurrentPosition()
        {
            return Read(0x2005, 2) / _positionFactor;
        }
        public void SetTortuialConfig( int velocity, int acceleration)
        {
            Write(0x2047, 26, velocity);
            Write(0x2047, 30, acceleration);
        }

        public void StartTuning()
        {
            // Read-modify-write changes only bit 0 of 0x2021/14 and keeps the other bits.
            var value = Read(0x2021, 14);
            value = value.SetBit(0, true);
            Write(0x2021, 14, value);
        }

        /// <summary>
        /// Bit 0 of 0x2021/14 is cleared before the value is written to the motion command word, so
        /// tuning is stopped first.
        /// </summary>
        public void StopTuning()
        {
            var value = Read(0x2021, 14);
            value = value.SetBit(0, false);
            Write(0x2021, 14, value);
            Write(0x2021, 27,0x5A5A);
        }

        /// <summary>
        /// Motion commands, CW, CCW and StopTuning all write word 0x2021/27, so the last write
        /// wins.
        /// </summary>
        public void EnableMotion(bool stat)
        {
            Write(0x2021, 27, stat ? 0x1A1A : 0x0000);

        }

        public void CW()
        {
            Write(0x2021, 27,0x2A2A);
        }

        public void CCW()
        {
            Write(0x2021, 27, 0x4A4A);
        }

        public void EStop()
        {
            EnableMotion(false);
        }
        #endregion
    }
}
