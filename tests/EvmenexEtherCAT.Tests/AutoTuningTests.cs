/*
 * Tests the auto-tuning code against programs connected through TestProgram. The first test checks
 * that the multi-device controller builds a wizard for each drive or axis picked in the device
 * tree. The second checks that both tuning client classes keep their mode and finish a tuning run.
 * The third checks the wizard's step navigation and the motion gate on its range step. Every test
 * disposes its program through using, and the controller or wizard a test builds is disposed at
 * its end.
 */
using Evmenex.EtherCAT.Controller;
using Evmenex.EtherCAT.Models;
using Evmenex.EtherCAT.ViewModels;
using Xunit;

namespace EvmenexEtherCAT.Tests
{
    public class AutoTuningTests
    {
        /// <summary>
        /// Opens no views: the documents and windows of the main window need WPF.
        /// </summary>
        private sealed class NoViews : IViewController
        {
            /// <summary>
            /// Every view reports as closed and every request is ignored, so the controller runs
            /// without windows.
            /// </summary>
            public bool IsOpen(string id) => false;
            public void Activate(string id) { }
            public void Open(string id, string title, IViewModelController controller) { }
            public void OpenModal(string id, string title, IViewModelController controller) { }
            public void Close(string id) { }
        }

        [Fact]
        public void PickingADriveOrAxisOpensItsWizardWithTheClientOfItsProtocol()
        {
            using (var program = TestProgram.Connected(0x0283, 0x0481))
            {
                var devices = program.Parent.DeviceManager;
                // These writes happen before the controller is built, and the presets checked
                // below are expected to follow from them.
                devices.SelectDevice(1).WriteInt32(0x2256, 0, 0x12);
                devices.SelectDevice(2).WriteInt32(0x2021, 13, 0x11);
                var viewModel = new MultiDeviceAutoTuningViewModel();
                var controller = new MultiDeviceAutoTuningController(new NoViews(), new NoViews(), viewModel);
                controller.Initialize("sim0", devices.GetEvmeNexDevice());
                var tree = viewModel.DeviceTree.DeviceNode;

                // tree[0] has axis children only because the first device reports more than one
                // axis; Children[1] is its second axis, with axis index 1.
                viewModel.DeviceTree.CurrentDevice = tree[0].Children[1].Item;
                var secondAxis = viewModel.AutoTuning;
                Assert.True(secondAxis.Preset.HighResponse && secondAxis.Preset.TraceMode);
                viewModel.DeviceTree.CurrentDevice = tree[0].Children[0].Item;
                // Picking another axis must build a new wizard instead of reusing the second
                // axis's wizard.
                Assert.NotSame(secondAxis, viewModel.AutoTuning);

                // tree[1].Item is the second device's own Driver node, with axis 0.
                viewModel.DeviceTree.CurrentDevice = tree[1].Item;
                Assert.Equal("EtherCAT 伺服驱动器 EG1", viewModel.AutoTuning.Device);
                Assert.True(viewModel.AutoTuning.Preset.LowResponse && viewModel.AutoTuning.Preset.TraceMode);
                controller.Dispose();
            }
        }

        [Fact]
        public void EachClientKeepsTheTuningModeAndRunsATuning()
        {
            using (var program = TestProgram.Connected(0x0281, 0x0481))
            {
                var devices = program.Parent.DeviceManager;
                // Both client types run the same checks, each on its own slave and axis 0.
                foreach (IAutoTuningBase client in new IAutoTuningBase[]
                {
                    new EtherCATAutoTuningClient(devices.SelectDevice(1), 0),
                    new EtherCATGmdAutoTuningClient(devices.SelectDevice(2), 0),
                })
                {
                    var mode = new AutoTuningMode
                    {
                        ResponseMode = AutoTuningResponseMode.High,
                        PositionMode = AutoTuningPositionMode.Trace,
                        Unit = AutoTuningUnit.Rpm,
                        Range = 20
                    };
                    client.SetMode(mode);
                    // A mode written with SetMode must read back as equal from GetMode.
                    Assert.Equal(mode, client.GetMode());

                    client.StartTuning();
                    // WaitFor repeats the check until the tuning reports progress 100. The error
                    // code and result values are then compared with fixed expected numbers.
                    TestProgram.WaitFor(() => client.GetTuningProgress().Progress == 100);
                    Assert.Equal(0, client.GetTuningProgress().Error);
                    var result = client.GetTuningResult();
                    Assert.Equal(10, result.InPlaceCount);
                    Assert.Equal(60, result.MaxVelocity);
                }
            }
        }

        [Fact]
        public void WizardGoesStepByStepAndHoldsOnTheRangeUntilMotionIsEnabled()
        {
            using (var program = TestProgram.Connected(0x0281))
            {
                var device = program.Parent.DeviceManager.SelectDevice(1);
                var wizard = new AutoTuningViewModelFactory().CreateViewModel(device, 0);
                // A new wizard starts on the preset step, with the first step of the brief
                // selected.
                Assert.Same(wizard.Preset, wizard.CurrentItem);
                Assert.True(wizard.Brief.Step0.IsSelected);

                wizard.Preset.NextCommand.Execute(null);
                Assert.Same(wizard.Range, wizard.CurrentItem);
                Assert.True(wizard.Brief.Step1.IsSelected);
                // On the range step, Next and clockwise jogging stay disabled until EnableMotion
                // runs. Afterwards Next is enabled, and the drive's 0x2261 object holds the
                // command value written.
                Assert.False(wizard.Range.NextCommand.CanExecute(null));
                Assert.False(wizard.Range.CW.CanExecute(null));

                wizard.Range.EnableMotion.Execute(null);
                Assert.True(wizard.Range.NextCommand.CanExecute(null));
                device.ReadInt32(0x2261, 0, out int command);
                Assert.Equal(0x1A1A, command);

                // Back from the operation step (reached past the start question), the drive jogs again.
                wizard.GotoStep(2);
                // After jumping to step 2, going back must land on the range step. There the test
                // enables motion again before jogging.
                wizard.Operation.LastCommand.Execute(null);
                Assert.Same(wizard.Range, wizard.CurrentItem);
                wizard.Range.EnableMotion.Execute(null);
                var start = wizard.Range.CurrentPosition;
                wizard.Range.CW.Execute(null);
                // A clockwise jog is confirmed by the position rising above the value read before
                // CW.
                TestProgram.WaitFor(() => wizard.Range.CurrentPosition > start);

                // Going back from the range step returns to the preset step.
                wizard.Range.LastCommand.Execute(null);
                Assert.Same(wizard.Preset, wizard.CurrentItem);
                wizard.Dispose();
            }
        }
    }
}
