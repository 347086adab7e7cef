/*
 * A generic base for a named user parameter of type T, with a unit, a description and a visibility
 * flag. Each setter raises PropertyChanged only when the stored value changes; Value goes through
 * the ValidatePropertyChanged helper instead.
 */
using Evmenex.EtherCAT.Models;
using PropertyChanged;
using System;
using System.ComponentModel;
using System.Windows;

namespace Evmenex.EtherCAT.ViewModels {
  public class UserParameterViewModel<T> : ModelBase {
    public string Name {
      get => _name;
      set {
        // Ordinal comparison, so a change of case alone counts as a change; null replaced by null
        // raises nothing.
        if (string.Equals(_name, value, StringComparison.Ordinal))
          return;

        _name = value;
        OnPropertyChanged();
      }
    }

    public T Value {
      get => _value;
      // Unlike the other properties, Value is compared and stored by ValidatePropertyChanged
      // rather than by an inline check.
      set => this.ValidatePropertyChanged(ref _value, value);
    }

    public string Unit {
      get => _unit;
      set {
        if (string.Equals(_unit, value, StringComparison.Ordinal))
          return;

        _unit = value;
        OnPropertyChanged();
      }
    }

    public bool IsVisiable {
      get => _visiable;
      set {
        // Setting the flag to its current value raises no event.
        if (_visiable == value)
          return;

        _visiable = value;
        OnPropertyChanged();
      }
    }

    public string Description {
      get => _description;
      set {
        if (string.Equals(_description, value, StringComparison.Ordinal))
          return;

        _description = value;
        OnPropertyChanged();
      }
    }

    private string _name;
    private string _unit;
    private bool _visiable;
    private string _description;
    private T _value;
  }
}
