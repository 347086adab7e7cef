/*
 * Hosts the auto-tuning document for a set of EtherCAT devices. Initialize fills the device tree
 * and opens the document under key Id. Each axis chosen in the tree gets a view model from the
 * factory, which becomes the current AutoTuning. When the document is closing, CanClose gathers
 * the factory's modified view models and, if there are any, asks the user through
 * MultiAxisAutoTuningResultController whether to save or restore them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evmenex.EtherCAT.Device;
using Evmenex.EtherCAT.Models;
using Evmenex.EtherCAT.ViewModels;

namespace Evmenex.EtherCAT.Controller {
  public class MultiDeviceAutoTuningController : IViewModelController, IDisposable {
    /// <summary>
    /// Used as a string key, so IsRuning, Activate and Open all refer to the same document.
    /// </summary>
    public const int Id = 3;

    public MultiDeviceAutoTuningController(IViewController documentController, IViewController viewController, MultiDeviceAutoTuningViewModel viewModel) {
      _documentController = documentController;
      _viewController = viewController;
      _viewModel = viewModel;
      dtController = new DeviceTreeController(_viewModel.DeviceTree);
      dtController.SelectedAxisChanged += OnAxisChanged;
      _autoTuningFac = new AutoTuningViewModelFactory();
    }

    ~MultiDeviceAutoTuningController() {
      Dispose(false);
    }

    public ModelBase ViewModel => _viewModel;

    public bool IsRuning => _documentController.IsOpen(Id.ToString());

    public void Activate() => _documentController.Activate(Id.ToString());

    public void Initialize(string network, List<EtherCATDevice> devices) {
      // Reset so that a Dispose after a new Initialize releases resources again.
      disposedValue = false;
      dtController.Initialize(network, devices);
      _documentController.Open(Id.ToString(), "自整定", this);
    }

    private void OnAxisChanged(object sender, DeviceNodeViewModel node) {
      if (node == null)
        return;

      int number = node.Number;
      // Driver nodes map to axis 0; other node types use the node's own Axis.
      int axis = node.Type != DeviceType.Driver ? node.Axis : 0;
      var device = dtController.GetDevice(number);
      // An unknown device number leaves the current AutoTuning unchanged.
      if (device == null)
        return;

      _viewModel.AutoTuning = _autoTuningFac.CreateViewModel(device, axis);
      _viewModel.AutoTuning.Device = device.Info.Name;
    }

    #region IDisposable Support

    protected virtual void Dispose(bool disposing) {
      // The same cleanup runs from Dispose and from the finalizer; disposedValue turns repeat
      // calls into no-ops until Initialize resets it.
      if (!disposedValue) {
        _viewModel.AutoTuning = null;
        _autoTuningFac.Dispose();
        disposedValue = true;
      }
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #endregion

    public bool CanClose() {
      var viewModels = _autoTuningFac.GetViewModels().Where(s => s.IsModified);
      // Nothing modified means the document can close without asking.
      if (viewModels.Count() == 0)
        return true;

      var autoTuningResultViewModel = new MultiAxisAutoTuningResultViewModel();
      MultiAxisAutoTuningResultController ctrl = new MultiAxisAutoTuningResultController(_viewController, autoTuningResultViewModel);
      ctrl.Initialize(viewModels);
      // Closing is allowed only if the user dismissed the result dialog through its Close command.
      return ctrl.Run();
    }

    #region Private Fields

    private DeviceTreeController dtController;
    private MultiDeviceAutoTuningViewModel _viewModel;
    private AutoTuningViewModelFactory _autoTuningFac;
    private IViewController _documentController;
    private IViewController _viewController;
    private bool disposedValue = false;

    #endregion Private Fields
  }
}
