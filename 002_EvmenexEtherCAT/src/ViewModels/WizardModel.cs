using Evmenex.EtherCAT.Models;
using PropertyChanged;
using System;

namespace Evmenex.EtherCAT.ViewModels {
  /// <summary>
  /// Wizard step whose Next and Last commands raise Next and Previous; both start enabled.
  /// </summary>
  public  class WizardModel : ModelBase, IWizardItem {
    public WizardModel() {
      // The fields are set directly because the property setters call RaiseCanExecuteChanged on
      // commands that do not exist yet.
      _isNextEnable = true;
      _isPrevEnable = true;
      // CanExecute reads the flags on each query, so a flag change takes effect once the command
      // re-queries.
      NextCommand = new DelegateCommand(RaiseNextEvent, () => IsNextEnable);
      LastCommand = new DelegateCommand(RaisePreviousEvent, () => IsPrevEnable);
    }

    /// <summary>Command for going to the next step</summary>
    public DelegateCommand NextCommand {
      get => _nextCommand;
      set {
        if (Object.Equals(_nextCommand, value))
          return;

        SetProperty(ref _nextCommand, value);
      }
    }

    /// <summary>Command for going to the last step</summary>
    public DelegateCommand LastCommand {
      get => _lastCommand;
      set {
        if (Object.Equals(_lastCommand, value))
          return;

        SetProperty(ref _lastCommand, value);
      }
    }

    #region Event wrappers

    /// <summary>Event raised to go to the next step</summary>
    public event EventHandler Next;

    /// <summary>Event raised to go to the last step</summary>
    public event EventHandler Previous;

    /// <summary>Go to the next step</summary>
    public void RaiseNextEvent() => Next?.Invoke(this, EventArgs.Empty);

    /// <summary>Go to the last step</summary>
    public void RaisePreviousEvent() => Previous?.Invoke(this, EventArgs.Empty);

    #endregion Event wrappers

    #region Enable Next and Last

    /// <summary>Next is enabled</summary>
    public bool IsNextEnable {
      get => _isNextEnable;
      set {
        if (_isNextEnable == value)
          return;

        // The command is refreshed only when SetProperty reports an actual change.
        if (SetProperty(ref _isNextEnable, value))
          NextCommand.RaiseCanExecuteChanged();
      }
    }

    /// <summary>Last is enabled</summary>
    public bool IsPrevEnable {
      get => _isPrevEnable;
      set {
        if (_isPrevEnable == value)
          return;

        if (SetProperty(ref _isPrevEnable, value))
          LastCommand.RaiseCanExecuteChanged();
      }
    }

    #endregion

    public DateTime StartTime {
      get => _startTime;
      set {
        // DateTime.Equals compares ticks only, so a value differing just in Kind raises no
        // notification.
        if (DateTime.Equals(_startTime, value))
          return;

        _startTime = value;
        OnPropertyChanged();
      }
    }

    private DelegateCommand _nextCommand;
    private DelegateCommand _lastCommand;

    private bool _isNextEnable;
    private bool _isPrevEnable;

    private DateTime _startTime;
  }
}
