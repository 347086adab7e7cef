/*
 * Tests the connection page against the simulated EtherCAT bus. Each test builds a program through
 * TestProgram, most of them with slaves given by product code and numbered from 1 in that order.
 * After scanning, disconnecting or losing a slave, the tests check what Connect,
 * SlaveStatusManager.Default and the device manager report. SimulatedBus exposes a process-data
 * cycle counter and an online switch per slave, which the tests read or flip to watch the
 * background loops react.
 */
using System.Linq;
using Evmenex.EtherCAT;
using Evmenex.EtherCAT.Models;
using Xunit;

namespace EvmenexEtherCAT.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ScanConnectsTheSlavesAndWalksThemToOperational()
        {
            using (var program = TestProgram.Connected(0x0281, 0x0283))
            {
                var connect = program.Connect;
                // The simulator offers two adapters, the first holding the requested slaves and
                // the second empty; the scan test below relies on the empty one.
                Assert.Equal(new[] { "sim0 (simulated EtherCAT bus)", "sim1 (no slaves)" }, connect.Networks);
                Assert.True(connect.IsConnected);
                Assert.Equal(new[] { 1, 2 }, connect.Slaves.Select(s => s.Number));
                // Index 1 is slave number 2, the 0x0283 drive, whose device reports two axes
                // below.
                var slave = connect.Slaves[1];
                Assert.Equal("EtherCAT 双轴伺服驱动器 ES2", slave.Name);
                Assert.Equal(0x0283u, slave.PID);
                Assert.Equal("2-3-4", slave.Version.ToString());
                Assert.False(slave.Unknown);
                Assert.Equal(2, program.Parent.DeviceManager.SelectDevice(2).Info.AxisCount);

                // Taking the cycle count first and waiting until it has grown by more than ten
                // shows that the process-data loop is actually exchanging frames, not just
                // started.
                var cycles = SimulatedBus.standin_process_data_cycles();
                TestProgram.WaitFor(() => SimulatedBus.standin_process_data_cycles() > cycles + 10);
                TestProgram.WaitFor(() => SlaveStatusManager.Default.AllIsOp(true) && connect.Slaves.All(s => s.Online));
                Assert.True(SlaveStatusManager.Default.IsSlaveOnline(1));
                Assert.True(SlaveStatusManager.Default.IsSlaveOnline(2));
            }
        }

        [Fact]
        public void ScanOfAnAdapterWithoutSlavesFindsNothing()
        {
            var program = new TestProgram();
            program.Connect.RefreshNetwork();
            program.Connect.SelectedNetwork = program.Connect.Networks[1];

            // Networks[1] is the adapter without slaves, so scanning it returns an empty list
            // rather than failing.
            Assert.Empty(program.Connect.TryScanSlaveDevice(1, TestContext.Current.CancellationToken));
        }

        [Fact]
        public void DisconnectStopsTheLoopsAndClosesTheBus()
        {
            var program = TestProgram.Connected(0x0281);
            program.Connect.FreeNetworkNow();

            Assert.False(program.Connect.IsConnected);
            Assert.False(SlaveStatusManager.Default.IsRunning);
            // After FreeNetworkNow the slave's status reads 0. The unchanged cycle count across a
            // 50 ms pause shows that no process data is exchanged any more.
            Assert.Equal(0, Operation.GetSlaveStatus(1));
            var cycles = SimulatedBus.standin_process_data_cycles();
            System.Threading.Thread.Sleep(50);
            Assert.Equal(cycles, SimulatedBus.standin_process_data_cycles());
        }

        [Fact]
        public void SlaveDroppingOffIsReportedOfflineOnce()
        {
            using (var program = TestProgram.Connected(0x0281, 0x0281, 0x0283))
            {
                // Collects each slave number passed by SlaveOffline, so a second report of the
                // same drop would show up as a duplicate entry.
                var reported = new System.Collections.Generic.List<int>();
                program.Connect.SlaveOffline += (s, number) => reported.Add(number);
                TestProgram.WaitFor(() => program.Connect.Slaves.All(s => s.Online));

                // Takes slave 2 off the bus; Slaves[1] is that slave.
                SimulatedBus.standin_set_online(2, 0);
                TestProgram.WaitFor(() => !program.Connect.Slaves[1].Online);
                // The pause gives the status loop time to raise SlaveOffline again if it were
                // going to, before the list is checked for a single entry.
                System.Threading.Thread.Sleep(300);

                Assert.Equal(new[] { 2 }, reported);
                // One slave dropping clears IsConnected for the whole bus while slave 3 stays
                // online; switching slave 2 back on restores the connection.
                Assert.False(program.Connect.IsConnected);
                Assert.False(SlaveStatusManager.Default.IsSlaveOnline(2));
                Assert.True(SlaveStatusManager.Default.IsSlaveOnline(3));

                SimulatedBus.standin_set_online(2, 1);
                TestProgram.WaitFor(() => program.Connect.IsConnected);
            }
        }

        [Fact]
        public void SlaveOfAProductTheLibraryLacksIsMarkedForTheVersionCheck()
        {
            using (var program = TestProgram.Connected(0x0281, 0x0999))
            {
                var unknown = program.Connect.Slaves[1];
                Assert.True(unknown.Unknown);
                // A product code missing from the device library yields the Unknown flag and a
                // name built from the slave number. The known slave's version is still found in
                // the library.
                Assert.Equal("SLAVE2(不支持)", unknown.Name);
                Assert.Equal(0x0999u, unknown.PID);
                Assert.False(SlaveInformationManager.Default.ContainProductCode(unknown.PID));
                Assert.True(SlaveInformationManager.Default.ContainVersion(0x0281, program.Connect.Slaves[0].Version));
            }
        }

        [Fact]
        public void SdoValueWrittenReadsBackAndAFailedAccessGivesItsAbortCode()
        {
            using (var program = TestProgram.Connected(0x0281))
            {
                var device = program.Parent.DeviceManager.SelectDevice(1);
                Assert.True(device.WriteUInt32(0x6081, 0, 123456).Success);
                Assert.True(device.ReadUInt32(0x6081, 0, out uint value).Success);
                Assert.Equal(123456u, value);

                var missing = device.ReadInt32(0x2FFF, 0, out _);
                Assert.False(missing.Success);
                // A failed SDO access carries the CoE abort code, and GetErrorMessage appends that
                // code in hex in parentheses after its text. Writing the read-only statusword
                // 0x6041 gives 0x06010002 the same way.
                Assert.Equal(0x06020000, missing.ErrorCode);
                Assert.Equal("对象不存在(0x06020000)", missing.GetErrorMessage());

                var readOnly = device.WriteUInt16(0x6041, 0, 1);
                Assert.Equal("无法写入只读对象(0x06010002)", readOnly.GetErrorMessage());
            }
        }
    }
}
