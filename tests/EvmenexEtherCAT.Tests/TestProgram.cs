using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Evmenex.EtherCAT.ViewModels;
using Xunit;

// The program's singletons (status manager, PDO client, simulated bus) are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvmenexEtherCAT.Tests
{
    /// <summary>
    /// The set-up functions of the driver stand-in (stubs/ecat_master_driver).
    /// </summary>
    internal static class SimulatedBus
    {
        [DllImport("ecat_master_driver.dll")]
        public static extern void standin_set_bus(int count, uint[] productCodes);

        [DllImport("ecat_master_driver.dll")]
        public static extern void standin_set_online(int number, int online);

        [DllImport("ecat_master_driver.dll")]
        public static extern long standin_process_data_cycles();

        [DllImport("ecat_master_driver.dll")]
        public static extern void standin_raise_fault(int number, int axis);
    }

    /// <summary>
    /// The program's view models as NetworkingObjectsViewModel joins them, without the motion
    /// simulator and auto tuning controllers, whose constructors need WPF.
    /// </summary>
    internal sealed class TestProgram : IDisposable
    {
        public TestProgram()
        {
            Parent = (NetworkingObjectsViewModel)RuntimeHelpers.GetUninitializedObject(typeof(NetworkingObjectsViewModel));
            typeof(NetworkingObjectsViewModel).GetField("_deviceManager", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(Parent, new DeviceManager());
            Parent.ConnectVM = new ConnectViewModel(Parent);
            Parent.ObjectDictionaryVM = new OnlineObjectDictionaryViewModel(Parent);
            Parent.ObjectDictionaryToolVM = new ObjectDictionaryToolViewModel(Parent.DeviceManager);
            Parent.FOEVM = new FOEViewModel(Parent);
            Connect.Disconnecting += (s, e) => { };
        }

        public NetworkingObjectsViewModel Parent { get; }

        public ConnectViewModel Connect => Parent.ConnectVM;

        /// <summary>
        /// Puts the given drives on the simulated bus and connects to them as the home page's
        /// Scan does.
        /// </summary>
        public static TestProgram Connected(params uint[] productCodes)
        {
            SimulatedBus.standin_set_bus(productCodes.Length, productCodes);
            var program = new TestProgram();
            program.Connect.RefreshNetwork();
            program.Connect.SelectedNetwork = program.Connect.Networks[0];
            program.Connect.Initialize(program.Connect.TryScanSlaveDevice(1));
            WaitFor(() => program.Connect.Slaves.All(s => s.Online));
            return program;
        }

        public void Dispose()
        {
            Connect.FreeNetworkNow();
        }

        /// <summary>
        /// Waits up to five seconds for a condition that the program's timers bring about.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 5000, "timed out");
                Thread.Sleep(10);
            }
        }
    }
}
