/*
 * Tests the device library. The shared SlaveInformationManager.Default is reloaded from the
 * shipped ESI file and queried by product code and version. Operation.LoadSlave parses a
 * hand-written device description into a SlaveInformation, which is then added to the manager.
 * Each test reloads the manager first, because another test may have added to the shared instance.
 */
using System.Linq;
using System.Xml;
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
            // Version 2.4.3 is the one asked for here. Its FoE frame length of 244 bytes sets the
            // packet size that the firmware tests count with.
            var info = manager.GetInfo(0x0281, new SlaveVersion(2, 4, 3));
            Assert.Equal("EtherCAT 伺服驱动器 ES1", info.Name);
            Assert.Equal("Servo", info.Group.Type);
            Assert.Equal("伺服驱动器", info.Group.Name);
            Assert.Equal(AppProtocol.Rs232, info.AppProtocol);
            Assert.Equal(244, info.FOEFrameLength);
            var controlword = info.ObjectDictionary[Operation.CreateIndex(0x6040, 0)];
            Assert.Equal("UINT", controlword.DataType);
            // Length is in bytes, so the UINT controlword is two.
            Assert.Equal(2, controlword.Length);
            Assert.Equal(2, manager.GetAxisCount(0x0283));
            Assert.Equal(AppProtocol.Gmd, manager.GetInfos().Single(s => s.ProductCode == 0x0481).AppProtocol);
        }

        [Fact]
        public void ADescriptionAddedOrWithAnUnhandledTypeIsStillKnown()
        {
            var document = new XmlDocument();
            document.LoadXml(
                "<Device><Type ProductCode=\"#x0777\">R1</Type><Profile><Dictionary><DataTypes/><Objects>" +
                "<Object><Index>#x2000</Index><Name>Real</Name><Type>REAL</Type><BitSize>32</BitSize>" +
                "<Info><DefaultValue>1.5</DefaultValue></Info><Flags><Access>rw</Access></Flags></Object>" +
                "<Object><Index>#x2001</Index><Name>Dint</Name><Type>DINT</Type><BitSize>32</BitSize>" +
                "<Info><DefaultValue>7</DefaultValue></Info><Flags><Access>rw</Access></Flags></Object>" +
                "</Objects></Dictionary></Profile></Device>");
            var info = new SlaveInformation();

            // The first object has type REAL, which the test name counts as unhandled. The load
            // still returns true and keeps the DINT object's default as text.
            Assert.True(Operation.LoadSlave(info, document.DocumentElement, (id, version) => true));
            Assert.Equal("7", info.ObjectDictionary[Operation.CreateIndex(0x2001, 0)].Default);

            var manager = SlaveInformationManager.Default;
            manager.Reload();
            try
            {
                manager.Add(info);
                Assert.True(manager.ContainProductCode(0x0777));
                // The description carries no version, yet the added product is found under version
                // 2.0.0.
                Assert.True(manager.Contain(0x0777, new SlaveVersion(2, 0, 0)));
            }
            finally
            {
                // Reloading in finally drops the added product, so later tests see only the
                // shipped library even when an assertion above failed.
                manager.Reload();
            }
        }
    }
}
