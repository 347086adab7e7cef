/*
 * An integer user parameter shown as a choice list: Value holds the int, and Options supplies the
 * UserOption entries to choose from.
 */
using System;
using System.Collections.ObjectModel;
using Evmenex.EtherCAT.Models;
using PropertyChanged;

namespace Evmenex.EtherCAT.ViewModels {
  public class ListViewModel : UserParameterViewModel<int> {
    public ListViewModel() {
    }

    public ObservableCollection<UserOption> Options {
      get => _options;
      set {
        // Compares by reference, so assigning the same collection raises nothing; changes to items
        // inside it are reported by the collection itself.
        if (object.Equals(Options, value))
          return;

        _options = value;
        OnPropertyChanged();
      }
    }

    private ObservableCollection<UserOption> _options;
  }
}
