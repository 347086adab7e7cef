/*
 * Tests the online object dictionary page against simulated 0x0281 drives. It covers uploading
 * drive values into cached SlaveData, editing and downloading rows with a read-back check, and
 * saving and restoring factory settings. It also covers comparing and copying between drives,
 * snapshot files written with BinaryFormatter, and the single-object tool. Runs report through
 * OperationProgressViewModel, whose progress reaches CloseThreshold when a run ends, and through
 * ObjectStatusViewModel, whose Objects list stays empty on a clean run. Private members are
 * reached through reflection where the page drives them from a dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Evmenex.EtherCAT;
using Evmenex.EtherCAT.Models;
using Evmenex.EtherCAT.ViewModels;
using Xunit;

namespace EvmenexEtherCAT.Tests
{
    public class ObjectDictionaryTests
    {
        /// <summary>
        /// The dictionary row of one object, as the grid shows it after the tree selects it.
        /// </summary>
        private static ObjectItemViewModel Row(OnlineObjectDictionaryViewModel od, int number, int index, int subIndex)
        {
            // Selects just the one object at index and subindex of the given slave, so Single
            // finds exactly one row.
            od.UpdateSlaveObjects(number, index, 1, subIndex, 1);
            return od.ObjectItems.Single();
        }

        private static ObjectStatusViewModel Upload(OnlineObjectDictionaryViewModel od, params int[] numbers)
        {
            var progress = new OperationProgressViewModel();
            var status = new ObjectStatusViewModel();
            od.Upload(progress, status, numbers);
            // Progress at CloseThreshold shows that the upload ran to its end.
            Assert.Equal(OperationProgressViewModel.CloseThreshold, progress.Progress);
            return status;
        }

        [Fact]
        public void UploadShowsTheDriveValuesAndDownloadWritesTheEditedOnes()
        {
            using (var program = TestProgram.Connected(0x0281))
            {
                var od = program.Parent.ObjectDictionaryVM;
                var device = program.Parent.DeviceManager.SelectDevice(1);
                // Written before the upload, so the row must show the drive's value rather than a
                // default.
                device.WriteUInt32(0x6081, 0, 777);

                Assert.Empty(Upload(od, 1).Objects);
                // A number without a drive shows no rows and leaves the list usable.
                od.UpdateSlaveObjects(9, new SlaveVersion());
                Assert.Empty(od.ObjectItems);
                var row = Row(od, 1, 0x6081, 0);
                Assert.Equal("777", row.ValueString);

                // Selected and modified are set along with the edit, as the grid does, so that
                // GetDownloadObject lists this row.
                row.EditValueString = "1234";
                row.IsSelected = true;
                row.IsModified = true;
                var download = new ObjectDownloadViewModel(od);
                od.GetDownloadObject(download);
                Assert.True(od.Download(download, new OperationProgressViewModel(), true));

                Assert.Equal(1, download.Success);
                Assert.Equal("成功", download.Objects.Single().Status);
                device.ReadUInt32(0x6081, 0, out uint value);
                Assert.Equal(1234u, value);
                // The row shows the downloaded value without another upload.
                Assert.Equal("1234", row.ValueString);
            }
        }

        [Fact]
        public void DownloadReportsAValueThatReadsBackDifferently()
        {
            using (var program = TestProgram.Connected(0x0281))
            {
                var od = program.Parent.ObjectDictionaryVM;
                // The process data overwrites the controlword between the write and the read-back.
                var row = Row(od, 1, 0x6040, 0);
                // The report shows the edit as 0xF. Process data writes the controlword back to 0
                // before the read-back, so the status names both values.
                row.EditValueString = "F";
                row.IsSelected = true;
                row.IsModified = true;
                var download = new ObjectDownloadViewModel(od);
                od.GetDownloadObject(download);
                od.Download(download, new OperationProgressViewModel(), true);

                Assert.Equal("回读参数值(0x0)与下发参数值(0xF)不一致", download.Objects.Single().Status);
            }
        }

        [Fact]
        public void SaveAndRestoreFactorySettingsOnTheDrive()
        {
            using (var program = TestProgram.Connected(0x0281))
            {
                var device = program.Parent.DeviceManager.SelectDevice(1);
                // No save has run on this connection yet, so the save check starts out false.
                Assert.False(device.IsSavedSuccessfully());
                // The save must succeed and be visible both through the device and through
                // Operation.
                Assert.True(device.SaveParameter(1000, CancellationToken.None));
                Assert.True(Operation.IsSaveParameterSuccess(1));

                device.WriteUInt32(0x6081, 0, 5);
                Assert.True(device.RestoreParameter());
                Assert.True(device.IsRestoredSuccessfully());
                device.ReadUInt32(0x6081, 0, out uint value);
                // 100000 is the simulated drive's factory value for 0x6081, restored over the 5
                // written just before.
                Assert.Equal(100000u, value);
            }
        }

        [Fact]
        public void FactoryRestoreOfADriveListWithAnUnknownDriveUploadsTheKnownOne()
        {
            using (var program = TestProgram.Connected(0x0281, 0x0999))
            {
                var od = program.Parent.ObjectDictionaryVM;
                var progress = new OperationProgressViewModel("恢复出厂");
                // RestoreDriver reports through the private progressVM field, so reflection sets
                // that field here.
                typeof(OnlineObjectDictionaryViewModel).GetField("progressVM", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(od, progress);
                program.Parent.DeviceManager.SelectDevice(1).WriteUInt32(0x6081, 0, 5);
                // Uploading first puts the written 5 into the cached data, so a later 100000 there
                // shows that the restore uploaded again.
                Upload(od, 1);

                // The worker that 恢复出厂 starts for the drives chosen in its dialog.
                typeof(OnlineObjectDictionaryViewModel).GetMethod("RestoreDriver", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(od, new object[] { program.Parent.DeviceManager.SelectDevices(new[] { 1, 2 }) });

                // With the unknown 0x0999 drive in the list, the run still reaches CloseThreshold,
                // and drive 1's cached 0x6081 holds the factory 100000.
                Assert.Equal(OperationProgressViewModel.CloseThreshold, progress.Progress);
                var row = Row(od, 1, 0x6081, 0);
                Assert.Equal(100000u, BitConverter.ToUInt32(row.Data.DataDictionary[Operation.CreateIndex(0x6081, 0)], 0));
            }
        }

        /// <summary>
        /// Serializable but not a snapshot type, so Deserialize must refuse a file holding it.
        /// </summary>
        [Serializable]
        private class Foreign
        {
            public int Value = 1;
        }

        [Fact]
        public void SnapshotFileReadsBackAndAForeignTypeIsRefused()
        {
            SlaveInformationManager.Default.Reload();
            var info = SlaveInformationManager.Default.GetInfo(0x0281, new SlaveVersion(2, 4, 3));
            var data = info.CreateData();
            data.Number = 1;
            // 0x2004 gets 321, and 0x1010 gets subindex 0 set to 1 and a nonzero subindex 1, so
            // the erase has something to clear.
            data.DataDictionary[Operation.CreateIndex(0x2004, 0)] = BitConverter.GetBytes(321);
            data.DataDictionary[Operation.CreateIndex(0x1010, 0)][0] = 1;
            data.DataDictionary[Operation.CreateIndex(0x1010, 1)] = BitConverter.GetBytes(0x65766173);
            var document = new SlaveDocument(1, new System.Collections.Generic.Dictionary<int, SlaveData> { { 1, data } });
            // The erase runs before saving; the read-back then shows 0x1010 subindex 1 as zero
            // while 0x2004 keeps 321.
            Operation.Erease1010_1011(document.Data);
            var path = Path.GetTempFileName();
            try
            {
                using (var stream = File.Create(path))
                    new BinaryFormatter().Serialize(stream, document);

                // Deserialize restores the product code, version and values of the one drive in
                // the file.
                var read = Operation.Deserialize(path);
                Assert.Equal(1, read.Count);
                Assert.Equal(0x0281u, read.Data[1].ProductCode);
                Assert.Equal(info.Version, read.Data[1].Version);
                Assert.Equal(321, BitConverter.ToInt32(read.Data[1].DataDictionary[Operation.CreateIndex(0x2004, 0)], 0));
                Assert.Equal(0, BitConverter.ToInt32(read.Data[1].DataDictionary[Operation.CreateIndex(0x1010, 1)], 0));

                using (var stream = File.Create(path))
                    new BinaryFormatter().Serialize(stream, new Foreign());
                // The second file holds a Foreign object, and Deserialize throws
                // SerializationException rather than returning it.
                Assert.Throws<SerializationException>(() => Operation.Deserialize(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void CompareListsTheDifferencesAndCopyRemovesThem()
        {
            using (var program = TestProgram.Connected(0x0281, 0x0281))
            {
                var od = program.Parent.ObjectDictionaryVM;
                // Drive 2 differs from drive 1 only in 0x2004, where drive 1 keeps 100.
                program.Parent.DeviceManager.SelectDevice(2).WriteInt32(0x2004, 0, 250);
                Upload(od, 1, 2);

                var compare = od.CompareVM;
                compare.InitializeVM();
                // Comparing two drives fills ObjectItems0 with one row per differing object:
                // Value0 from the first drive and Value1 from the second.
                compare.Compare(compare.Slaves[0], compare.Slaves[1]);
                var difference = compare.ObjectItems0.Single();
                Assert.Equal(0x2004, difference.Index);
                Assert.Equal("100", difference.Value0);
                Assert.Equal("250", difference.Value1);
                // The one-argument form fills ObjectItems1 instead, here with drive 2's 250 as
                // Value0.
                compare.Compare(compare.Slaves[1]);
                Assert.Equal("250", compare.ObjectItems1.Single().Value0);

                var copy = od.CopyVM;
                copy.InitializeVM();
                // SourceSlavesVM[1] is drive 2, and the target list then holds a single entry.
                copy.SelectedSource = copy.SourceSlavesVM[1];
                copy.TargetSlavesVM.Single().IsSelected = true;
                var status = new ObjectStatusViewModel();
                copy.Copy(new OperationProgressViewModel(), status);
                // An empty status means the copy wrote without errors. A fresh upload of drive 1
                // then shows no differences left.
                Assert.Empty(status.Objects);

                Upload(od, 1);
                compare.Compare(compare.Slaves[0], compare.Slaves[1]);
                Assert.Empty(compare.ObjectItems0);
            }
        }

        [Fact]
        public void ToolReadsAndWritesAnIndexGivenWithA0xPrefix()
        {
            using (var program = TestProgram.Connected(0x0281))
            {
                var tool = program.Parent.ObjectDictionaryToolVM;
                tool.SelectedSlave = program.Connect.Slaves[0];
                // Index and subindex are given as text with a 0x prefix and parsed as hex.
                tool.Index = "0x2004";
                tool.SubIndex = "0x00";
                tool.DataType = 5;
                tool.DecValue = "321";
                // Entering 321 in decimal updates the hex field: 321 = 0x141, that is 256 + 64 +
                // 1.
                Assert.Equal("0x141", tool.HexValue);

                tool.Write();
                Assert.Equal("成功", tool.Status);
                program.Parent.DeviceManager.SelectDevice(1).ReadInt32(0x2004, 0, out int value);
                Assert.Equal(321, value);

                tool.DecValue = "0";
                // DecValue is cleared first, so the 321 shown after Read must come from the drive.
                tool.Read();
                Assert.Equal("成功", tool.Status);
                Assert.Equal("321", tool.DecValue);
            }
        }
    }
}
