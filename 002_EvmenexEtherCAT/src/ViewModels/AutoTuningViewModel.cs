/*
 * Runs a four-step servo auto-tuning wizard over an IAutoTuningBase. In the preset step the user
 * picks the mode. In the range step the user jogs the axis and marks start and end positions. The
 * operation step runs tuning with a progress display, and the result step shows the measurements
 * and then saves or restores parameters. The child view models raise Next and Previous events
 * handled here, and GotoStep keeps _step, CurrentItem and the Brief highlight together. One
 * System.Timers.Timer is shared by the steps, with its Elapsed handler swapped: OnJogRun every 50
 * ms on the range step, OnRefreshOperation every 200 ms while tuning. Initialize must run before
 * any navigation because it builds _steps.
 */
using Evmenex.EtherCAT.Device;
using Evmenex.EtherCAT.Models;
using System;
using System.Linq;
using System.Text;
using System.Timers;

namespace Evmenex.EtherCAT.ViewModels
{
    public class AutoTuningViewModel : ModelBase, IDisposable
    {
        private IWizardItem _currentItem;

        private string _status;

        private IWizardItem[] _steps;

        private int _step;

        private IAutoTuningBase _autoTuning;

        private Timer _timer;

        /// <summary>
        /// Progress&lt;T&gt; captures the SynchronizationContext that is current when this
        /// constructor runs, so ProgressChanged reaches RefreshOperation on that context rather
        /// than on the timer's thread-pool thread.
        /// </summary>
        private Progress<AutoTuningProgress> _progress;

        private string _device;

        public AutoTuningViewModel(IAutoTuningBase autoTuning)
        {
            Brief = new StepBriefViewModel();
            Preset = new AutoTuningPresetViewModel();
            Range = new AutoTuningRangeViewModel();
            Operation = new AutoTuningOperationViewModel();
            Result = new AutoTuningResultViewModel();

            _autoTuning = autoTuning;
            _progress = new Progress<AutoTuningProgress>();
            _progress.ProgressChanged += OnTuningProgressChanged;
            // Created with a 1000 ms interval but not started; each step sets its own interval and
            // Elapsed handler before starting it.
            _timer = new Timer(1000);


            //按钮关联事件
            Preset.Next += OnPresetNext;
            Range.Next += OnRangeNext;
            Operation.Next += OnOperationNext;
            Result.Next += OnResultNext;
            Range.Previous += OnRangePrevious;
            Operation.Previous += OnOperationPrevious;
            Result.Previous += OnResultPrevious;

            //整定操作的命令

            Range.EnableMotion = new DelegateCommand(() => EnableMotion(!Range.IsMotionEnable));
            // The jog and position commands are gated by IsReady, so they can only run while the
            // drive is enabled; EnableMotion raises their CanExecuteChanged whenever that state
            // changes.
            Range.CW = new DelegateCommand(CW, IsReady);
            Range.CCW = new DelegateCommand(CCW, IsReady);
            Range.SetStartPosition = new DelegateCommand(SetStartPosition, IsReady);
            Range.SetEndPosition = new DelegateCommand(SetEndPosition, IsReady);
            Operation.EStop = new DelegateCommand(EmergencyStop);

        }

        #region public propeties

        public StepBriefViewModel Brief { get; }

        public AutoTuningPresetViewModel Preset { get; }

        public AutoTuningRangeViewModel Range { get; }

        public AutoTuningOperationViewModel Operation { get; }

        public AutoTuningResultViewModel Result { get; }


        public string Device
        {
            get { return _device; }
            set
            {
                if (string.Equals(_device, value, StringComparison.Ordinal))
                {
                    return;
                }
                _device = value;
                OnPropertyChanged(nameof(Device));
            }
        }

        /// <summary>
        /// True on the operation step once tuning has reached 100 percent, and on the result step
        /// until FinishTuning has saved or restored; always false on the preset and range steps.
        /// </summary>
        public bool IsModified
        {
            get
            {
                bool isModified = false;

                switch (_step)
                {
                    case 2:
                       isModified = Operation.IsComplete;
                        break;
                    case 3:
                        isModified = !Result.IsComplete; 
                        break;
                    default:
                        break;
                }

                return isModified;
            }
        }
        /// <summary>
        /// 当前显示的视图
        /// </summary>
        public IWizardItem CurrentItem
        {
            get { return _currentItem; }
            set
            {
                if (Equals(_currentItem, value))
                {
                    return;
                }
                SetProperty(ref _currentItem, value);
            }
        }

