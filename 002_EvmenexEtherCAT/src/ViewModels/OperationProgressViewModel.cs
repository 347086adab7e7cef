/*
 * Runs a caller-supplied action on a thread-pool task and exposes its title, detail, progress,
 * outcome and a cancel command for binding. The action receives the view model itself, so it can
 * report through Reporter, observe TokenSource and set Success, Error or Detail. Values reported
 * through Reporter land in Progress, and Close writes CloseThreshold there.
 * TaskExtension.IsRunning lets Run refuse a second start while a task is unfinished.
 */
using Evmenex.EtherCAT.Models;
using PropertyChanged;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Evmenex.EtherCAT.ViewModels
{
    public static class TaskExtension
    {
        /// <summary>
        /// A null task, or one completed in any way (finished, faulted or cancelled), counts as not
        /// running.
        /// </summary>
        public static bool IsRunning(Task task)
        {
            if (task == null)
            {
                return false;
            }
            if (task.IsCompleted)
            {
                return false;
            }
            return true;
        }
    }


    /// <summary>
    /// PropertyChanged.Fody weaves change notification into these setters, so the setters raise
    /// nothing themselves.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class OperationProgressViewModel
    {
        public OperationProgressViewModel(string title, string detail, Action<OperationProgressViewModel> taskAction)
        {
            this.Title = title;
            this.Detail = detail;

            this._taskAction = taskAction;

            this.IsCancelEnable = true;
            this.TokenSource = new CancellationTokenSource();
            // Cancel only signals the token; the action must observe TokenSource.Token for it to
            // take effect, and the command can run only while IsCancelEnable is true.
            this.CancelCommand = new DelegateCommand(() =>
            {
                this.TokenSource.Cancel();
            }, () =>
            {
                return this.IsCancelEnable;
            });

            // Progress<double> posts ProgressChanged to the synchronization context current when
            // this constructor runs, so building the view model on the UI thread keeps Progress
            // updates on that thread.
            this.Reporter = new Progress<double>();
            this.Reporter.ProgressChanged += OnReportProgress;
        }

        public OperationProgressViewModel(string title)
            : this(title, string.Empty, null)
        {

        }

        public OperationProgressViewModel()
            : this(string.Empty, string.Empty, null)
        {
        }

        private Task _task;
        private Action<OperationProgressViewModel> _taskAction;

        public string Title
        {
            get { return _title; }
            set { if (string.Equals(_title, value)) { return; } _title = value; }
        }
        private string _title;

        public double Progress
        {
            get { return _progress; }
            set { if (Equals(_progress, value)) { return; } _progress = value; }
        }
        private double _progress;

        public string Detail
        {
            get { return _detail; }
            set { if (string.Equals(_detail, value)) { return; } _detail = value; }
        }
        private string _detail;

        public bool Success
        {
            get { return _success; }
            set { if (Equals(_success, value)) { return; } _success = value; }
        }
        private bool _success;

        public string Error
        {
            get { return _error; }
            set { if (string.Equals(_error, value)) { return; } _error = value; }
        }
        private string _error;

        public bool HasError
        {
            get { return _hasError; }
            set { if (Equals(_hasError, value)) { return; } _hasError = value; }
        }
        private bool _hasError;

        public bool IsIndeterminate
        {
            get { return _isIndeterminate; }
            set { if (Equals(_isIndeterminate, value)) { return; } _isIndeterminate = value; }
        }
        private bool _isIndeterminate;

        public CancellationTokenSource TokenSource
        {
            get { return _tokenSource; }
            set { if (Equals(_tokenSource, value)) { return; } _tokenSource = value; }
        }
        private CancellationTokenSource _tokenSource;

        public DelegateCommand CancelCommand
        {
            get { return _cancelCommand; }
            set { if (Equals(_cancelCommand, value)) { return; } _cancelCommand = value; }
        }
        private DelegateCommand _cancelCommand;

        public bool IsCancelEnable
        {
            get { return _isCancelEnable; }
            set { if (Equals(_isCancelEnable, value)) { return; } _isCancelEnable = value; }
        }
        private bool _isCancelEnable;

        /// <summary>
        /// Value Close writes into Progress, so Progress carries the close signal as well as
        /// reported progress.
        /// </summary>
        public const double CloseThreshold = 1.05;


        public Progress<double> Reporter { get; }


        public void Run()
        {
            // Calls while the task is unfinished do nothing; once it has finished, even faulted,
            // Run starts the action again.
            if (TaskExtension.IsRunning(_task))
            {
                return;
            }

            // The task is never awaited, so an exception in the action (or a null action from the
            // constructors that take none) is reported through HasError and Error, and the view
            // is closed.
            _task = Task.Run(() =>
            {
                try
                {
                    _taskAction.Invoke(this);
                }
                catch (Exception ex)
                {
                    HasError = true;
                    Error = ex.Message;
                    Close();
                }
            });
        }

        /// <summary>
        /// Writes Progress directly rather than through Reporter, so it takes effect on the calling
        /// thread, e.g. the task's thread on failure.
        /// </summary>
        public void Close()
        {
            Progress = CloseThreshold;
        }

        private void OnReportProgress(object sender, double e)
        {
            Progress = e;
        }
    }
}
