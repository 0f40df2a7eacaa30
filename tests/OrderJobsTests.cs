/*
 * Walks an order through a station: type load from a PLC event or from the page, material scans,
 * the work check and the material check. Tests that need orders start from WithOrders("OP1053"),
 * after which TypeLoad gives the station serial SN-001, type 7 (DQ200) and order PO-1. There the
 * scans GB-1 and SH-1 are accepted and XX-1 is not. The expected strings show the exact order of
 * controller writes and page lines.
 */
using Xunit;

using static MesServer1053.Tests.Station;

namespace MesServer1053.Tests
{
    public class OrderJobsTests
    {

        static Station Scanned()
        {
            // Loads the type and scans one code of each needed material, so the current part has
            // every scan it needs.
            Station station = WithOrders("OP1053");
            station.Run(TypeLoad);
            station.Run("BarCode|Scan|OP1053|GB-1");
            station.Run("BarCode|Scan|OP1053|SH-1");
            return station;
        }

        [Fact]
        public void Type_load_from_the_controller_writes_stores_and_asks_for_materials()
        {
            Station station = WithOrders("OP1053");
            string output = station.Run(TypeLoad);
            string writes = "PLC write OP1053 tag 101 = 7\nPLC write OP1053 tag 102 = DQ200\nPLC write OP1053 tag 103 = SN-001\nPLC write OP1053 tag 104 = PO-1\n";
            // The block of four product data writes appears twice in the expected output, followed
            // by the page lines that ask for material scans.
            Assert.Equal("PLC write OP1053 tag 3 = False\n" + writes + writes +
                "MES|EngineTypeGetOverPLC|OP1053|1\nMES|RepairPartStatusPLC|OP1053|0\nMES|Notice|OP1053|请扫描物料！\nMES|1235|OP1053|1111\n", output);
            // The stored row joins EngineID, order, type id and the type-load flag into
            // SN-001|PO-1|7|1.
            Assert.Equal("SN-001|PO-1|7|1", station.Scalar("SELECT EngineID || '|' || 订单号_MES || '|' || 产品型号代码_MES || '|' || EngineTypeGetOverPLC FROM MIS_MOBY"));
        }

        [Fact]
        public void Type_load_from_the_page_allows_work_when_no_material_is_needed()
        {
            // No material rows are seeded for type 8, so the station is released at once: tags 2,
            // 3 and 44 are set True.
            Station station = new Station().Sql("INSERT INTO OrderSerial (OrderForm, SerialNumber, EngineTypeID, EngineType) VALUES ('PO-2', 'SN-101', 8, 'DQ380')");
            string output = station.Run("WEB|SelectOrderForm|OP1053|PO-2");
            Assert.EndsWith("PLC write OP1053 tag 2 = True\nPLC write OP1053 tag 3 = True\nPLC write OP1053 tag 44 = True\nMES|FixAllow|OP1053|1\nMES|1235|OP1053|1111\n", output);
            Assert.Equal(1L, station.Scalar("SELECT 允许工作 FROM MIS_MOBY"));
            // A new Station has no orders, so only tag 3 is written False and a notice is sent.
            Assert.Equal("PLC write OP1053 tag 3 = False\nMES|Notice|OP1053|【OP1053】没有待生产的订单！\n", new Station().Run("WEB|SelectOrderForm|OP1053|PO-2"));
        }

        [Fact]
        public void Barcode_scans_are_checked_and_the_last_one_releases_the_station()
        {
            Station station = WithOrders("OP1053");
            station.Run(TypeLoad);
            Assert.Equal("MES|Notice|OP1053|条码无效,请确认！\n", station.Run("BarCode|Scan|OP1053|XX-1"));
            Assert.StartsWith("MES|MaterialList|OP1053|1\n", station.Run("BarCode|Scan|OP1053|GB-1"));
            // A value joined with '&' produces no output at all.
            Assert.Equal("", station.Run("WEB|Barcode|OP1053|SH-1&SH-2"));
            // The last missing material releases the station: tag 66 and then tag 3 are written
            // True.
            Assert.Equal("MES|MaterialList|OP1053|1\nMES|24|OP1053|11\nPLC write OP1053 tag 66 = True\nPLC write OP1053 tag 3 = True\n",
                station.Run("WEB|Barcode|OP1053|SH-1"));
            // The two scans of SN-001 are booked with quantities that sum to 2.
            Assert.Equal(2L, station.Scalar("SELECT SUM(Qty) FROM MaterialScan WHERE SerialNumber = 'SN-001'"));
        }

        [Fact]
        public void Work_check_from_the_controller_product_data()
        {
            Assert.Equal("MES|Notice|OP1053|【OP1053】PLC传递机型为空！\n", new Station().Run("WEB|twoWork|OP1053|1"));
            // The three PLC events place the product data in tags 101 to 103 before the work check
            // reads them.
            string output = Scanned().Run(Plc("OP1053", 101, 7), Plc("OP1053", 102, "DQ200"), Plc("OP1053", 103, "SN-001"), "WEB|twoWork|OP1053|1");
            Assert.Contains("PLC write OP1053 tag 2 = True\nPLC write OP1053 tag 3 = True\nPLC write OP1053 tag 44 = True\nMES|FixAllow|OP1053|1\n", output);
        }

        [Fact]
        public void Material_verification_writes_the_result_to_tag_95()
        {
            Station station = WithOrders("OP1053");
            // Tag 201 holds the material type, 40 the scanned code and 103 the serial, and the
            // event on tag 65 starts the check; SH-9 passes and writes 1.
            string good = station.Run(Plc("OP1053", 201, 2), Plc("OP1053", 40, "SH-9"), Plc("OP1053", 103, "SN-001"), Plc("OP1053", 65, 1));
            Assert.Equal("PLC write OP1053 tag 95 = 1\n", good);
            string wrong = station.Run(Plc("OP1053", 201, 2), Plc("OP1053", 40, "GB-9"), Plc("OP1053", 103, "SN-001"), Plc("OP1053", 65, 1));
            // GB-9 fails the check, so 2 is written and an Error row that names the code goes to
            // MesLog.
            Assert.Equal("PLC write OP1053 tag 95 = 2\n", wrong);
            Assert.Contains("物料码:GB-9", (string)station.Scalar("SELECT Text FROM MesLog WHERE LogType = 'Error'"));
            Assert.Equal("PLC write OP1053 tag 95 = 0\n", station.Run(Plc("OP1053", 65, 0)));
            // Tags from the earlier runs stay set for OP1053, so only tag 201 changes here; the
            // non-numeric "x" makes the check write 2.
            Assert.Equal("PLC write OP1053 tag 95 = 2\n", station.Run(Plc("OP1053", 201, "x"), Plc("OP1053", 65, 1)));
        }
    }
}