        /// <summary>
        /// 操作类的状态
        /// </summary>
        public string Status
        {
            get { return _status; }
            set
            {
                if (string.Equals(_status, value, StringComparison.Ordinal))
                {
                    return;
                }
                SetProperty(ref _status, value);
            }
        }


        #endregion

        #region init


        /// <summary>
        /// 初始化
        /// </summary>
        public void Initialize()
        {
            // Each call rebuilds the step table and returns to step 0; this order is the index
            // used by GotoStep and IsModified (2 is operation, 3 is result).
            _steps = new IWizardItem[4];
            _steps[0] = Preset;
            _steps[1] = Range;
            _steps[2] = Operation;
            _steps[3] = Result;

            _step = 0;
            CurrentItem = _steps[0];
            Brief.Select(_step);

            // The preset radio flags are filled from the mode currently read from the device.
            RefreshPreset(Preset, _autoTuning.GetMode());
        }
        #endregion

        #region next

        public void GotoStep(int step)
        {
            // Out-of-range requests are ignored, so Previous on step 0 or Next past the result
            // step leaves the wizard where it is.
            if (step >= _steps.Length || step < 0)
                return;

            _step = step;
            CurrentItem = _steps[_step];
            Brief.Select(_step);
        }

        private void OnRangePrevious(object sender, EventArgs e)
        {
            GotoStep(_step - 1);
            // Leaving the range step stops position polling and detaches OnJogRun; OnPresetNext
            // attaches it again, so detaching here keeps it from being attached twice.
            _timer.Stop();
            _timer.Elapsed -= OnJogRun;
        }

        private void OnOperationPrevious(object sender, EventArgs e)
        {
            GotoStep(_step - 1);
            // Going back from the operation step restores the parameters and disables the drive
            // before the range step is shown again, and polls the position for jogging again.
            _autoTuning.Restore();
            EnableMotion(false);
            _timer.Stop();
            // OnRefreshOperation is detached first so no progress poll runs while the range step
            // is shown.
            _timer.Elapsed -= OnRefreshOperation;
            _timer.Elapsed += OnJogRun;
            _timer.Interval = 50;
            _timer.Start();
        }

        private void OnResultPrevious(object sender, EventArgs e)
        {
            // Leaving the result step unfinished first asks whether to save or restore; the wizard
            // then restarts at the preset step, not the operation step.
            if (!Result.IsComplete)
            {
                FinishTuning();
            }
            GotoStep(0);
        }

        private void OnPresetNext(object sender, EventArgs e)
        {
            GotoStep(_step + 1);

            // 备份
            _autoTuning.Backup();

            //设置
            _autoTuning.SetMode(GetMode(Preset));

            // The range step is prefilled from the device's run setup only after the new mode has
            // been written.
            RefreshRange(Range, _autoTuning.GetRuningSetup());

            // Next on the range step stays disabled until the drive is enabled; EnableMotion keeps
            // the two in step afterwards.
            Range.IsNextEnable = Range.IsMotionEnable;

            //开启定时器刷新位置
            _timer.Elapsed += OnJogRun;
            _timer.Interval = 50;
            _timer.Start();

        }

        private bool CheckTuningConfig()
        {
            // Distance is End - Start and may be negative, so only its magnitude is checked,
            // bounds inclusive: Start 2000 and End -4000 give 6000 and pass, while 4000 or 300001
            // are rejected.
            double distance = Math.Abs(Range.Distance);

            if (distance < 5000 || distance > 300000)
            {
                Evmenex.EtherCAT.Operation.ShowWarning("自整定", "运行距离需要大于5000(pulse)小于300000(pulse)!");
                return false;
            }
            // The current position must lie in the closed interval between Start and End in either
            // order: with Start 8000 and End 0, a position of 9000 fails.
            if (Range.CurrentPosition > Math.Max(Range.Start, Range.End) || 
                Range.CurrentPosition < Math.Min(Range.Start,Range.End) )
            {
                Evmenex.EtherCAT.Operation.ShowWarning("自整定", "当前位置需要在整定范围内!");
                return false;
            }
            return true;
        }

