using System.Linq;
using Evmenex.EtherCAT.Models;
using Evmenex.EtherCAT.ViewModels;
using Xunit;

namespace EvmenexEtherCAT.Tests
{
    public class OfflineLibraryTests
    {
        [Fact]
        public void RowsShownFollowTheirDrivesAfterDeleteAndInsert()
        {
            SlaveInformationManager.Default.Reload();
            var library = new OfflineObjectDictionaryViewModel();
            var dialog = library.DeviceEditVM;
            // The drives are picked from the dialog's list under the 低压伺服驱动器 series.
            dialog.SeriesIndex = 4;
            var servos = dialog.SlavesVM.Where(dialog.Filter).ToList();
            void Place(uint pid)
            {
                dialog.SelectedSlave = servos.First(s => s.PID == pid);
                dialog.AddSlave();
            }
            // Clicks every tree node as the view does and checks the rows it shows.
            void AssertRows(params uint[] pids)
            {
                Assert.Equal(pids.Length, library.SlaveNavigation.Count);
                for (int i = 0; i < pids.Length; i++)
                {
                    var node = library.SlaveNavigation[i].Item;
                    library.UpdateSlaveObjects(node.Number, node.Index, node.Count, 0, 0);
                    Assert.NotEmpty(library.ObjectItems);
                    Assert.All(library.ObjectItems, row => Assert.Equal((pids[i], i + 1), (row.Data.ProductCode, row.Data.Number)));
                }
            }

            dialog.IsAdd = true;
            foreach (var pid in new uint[] { 0x0281, 0x0283, 0x0281, 0x0481 })
                Place(pid);
            // A number without a drive shows no rows and leaves the list usable.
            library.UpdateSlaveObjects(9, new SlaveVersion());
            Assert.Empty(library.ObjectItems);
            AssertRows(0x0281, 0x0283, 0x0281, 0x0481);

            library.RemoveNode(library.SlaveNavigation[1]);
            AssertRows(0x0281, 0x0281, 0x0481);

            // 插入 on node 1 puts the new drive after it.
            dialog.IsAdd = false;
            dialog.InsertNumber = 1;
            Place(0x0481);
            AssertRows(0x0281, 0x0481, 0x0281, 0x0481);
        }
    }
}
