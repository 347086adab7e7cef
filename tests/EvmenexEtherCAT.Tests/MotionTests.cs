/*
 * Tests PDO motion control. PdoClient.Default runs actions such as enable, mode change, locate and
 * homing through its refresh loop against a connected simulated drive. State machines are also
 * driven by hand on a PdoState whose statusword never changes, to check their timeouts. PP, PT and
 * homing panel controllers are built, some from uninitialized objects wired by reflection, to
 * check what they upload and download. The second axis's objects sit 0x800 above the first axis's,
 * so 0x607A becomes 0x687A.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Evmenex.EtherCAT.Controller;
using Evmenex.EtherCAT.Models;
using Evmenex.EtherCAT.Pdo;
using Evmenex.EtherCAT.ViewModels;
using Xunit;

namespace EvmenexEtherCAT.Tests
{
    public class MotionTests
    {
        /// <summary>
        /// Arms an action as the motion simulator does and waits for the refresh loop to end it.
        /// </summary>
        private static PdoActionResult Run(PdoAction action, object argument = null)
        {
            // Stays None if the callback never runs; in that case the wait assertion fails first.
            var result = PdoActionResult.None;
            using (var done = new ManualResetEventSlim())
            {
                // The callback runs when the refresh loop finishes the action, and the event lets
                // the test thread wait up to five seconds for it.
                PdoClient.Default.Run(action, argument, m => { result = m.Result; done.Set(); });
                Assert.True(done.Wait(5000), action + " did not end");
            }
            return result;
        }

        /// <summary>
        /// Runs a machine on its own state until it ends or a little past its 1000-call timeout.
        /// </summary>
        private static PdoActionResult DoUntilIdle(PdoStateMachine machine)
        {
            // The 1010-call bound ends the loop for a machine that never returns to Idle, so a
            // missing timeout cannot hang the test.
            for (int i = 0; i < 1010 && machine.Action != PdoAction.Idle; i++)
                machine.Do(0);
            return machine.Result;
        }

        private static TestProgram ConnectedAxis(int number, ushort axis, params uint[] productCodes)
        {
            // Connects first, then points PdoClient.Default at the given slave number and axis so
            // that Run acts on that drive.
            var program = TestProgram.Connected(productCodes);
            PdoClient.Default.CurrentSlaveNumber = 0;
            PdoClient.Default.UpdateDevice(number, axis);
            return program;
        }

        [Fact]
        public void EnableDisableAndEmergencyStop()
        {
            using (ConnectedAxis(1, 0, 0x0281))
            {
                var pdo = PdoClient.Default;
                Assert.Equal(PdoActionResult.Success, Run(PdoAction.Enable));
                Assert.True(pdo.IsEnable());
                Assert.Equal(PdoActionResult.Success, Run(PdoAction.Disable));
                Assert.False(pdo.IsEnable());

                Run(PdoAction.Enable);
                Assert.Equal(PdoActionResult.Success, Run(PdoAction.EmergencyStop));
                // An emergency stop keeps the drive enabled with the stop flag set; only
                // DisableAfterEmergencyStop clears both.
                Assert.True(pdo.IsEnable() && pdo.IsEnmergencyStop());
                Assert.Equal(PdoActionResult.Success, Run(PdoAction.DisableAfterEmergencyStop));
                Assert.False(pdo.IsEnable() || pdo.IsEnmergencyStop());
            }

            // A drive that stays enabled fails the disable after its timeout.
            var enabled = new PdoState(1);
            // Statusword 0x0237 shows operation enabled on axis 0, and nothing updates the state
            // afterwards. The disable therefore never sees the drive leave that state and fails
            // after its 1000 calls.
            enabled.SetStatusWord(0, 0x0237);
            Assert.Equal(PdoActionResult.Fail, DoUntilIdle(new Rs232PdoStateMachine(1, 0, enabled) { Action = PdoAction.Disable }));
        }

        [Fact]
        public void ModeListHoldsTheSupportedModesAndSelectsTheDrivesMode()
        {
            using (var program = ConnectedAxis(1, 0, 0x0281))
            {
                // Mode 3 is Profile Velocity, which the mode list must then show as its current
                // entry.
                Run(PdoAction.ToggleMode, (sbyte)3);
                var viewModel = new ControlMotorViewModel { EnableCommand = new DelegateCommand(() => { }), EnmergencyStopCommand = new DelegateCommand(() => { }) };
                var controller = new ControlMotorController(viewModel, PdoClient.Default);
                controller.Initialize(program.Parent.DeviceManager.GetEvmeNexDevice());

                // A drive without homing.
                controller.UpdateDevice(1, 0, false, true, true, true);
                // With homing excluded the list holds three modes. CurrentModeIndex 1 matches the
                // drive's mode 3, and choosing index 2 makes the controller report PT.
                Assert.Equal(new[] { "PP模式", "PV模式", "PT模式" }, viewModel.MotionModes);
                Assert.Equal("PV模式", viewModel.MotionModes[viewModel.CurrentModeIndex]);
                viewModel.ResetMode(2);
                Assert.Equal(MotionSimulatorMode.PT, controller.GetUserInputMotionMode());
            }
        }

        [Fact]
        public void AValueChangedOnTheOtherAxisIsDownloadedToThatAxis()
        {
            using (var program = TestProgram.Connected(0x0283))
            {
                // Stopping the refresh loop keeps process data from changing the drive objects
                // between the writes and the read-backs below.
                PdoClient.Default.StopRefreshLoop();
                PdoClient.Default.CurrentSlaveNumber = 0;
                PdoClient.Default.UpdateDevice(1, 0);
                var devices = program.Parent.DeviceManager.GetEvmeNexDevice();
                // The simulator is created without running its constructor; the panels use it only
                // as the source of the value-changed event.
                var simulator = (MotionSimulatorController)RuntimeHelpers.GetUninitializedObject(typeof(MotionSimulatorController));
                // dynamic lets one loop call the same-named methods on two unrelated controller
                // types.
                var panels = new dynamic[]
                {
                    new PPController(new PPViewModel { SaveCommand = new DelegateCommand(() => { }) }, PdoClient.Default),
                    new PTController(new PTViewModel { SaveCommand = new DelegateCommand(() => { }) }, PdoClient.Default),
                };
                foreach (var panel in panels)
                {
                    panel.RegisterSlaveObjectDataChanged(simulator);
                    panel.Initialize(devices);
                    panel.UpdateDevice(1, (ushort)0, true);
                }

                // Another panel writes the second axis and tells the others.
                var device = devices[0];
                // 0x687F is the second axis's 0x607F. The event then names the axis-relative index
                // 0x607F with Axis 1, as another panel would announce it.
                device.WriteUInt32(0x687F, 0, 777);
                simulator.RaiseSlaveObjectValueChanged(this, new SlaveObjectValueChangedEventArgs { Axis = 1, Index = 0x607F, Value = BitConverter.GetBytes(777u) });
                device.WriteByte(0x687E, 0, 0xE0);
                simulator.RaiseSlaveObjectValueChanged(this, new SlaveObjectValueChangedEventArgs { Axis = 1, Index = 0x607E, Value = new byte[] { 0xE0 } });

                foreach (var panel in panels)
                {
                    // Both panels show axis 0, and after each Download the second axis's objects
                    // must still hold 777 and 0xE0.
                    panel.Download();
                    device.ReadUInt32(0x687F, 0, out uint limit);
                    device.ReadByte(0x687E, 0, out byte direction);
                    Assert.Equal((777u, (byte)0xE0), (limit, direction));
                }
            }
        }

        [Fact]
        public void RaisedFaultIsClearedByClearAlarm()
        {
            using (ConnectedAxis(1, 0, 0x0281))
            {
                var pdo = PdoClient.Default;
                // Raises a fault on slave 1, axis 0, in the simulator; the wait ends once the
                // fault reaches PdoClient through process data.
                SimulatedBus.standin_raise_fault(1, 0);
                TestProgram.WaitFor(() => pdo.IsFault());

                Assert.Equal(PdoActionResult.Success, Run(PdoAction.ClearAlarm));
                Assert.False(pdo.IsFault());
            }
        }

        [Fact]
        public void ModeChangeWaitsForTheDriveToEchoIt()
        {
            using (ConnectedAxis(1, 0, 0x0281))
            {
                Assert.Equal(PdoActionResult.Success, Run(PdoAction.ToggleMode, (sbyte)3));
                // Success means the drive echoed mode 3 in its mode display, not just that the
                // mode was sent.
                Assert.Equal(3, PdoClient.Default.ModesOfOperDispRx);
            }

            // A drive that never shows the mode fails the change after its timeout.
            var state = new PdoState(1);
            // A fresh PdoState never shows mode 2 in its display, so the change runs into its
            // timeout and fails.
            var machine = new Rs232PdoStateMachine(1, 0, state) { Action = PdoAction.ToggleMode, Argument = (sbyte)2 };
            Assert.Equal(PdoActionResult.Fail, DoUntilIdle(machine));
        }

        [Fact]
        public void ProfilePositionLocateReachesTheTarget()
        {
            using (ConnectedAxis(1, 0, 0x0281))
            {
                var pdo = PdoClient.Default;
                // Locate is run in mode 1, Profile Position, with a PPMode argument.
                Run(PdoAction.ToggleMode, (sbyte)1);
                Run(PdoAction.Enable);
                pdo.TargetPositionTx = 5000;

                // Run reports success once the move is started. Reaching 5000 is awaited
                // separately, because the motion goes on over further cycles.
                Assert.Equal(PdoActionResult.Success, Run(PdoAction.Locate, new PPMode()));
                TestProgram.WaitFor(() => pdo.ActualPositionRx == 5000 && pdo.IsArriveTarget());
            }
        }

        [Fact]
        public void HomingStartsAndFailsAfterItsTimeoutWhenTheDriveNeverAnswers()
        {
            using (ConnectedAxis(1, 0, 0x0281))
            {
                var pdo = PdoClient.Default;
                // Mode 6 is Homing.
                Run(PdoAction.ToggleMode, (sbyte)6);
                Run(PdoAction.Enable);

                Assert.Equal(PdoActionResult.Success, Run(PdoAction.BackToZero));
                // Homing counts as done when the commanded target is zero and the drive reports
                // the target reached.
                TestProgram.WaitFor(() => pdo.IsCommandTargetZero() && pdo.IsArriveTarget());
            }

            // Operation enabled, but neither the Rs232 start bit 15 nor a clear Gmd bit 12 comes.
            foreach (var statusword in new ushort[] { 0x0237, 0x1237 })
            {
                var state = new PdoState(1);
                // Both statuswords show operation enabled. 0x0237 lacks bit 15, so the Rs232
                // machine never sees homing start. 0x1237 keeps bit 12 set, so the Gmd machine
                // never sees it clear.
                state.SetStatusWord(0, statusword);
                // The statusword picks the machine type, so each machine gets the word it cannot
                // finish with.
                PdoStateMachine machine = statusword == 0x0237
                    ? new Rs232PdoStateMachine(1, 0, state)
                    : (PdoStateMachine)new GmdPdoStateMachine(1, 0, state);
                machine.Action = PdoAction.BackToZero;
                Assert.Equal(PdoActionResult.Fail, DoUntilIdle(machine));
            }
        }

        [Fact]
        public void SecondAxisIsSeededFromItsOwnObjects()
        {
            using (var program = TestProgram.Connected(0x0283))
            {
                // Without process data the drive keeps what the SDO writes put there.
                PdoClient.Default.StopRefreshLoop();
                var device = program.Parent.DeviceManager.SelectDevice(1);
                device.WriteInt32(0x687A, 0, 4321);
                // 0x687A and 0x6860 are the second axis's target position and mode of operation,
                // that is 0x607A and 0x6060 plus 0x800.
                device.WriteSByte(0x6860, 0, 3);

                PdoClient.Default.CurrentSlaveNumber = 0;
                // Selecting axis 1 seeds the transmit values from those objects, giving 4321 and
                // mode 3.
                PdoClient.Default.UpdateDevice(1, 1);
                Assert.Equal(4321, PdoClient.Default.TargetPositionTx);
                Assert.Equal(3, PdoClient.Default.ModesOfOperTx);
            }
        }

        [Fact]
        public void HomingTitlesShowTheAddressInHexAndUploadWritesNothingBack()
        {
            using (var program = TestProgram.Connected(0x0481))
            {
                var device = program.Parent.DeviceManager.SelectDevice(1);
                // Product 0x0481 is a Gmd drive in the shipped library; the homing object
                // controller is built for its axis 0.
                var objects = new HMFactory().CreateObjectController(device, 0);
                // The title shows index and subindex in hex with an h suffix, here 0x2030 subindex
                // 0x0A.
                Assert.Equal("力矩回零限制（2030-0Ah）：", HMObjectController.GetFullTitle(objects.GetLimitParameters()[0]));

                // The panel with its method list and method handler, as its constructor sets them up,
                // but without the function options, whose controller needs WPF's event manager.
                var controller = (HMController)RuntimeHelpers.GetUninitializedObject(typeof(HMController));
                var viewModel = new HMViewModel();
                viewModel.BackToZeroMethodList = (List<UserOption>)typeof(HMController)
                    .GetMethod("CreateBackToZeroList", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(controller, null);
                controller.ViewModel = viewModel;
                typeof(HMController).GetField("objController", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, objects);
                viewModel.HomeMethodParameter.PropertyChanged += (PropertyChangedEventHandler)Delegate.CreateDelegate(
                    typeof(PropertyChangedEventHandler), controller, "OnBackToZeroChanged");

                // A method the list lacks is shown as no selection and stays on the drive.
                device.WriteSByte(0x6098, 0, 31);
                // The method 31 written just above is not among the listed values. Subindex 1 of
                // 0x6099 feeds the first motion parameter.
                device.WriteUInt32(0x6099, 1, 1234);
                controller.Upload();
                // Upload shows the unlisted method as -1 and the parameter as text. With the
                // change handler attached, the drive still reads 31, so showing -1 writes nothing
                // back.
                Assert.Equal((-1, "1234"), (viewModel.HomeMethodParameter.Value, viewModel.MotionParameters[0].Value));
                device.ReadSByte(0x6098, 0, out sbyte method);
                Assert.Equal(31, method);
            }
        }

        [Fact]
        public void HomingMethodListComesFromTheShippedData()
        {
            // The private list builder runs on an uninitialized controller, so neither the
            // constructor nor any WPF setup is needed.
            var controller = RuntimeHelpers.GetUninitializedObject(typeof(HMController));
            var list = (List<UserOption>)typeof(HMController)
                .GetMethod("CreateBackToZeroList", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(controller, null);

            // 31 methods whose values run from 1 to 35; 31 itself is not among them, as the upload
            // test relies on.
            Assert.Equal(31, list.Count);
            Assert.Equal(1, list[0].Value);
            Assert.Equal("负限位开关和Z脉冲", list[0].Name);
            Assert.Equal(35, list[30].Value);
        }
    }
}