        private void OnRangeNext(object sender, EventArgs e)
        {
            // Tuning starts only if the drive is enabled, CheckTuningConfig passes and the user
            // confirms the safety prompt; any refusal leaves the wizard on the range step with jog
            // polling still running.
            if (!Range.IsMotionEnable)
            {
                Evmenex.EtherCAT.Operation.ShowWarning("自整定", "非使能状态，不能运行整定!");
                return;
            }
            if (!CheckTuningConfig())
            {
                return;
            }

            if (!Evmenex.EtherCAT.Operation.ShowQuestion("自整定", "注意运动安全！\n是否开始整定？"))
            {
                return;
            }


            GotoStep(_step+1 );

            // Start, end, mode, rate and limit are written before StartTuning; velocity and
            // acceleration are not part of this setup because OnJogRun already sent them.
            _autoTuning.SetRuningSetup(GetRuningSetup(Range));
            _autoTuning.StartTuning();

            //定时器转为刷新参数
            _timer.Stop();
            // The jog handler is detached before the progress handler is attached, so only one of
            // them runs per tick.
            _timer.Elapsed -= OnJogRun;
            _timer.Elapsed += OnRefreshOperation;
            _timer.Interval = 200;
            _timer.Start();

            //进度条初始状态
            Operation.IsRuning = true;
            Operation.IsPrevEnable = false;
            Operation.IsNextEnable = true;
            Operation.StartTime = DateTime.Now;
            Operation.IsComplete = false;
            Result.IsComplete = false;

        }

        /// <summary>
        /// Runs on a thread-pool thread every 50 ms while the range step is active. The position is
        /// read on every tick, but the CW, CCW and velocity requests flagged by the UI are acted on
        /// only when Range.IsRuning is set. Each flag is cleared after its call, so one button
        /// press gives one device call.
        /// </summary>
        private void OnJogRun(object sender, ElapsedEventArgs e)
        {
            Range.CurrentPosition = _autoTuning.GetCurrentPosition();

            if (!Range.IsRuning)
                return;
            
            if (Range.IsCWEnable)
            {
                _autoTuning.CW();
                Range.IsCWEnable = false;
            }
            if (Range.IsCCWEnable)
            {
                _autoTuning.CCW();
                Range.IsCCWEnable = false;
            }
            if (Range.IsTortuialConfigChanged)
            {
                _autoTuning.SetTortuialConfig(Range.Velocity,Range.AccTime);
                Range.IsTortuialConfigChanged = false;
            }
            Range.IsRuning = false;
        }

        private void OnRefreshOperation(object sender, ElapsedEventArgs e)
        {
            // The device progress goes through _progress so that RefreshOperation runs on the
            // captured context rather than here.
            RefreshProgress(_progress);

            // Cost is the number of seconds since OnRangeNext stamped StartTime; a tick 12.4 s
            // later gives 12.4.
            Operation.Cost = (e.SignalTime - Operation.StartTime).TotalSeconds;
        }

        void OnOperationNext(object sender, EventArgs e)
        {

            // While tuning runs, Next acts as stop: tuning halts, polling stops and only Previous
            // stays enabled. Once tuning has ended, Next moves to the result step and loads the
            // measured values.
            if (IsTuning())
            {
                _autoTuning.StopTuning();
                _timer.Stop();
                Operation.IsRuning = false;
                Operation.IsNextEnable = false;
                Operation.IsPrevEnable = true;
                Operation.Message = "终止整定";
            }
            else
            {
                GotoStep(_step + 1);

                RefreshResult(Result, _autoTuning.GetTuningResult());
            }
            // Both branches leave OnRefreshOperation detached, so a later OnRangeNext attaches it
            // only once.
            _timer.Elapsed -= OnRefreshOperation;
        }

        private void OnResultNext(object sender, EventArgs e)
        {
            FinishTuning();
        }

        #endregion

        #region operation

        public void Save()
        {
            // Save and Restore both disable the drive before writing parameters.
            EnableMotion(false);
            _autoTuning.Save();
            Status = "保存参数成功";
        }

        public void Restore()
        {
            EnableMotion(false);
            _autoTuning.Restore();
            Status = "恢复参数成功";
        }

