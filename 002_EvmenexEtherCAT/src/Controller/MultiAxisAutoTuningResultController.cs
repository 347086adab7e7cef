/*
 * Lets the user choose which modified auto-tuning axes to save or restore, in a modal dialog. The
 * constructor binds the view model's commands to this controller. Initialize wraps each modified
 * AutoTuningViewModel in a selectable item and watches its IsSelected flag, so the select-all
 * state follows the individual selections. Run opens the dialog and, once it returns, reports the
 * view model's CanClose flag, which the Close command sets to true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Evmenex.EtherCAT.ViewModels;

namespace Evmenex.EtherCAT.Controller {
  public class MultiAxisAutoTuningResultController : IViewModelController, IDisposable {
    public MultiAxisAutoTuningResultController(IViewController viewController, MultiAxisAutoTuningResultViewModel viewModel) {
      _viewController = viewController;
      _viewModel = viewModel;

      _viewModel.Select = new DelegateCommand<bool>(Select, s => true);
      _viewModel.Save = new DelegateCommand(Save);
      _viewModel.Restore = new DelegateCommand(Restore);
      _viewModel.Close = new DelegateCommand(Close);
    }

    public Models.ModelBase ViewModel => _viewModel;

    public void Initialize(IEnumerable<AutoTuningViewModel> models) {
      var axises = models.Where(s => s.IsModified).Select(s => new SelectAutoTuningAxisViewModel(s));
      Operation.Append(_viewModel.Axises, axises);
      foreach (var item in _viewModel.Axises) {
        // PropertyChangedEventManager holds weak references, so the items do not keep this
        // controller alive; only "IsSelected" changes reach the handler.
        PropertyChangedEventManager.AddHandler(item, OnSelectChanged, "IsSelected");
      }
    }

    private void OnSelectChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
      // A newly checked item sets select-all only when every axis is selected; any unchecked item
      // clears it. Example: with 3 axes and 2 checked, checking the third makes All true, so
      // ResetSelectAll(true) runs.
      if ((sender as SelectAutoTuningAxisViewModel).IsSelected) {
        _viewModel.ResetSelectAll(_viewModel.Axises.All(s => s.IsSelected));
        return;
      }
      _viewModel.ResetSelectAll(false);
    }

    public bool Run() {
      _viewController.OpenModal("MultiAxisAutoTuningResultViewModel", "选择整定结果", this);

      // Runs after the modal returns; true when the dialog was dismissed through Close.
      return _viewModel.CanClose;
    }

    public bool CanClose() => true;

    public void Dispose() {
    }

    public void Select(bool flag) {
      foreach (var axis in _viewModel.Axises) {
        axis.IsSelected = flag;
      }
    }

    public void Save() {
      // Only checked axes are saved, in the order of Axises; Restore below filters the same way.
      foreach (var item in _viewModel.Axises.Where(i => i.IsSelected).Select(i => i.VM)) {
        item.Save();
      }
    }

    public void Restore() {
      foreach (var item in _viewModel.Axises.Where(i => i.IsSelected).Select(i => i.VM)) {
        item.Restore();
      }
    }

    public void Close() {
      _viewModel.CanClose = true;
      _viewController.Close("MultiAxisAutoTuningResultViewModel");
    }

    private readonly IViewController _viewController;
    private MultiAxisAutoTuningResultViewModel _viewModel;
  }
}
