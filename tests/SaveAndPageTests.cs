/*
 * Drives the station program end to end through Station. Each test seeds a database, feeds it
 * controller, scanner or page lines, and checks the exact text the program writes back, along with
 * the rows it leaves in WorkRecord and MaterialScan. Each Run call starts a new process on the
 * same database file. State between calls, such as whether work is allowed or which materials were
 * scanned, therefore travels only through that database.
 */
using Xunit;

using static MesServer1053.Tests.Station;

namespace MesServer1053.Tests
{
    public class SaveAndPageTests
    {
        /// <summary>
        /// Controller event with tag 19 and value 1, which is the part save request; unlike
        /// TypeLoad it carries no TagValueUp.
        /// </summary>
        const string Save = "PLC|Event|OP1053|{\"OpName\":\"OP1053\",\"TagTypeCodeID\":19,\"TagValue\":1}";

        [Fact]
        public void Part_save_completes_the_serial_and_the_next_type_load_moves_on()
        {
            Station station = WithOrders("OP1053");
            station.Run(TypeLoad);
            station.Run("BarCode|Scan|OP1053|GB-1");
            station.Run("BarCode|Scan|OP1053|SH-1");
            // This second type load comes after both type 7 materials, GB and SH, are scanned, and
            // it is what allows work; without the scans the save is refused, as the next test
            // shows.
            Assert.Contains("MES|FixAllow|OP1053|1", station.Run(TypeLoad));
            Assert.Equal("MES|MesRead|OP1053|0\nMES|MesRead|OP1053|1\nMES|ActuallyCount|OP1053|1\nMES|MesReadOver|OP1053|1\n" +
                "MES|WorkStart|OP1053|0\nMES|EngineTypeGetOverPLC|OP1053|0\nMES|PartLoad|OP1053|0\nMES|MesRead|OP1053|0\nMES|MesReadOver|OP1053|0\nMES|FixAllow|OP1053|0\n" +
                "MES|Notice|OP1053|【OP1053】工件数据保存完成!\n", station.Run(Save));
            // SN-001 is the first serial of PO-1, type 7, and it is finished with quantity 1.
            Assert.Equal("SN-001|7|1", station.Scalar("SELECT SerialNumber || '|' || EngineTypeID || '|' || Qty FROM WorkRecord WHERE EndTime IS NOT NULL"));
            // One row per scanned barcode, GB-1 and SH-1, each of quantity 1, sums to 2.
            Assert.Equal(2L, station.Scalar("SELECT SUM(Qty) FROM MaterialScan"));
            // With SN-001 finished, the next load hands out SN-002 of the same order.
            Assert.Contains("tag 103 = SN-002", station.Run(TypeLoad));
        }

        [Fact]
        public void Part_save_is_refused_before_work_is_allowed()
        {
            Station station = WithOrders("OP1053");
            station.Run(TypeLoad);
            // Only the MesRead pair is sent, with no FixAllow or WorkStart, and a notice takes the
            // place of the save.
            Assert.Equal("MES|MesRead|OP1053|0\nMES|MesRead|OP1053|1\nMES|Notice|OP1053|【OP1053】请先开始订单生产后再进行保存，当前未允许工作!\n", station.Run(Save));
            Assert.Equal(0L, station.Scalar("SELECT COUNT(*) FROM WorkRecord"));
        }

        [Fact]
        public void Part_save_from_the_page()
        {
            // PO-2 is type 8, which has no StationMaterial rows, so the page can save without any
            // scans.
            Station station = new Station().Sql("INSERT INTO OrderSerial (OrderForm, SerialNumber, EngineTypeID, EngineType) VALUES ('PO-2', 'SN-101', 8, 'DQ380')");
            station.Run("WEB|SelectOrderForm|OP1053|PO-2");
            Assert.EndsWith("MES|Notice|OP1053|【OP1053】工件数据保存完成!\n", station.Run("WEB|outLineOpNameWorkOver|OP1053|x"));
            Assert.Equal(1L, station.Scalar("SELECT COUNT(*) FROM WorkRecord WHERE Qty = 1"));
        }

        [Fact]
        public void Page_catch_up_on_a_fresh_station()
        {
            // A database with no orders yields only these three lines, with no serial, material or
            // alarm lines.
            Assert.Equal("MES|checkWorkOverIsShow|OP1053|0\nMES|PlcStatus|OP1053|0\nMES|315|OP1053|111\n", new Station().Run("WEB|IniSingalToWeb|OP1053|1"));
        }

        [Fact]
        public void Page_catch_up_after_a_type_load_sends_row_materials_and_the_station_alarms()
        {
            Station station = WithOrders("OP1053").Sql("INSERT INTO Alarm (OpName, AlarmKey, AlarmText) VALUES " +
                "('OP1053', 'OP1053-E01', '急停按下'), ('OP1053', 'OP1053-E02', '气压低'), ('OP2000', 'OP2000-E01', '其他工位')");
            station.Run(TypeLoad);
            station.Run("BarCode|Scan|OP1053|GB-1");
            // Both lines go to one process in this order, so the catch-up request follows the tag
            // 44 event (TagValueUp "0") within the same run.
            string output = station.Run(Plc("OP1053", 44, 1, "0"), "WEB|IniSingalToWeb|OP1053|1");
            Assert.Contains("MES|EngineTypeGetOverPLC|OP1053|1\n", output);
            Assert.Contains("MES|变速器序列号_MES|OP1053|SN-001\n", output);
            // Each material line gives type, code and scanned barcode; SH was never scanned, so
            // its barcode is empty.
            Assert.Contains("MES|Material|OP1053|1,GB,GB-1\nMES|Material|OP1053|2,SH,\n", output);
            Assert.Contains("MES|Alarm|OP1053-E01|急停按下\n", output);
            Assert.Contains("MES|Alarm|OP1053-E02|气压低\n", output);
            // The OP2000 alarm belongs to another station and must not appear.
            Assert.DoesNotContain("OP2000", output);
        }
    }
}