        /// <summary>
        /// Disables the drive first, then a Yes/No prompt chooses Save or Restore. Setting
        /// Result.IsComplete at the end makes IsModified false and stops OnResultPrevious from
        /// asking a second time.
        /// </summary>
        private void FinishTuning()
        {
            EnableMotion(false);

            if (Evmenex.EtherCAT.Operation.ShowQuestion("自整定", "是：保存整定后参数；\n否：恢复整定前参数。"))
            {
                _autoTuning.Save();
                Status = "保存参数成功";

            }
            else
            {
                _autoTuning.Restore();
                Status = "恢复参数成功";
            }

            // The answer to this second prompt is ignored; it only shows the outcome stored in
            // Status.
            Evmenex.EtherCAT.Operation.ShowQuestion("自整定",Status);

            Result.IsComplete = true;
        }

        private bool IsTuning()
        {
            return Operation.IsRuning;
        }

        #endregion

        #region refresh

        /// <summary>
        /// Each switch sets only the flag that matches the device value and leaves the other flags
        /// untouched; a value not listed sets none.
        /// </summary>
        private void RefreshPreset(AutoTuningPresetViewModel vm, AutoTuningMode atm)
        {
            switch (atm.ResponseMode)
            {
                case AutoTuningResponseMode.Middle: vm.MiddleResponse = true; break;
                case AutoTuningResponseMode.Low: vm.LowResponse = true; break;
                case AutoTuningResponseMode.High: vm.HighResponse = true; break;
                default:break;
            }
            switch (atm.PositionMode)
            {
                case AutoTuningPositionMode.Position:vm.PositionMode = true; break;
                case AutoTuningPositionMode.Trace: vm.TraceMode = true; break;
                default: break;
            }
            switch (atm.Unit)
            {
                case AutoTuningUnit.Encoder: vm.EncoderUnit = true; break;
                case AutoTuningUnit.Command: vm.CommandUnit = true; break;
                case AutoTuningUnit.Rpm: vm.RpmUnit = true; break;
                default: break;
            }
            vm.Range = atm.Range;
        }


        private void RefreshRange(AutoTuningRangeViewModel vm, AutoTuningRuningSetup setup)
        {
            vm.ModeIndex = setup.RunMode;
            vm.Velocity = setup.TortuialVelocity;
            vm.AccTime = setup.TortuialAcceleration;
            vm.PresetRate = setup.PresetRate;
            vm.VelocityLimit = setup.VelocityLimit;
        }

        private void RefreshOperation(AutoTuningOperationViewModel vm,AutoTuningProgress progress)
        {
            Operation.Progress = progress.Progress;
            // The error code is shown as uppercase hex; an error of 26 appears as 1A.
            Operation.Error = progress.Error.ToString("X");

            // Tuning counts as ended at 100 percent or at any nonzero error, but IsComplete
            // requires 100 percent. An error at 60 percent gives IsComplete false with the failure
            // message; an error reported at 100 percent gives IsComplete true and still the
            // failure message.
            if (progress.Progress == 100 || progress.Error != 0)
            {
                Operation.IsComplete = progress.Progress == 100;
                Operation.IsRuning = false;
                Operation.IsPrevEnable = true;
                Operation.Message = progress.Error != 0 ? "伺服自整定失败" : "伺服自整定完成";
                // Stopping the timer ends polling; OnRefreshOperation stays attached until
                // OnOperationNext or OnOperationPrevious detaches it.
                _timer.Stop();
            }
            else
            {
                Operation.IsRuning = true;
                Operation.Message = "伺服自整定中";
            }

        }

        private  void RefreshResult(AutoTuningResultViewModel vm,AutoTuningResult result)
        {
            vm.InPlaceCount =result.InPlaceCount;
            vm.InPlaceTime= result.InPlaceTime;
            vm.Overshoot = result.Overshoot;
            vm.ShakeCount = result.ShakeCount;
            vm.MaxCurrent = result.MaxCurrent;
            vm.MaxVelocity =  result.MaxVelocity;
        }

        private void RefreshProgress(IProgress<AutoTuningProgress > progress)
        {
            progress.Report(_autoTuning.GetTuningProgress());
        }

