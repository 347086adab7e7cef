using System.Linq;
using Evmenex.EtherCAT;
using Evmenex.EtherCAT.Models;
using Xunit;

namespace EvmenexEtherCAT.Tests
{
    public class DeviceLibraryTests
    {
        [Fact]
        public void ShippedEsiFileLoadsEveryDrive()
        {
            var manager = SlaveInformationManager.Default;
            manager.Reload();

            Assert.True(manager.ContainProductCode(0x0281));
            var info = manager.GetInfo(0x0281, new SlaveVersion(2, 4, 3));
            Assert.Equal("EtherCAT 伺服驱动器 ES1", info.Name);
            Assert.Equal("Servo", info.Group.Type);
            Assert.Equal("伺服驱动器", info.Group.Name);
            Assert.Equal(AppProtocol.Rs232, info.AppProtocol);
            Assert.Equal(244, info.FOEFrameLength);
            var controlword = info.ObjectDictionary[Operation.CreateIndex(0x6040, 0)];
            Assert.Equal("UINT", controlword.DataType);
            Assert.Equal(2, controlword.Length);
            Assert.Equal(2, manager.GetAxisCount(0x0283));
            Assert.Equal(AppProtocol.Gmd, manager.GetInfos().Single(s => s.ProductCode == 0x0481).AppProtocol);
        }
    }
}
