/*
 * Tests firmware download over FoE against the simulated bus in two ways. One path goes through
 * the firmware page view model: select the slave, switch it to Boot, download, then wait for
 * FOEComplete. The other uses Operation's direct calls with an unmanaged packet counter. Firmware
 * files are temporary files whose first four bytes carry the password the simulated drive checks.
 * Packages are written byte by byte in the CPF layout the page reads, and every temporary file is
 * deleted in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Evmenex.EtherCAT;
using Evmenex.EtherCAT.ViewModels;
using Xunit;

namespace EvmenexEtherCAT.Tests
{
    public class FirmwareUpdateTests
    {
        /// <summary>
        /// The password the simulated drive accepts; a file or page password of any other value
        /// makes the download fail.
        /// </summary>
        private const uint Password = 0x1234ABCD;

        /// <summary>
        /// A firmware file for the simulated drives: its password, then the image.
        /// </summary>
        private static string FirmwareFile(int size)
        {
            var path = Path.Combine(Path.GetTempPath(), "fw" + Guid.NewGuid().ToString("N") + ".efw");
            var bytes = new byte[size];
            // BitConverter writes the password in the machine's byte order; the rest of the image
            // stays zero.
            BitConverter.GetBytes(Password).CopyTo(bytes, 0);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// Selects slave 1 on the firmware page, walks it to Boot with the page's state button and
        /// downloads the file with the password, as the download button does.
        /// </summary>
        private static FOESlaveViewModel UpdateOnTheFirmwarePage(uint password)
        {
            using (var program = TestProgram.Connected(0x0281))
            {
                var foe = program.Parent.FOEVM;
                var slave = foe.Slaves.Single();
                // Status code 8 is the EtherCAT Operational state. The page's boot check is false
                // there and turns true only once the slave has reached Boot.
                TestProgram.WaitFor(() => slave.StatusCode == 8);
                slave.IsSelected = true;
                Assert.False(foe.CheckSlaveBoot());

                foe.BootSlave();
                Assert.Equal("切换状态成功!", slave.DownloadStatus);
                TestProgram.WaitFor(() => foe.CheckSlaveBoot());

                var path = FirmwareFile(1000);
                try
                {
                    using (var done = new ManualResetEventSlim())
                    {
                        foe.FOEComplete += (s, e) => done.Set();
                        foe.FirmwarePath = path;
                        foe.Password = password;
                        foe.Update(path);
                        Assert.True(done.Wait(10000));
                    }
                    // A finished download leaves the bus disconnected. The slave view model is
                    // returned after the program is disposed, so its status text can still be
                    // read.
                    Assert.False(program.Connect.IsConnected);
                    return slave;
                }
                finally
                {
                    File.Delete(path);
                }
            }
        }

        [Fact]
        public void FirmwarePageUpdatesASlaveInBootAndReportsAWrongPassword()
        {
            Assert.StartsWith("下载用时", UpdateOnTheFirmwarePage(Password).DownloadStatus);
            // Each call connects afresh, so the second run, with the password plus one, does not
            // depend on the first.
            Assert.Equal("FoE错误: 0x8002, 文件密码错误。", UpdateOnTheFirmwarePage(Password + 1).DownloadStatus);
        }

        [Fact]
        public void FoeDownloadCountsItsPacketsAndNeedsBoot()
        {
            using (TestProgram.Connected(0x0281))
            {
                var path = FirmwareFile(1000);
                // Two bytes of unmanaged memory that the download counts its packets into.
                // AllocHGlobal does not zero memory, so the counter is cleared before use.
                var counter = Marshal.AllocHGlobal(2);
                try
                {
                    Marshal.WriteInt16(counter, 0);
                    var refused = Operation.UpdateFoe(1, path, Path.GetFileName(path), Password, counter);
                    // In Operational the drive refuses the download with abort code 0x8008; once
                    // BootSlave has moved it to Boot, the same call succeeds.
                    Assert.Equal(0x8008, refused.abort_code);

                    Assert.True(Operation.BootSlave(1));
                    var done = Operation.UpdateFoe(1, path, Path.GetFileName(path), Password, counter);
                    Assert.True(done.wkc > 0 && done.abort_code == 0);
                    // 1000 bytes in packets of the 244-byte FoE frame less 12 bytes of header.
                    Assert.Equal(5, Marshal.ReadInt16(counter));
                }
                finally
                {
                    Marshal.FreeHGlobal(counter);
                    File.Delete(path);
                }
            }
        }

        [Fact]
        public void PackageListsItsFirmwaresAndSavesOneOut()
        {
            var package = Path.Combine(Path.GetTempPath(), "pkg" + Guid.NewGuid().ToString("N") + ".cpf");
            using (var writer = new BinaryWriter(File.Create(package)))
            {
                // Layout read by the package loader: "CPF1", then the entry count as uint. Each
                // entry follows as the name length in characters (ushort), the UTF-16 name, a
                // double, the image length (int) and the image bytes.
                writer.Write(Encoding.ASCII.GetBytes("CPF1"));
                writer.Write(2u);
                foreach (var (name, image) in new[] { ("驱动固件.bin", new byte[] { 1, 2, 3 }), ("FPGA.bin", new byte[] { 4, 5 }) })
                {
                    // name.Length counts characters, so the UTF-16 name that follows takes twice
                    // as many bytes, e.g. 16 bytes for the 8-character FPGA.bin.
                    writer.Write((ushort)name.Length);
                    writer.Write(Encoding.Unicode.GetBytes(name));
                    writer.Write(1.5);
                    writer.Write(image.Length);
                    writer.Write(image);
                }
            }
            var saved = string.Empty;
            try
            {
                var foe = new TestProgram().Parent.FOEVM;
                foe.FirmwarePath = package;
                // LoadCpf is private, so reflection calls it the way the page does once a package
                // is chosen.
                typeof(FOEViewModel).GetMethod("LoadCpf", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(foe, new object[] { package });

                var firmwares = foe.GetFirmwares();
                // Names are listed without their .bin extension, and each is valued by its
                // position in the package.
                Assert.Equal(new[] { "驱动固件", "FPGA" }, firmwares.Select(f => f.Name));
                Assert.Equal(new[] { 0, 1 }, firmwares.Select(f => f.Value));
                // GetFirmware(1) writes the second image, bytes 4 and 5, to a file named FPGA.123,
                // which finally deletes.
                saved = foe.GetFirmware(1);
                Assert.Equal("FPGA.123", Path.GetFileName(saved));
                Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(saved));
            }
            finally
            {
                File.Delete(package);
                File.Delete(saved);
            }
        }
    }
}