        private void OnTuningProgressChanged(object sender, AutoTuningProgress e)
        {
            RefreshOperation(Operation, e);
        }

       
        /// <summary>
        /// Flags are tested in order and later ones overwrite earlier ones, so when several are
        /// true the last wins: HighResponse and LowResponse together give Low. A field whose flags
        /// are all false keeps the default from AutoTuningMode.
        /// </summary>
        private AutoTuningMode GetMode(AutoTuningPresetViewModel vm)
        {
            var mode = new AutoTuningMode();

            if (vm.PositionMode)
            {
                mode.PositionMode = AutoTuningPositionMode.Position;
            }
            if (vm.TraceMode)
            {
                mode.PositionMode = AutoTuningPositionMode.Trace;
            }
            if (vm.HighResponse)
            {
                mode.ResponseMode = AutoTuningResponseMode.High;
            }
            if (vm.MiddleResponse)
            {
                mode.ResponseMode = AutoTuningResponseMode.Middle;
            }
            if (vm.LowResponse)
            {
                mode.ResponseMode = AutoTuningResponseMode.Low;
            }
            if (vm.EncoderUnit)
            {
                mode.Unit = AutoTuningUnit.Encoder;
            }
            if (vm.CommandUnit)
            {
                mode.Unit = AutoTuningUnit.Command;
            }
            if (vm.RpmUnit)
            {
                mode.Unit = AutoTuningUnit.Rpm;
            }
            mode.Range = vm.Range;
            return mode;
        }

        /// <summary>
        /// Velocity and acceleration are not copied; they reach the device through
        /// SetTortuialConfig during jogging.
        /// </summary>
        private AutoTuningRuningSetup GetRuningSetup(AutoTuningRangeViewModel range)
        {
            return new AutoTuningRuningSetup
            {
                RunMode = range.ModeIndex,
                Start = range.Start,
                End = range.End,
                PresetRate = range.PresetRate,
                VelocityLimit = range.VelocityLimit,
                CanBlockTuningFail = range.CanBlockTuningFail
            };
        }
        #endregion

        #region command

        /// <summary>
        /// Sends the enable state to the device and mirrors it in Range. It then refreshes
        /// CanExecute for the four IsReady-gated commands and makes Next on the range step follow
        /// the enable state.
        /// </summary>
        public void EnableMotion(bool enable)
        {
            _autoTuning.EnableMotion(enable);
            Range.IsMotionEnable = enable;
            Range.IsNextEnable = Range.IsMotionEnable;
            Range.CW.RaiseCanExecuteChanged();
            Range.CCW.RaiseCanExecuteChanged();
            Range.SetEndPosition.RaiseCanExecuteChanged();
            Range.SetStartPosition.RaiseCanExecuteChanged();
        }
        public bool IsReady()
        {
            return Range.IsMotionEnable;
        }
        /// <summary>
        /// CW and CCW only raise flags; the device call is made by the next OnJogRun tick on the
        /// timer thread.
        /// </summary>
        public void CW()
        {
            Range.IsRuning = true;
            Range.IsCWEnable = true;
        }

        public void CCW()
        {
            Range.IsRuning = true;
            Range.IsCCWEnable = true;
        }

        public void SetStartPosition()
        {
            // Distance keeps its sign: Start 5000 and End -3000 give -8000, which
            // CheckTuningConfig treats as 8000.
            Range.Start = Range.CurrentPosition;
            Range.Distance = Range.End - Range.Start;
        }
        public void SetEndPosition()
        {
            Range.End = Range.CurrentPosition ;
            Range.Distance = Range.End - Range.Start;
        }
        /// <summary>
        /// Sends an emergency stop to the device and leaves only Previous usable on the operation
        /// step.
        /// </summary>
        public void EmergencyStop()
        {
            _autoTuning.EStop();
            Operation.IsNextEnable = false;
            Operation.IsPrevEnable = true;
            Operation.Message = "急停";
        }

        public void Dispose()
        {
            // Disables the drive and stops a running tuning before the timer is released;
            // parameters are neither saved nor restored here.
            if (Range.IsMotionEnable)
            {
                _autoTuning.EnableMotion(false);
            }
            if (IsTuning())
            {
                _autoTuning.StopTuning();
            }

            _timer.Stop();

            _timer.Dispose();
        }
        #endregion

    }
}
