/*
 * Runs lines through a Station and compares the text it prints, checking the controller tag writes
 * and page messages produced by WEB commands and PLC events. Station.Run returns the printed lines
 * joined with "\n", Sql seeds database rows, Scalar reads them back and Errors holds what went to
 * standard error. Plc(station, tag, value) builds a PLC event line for the given station and tag.
 */
using Xunit;

using static MesServer1053.Tests.Station;

namespace MesServer1053.Tests
{
    public class ControllerJobsTests
    {
        [Theory]
        [InlineData("twoWorkSkip|1", "tag 66 = True")]
        [InlineData("FixAllow|1", "tag 3 = False\nPLC write {0} tag 3 = True")]
        [InlineData("IsAutoGetEngineID|1", "tag 111 = 1")]
        [InlineData("RepairUplineMES|1", "tag 108 = True")]
        [InlineData("WritePartPalletCode|12", "tag 105 = 12")]
        [InlineData("Normal|1", "tag 112 = 1\nPLC write {0} tag 113 = 0")]
        [InlineData("UnNormal|1", "tag 112 = 0\nPLC write {0} tag 113 = 1")]
        [InlineData("ResetDevice|1", "tag 114 = True\nPLC write {0} tag 114 = False")]
        [InlineData("IsNeedRepaire|1", "tag 106 = 3\nPLC write {0} tag 107 = True")]
        [InlineData("IsNeedRepaire|0", "tag 107 = True\nPLC write {0} tag 66 = True")]
        [InlineData("PartPalletGoOver|1", "tag 45 = 0")]
        public void Web_command_writes_the_controller_tags(string commandAndValue, string writes)
        {
            // Each case gets its own station name from the hash of its data. Plc's tag memory is
            // static and shared across runs in the process, so tags set by one case would
            // otherwise be seen by the next.
            string OpName = "OPW" + commandAndValue.GetHashCode();
            // Example: "Normal|1" becomes "WEB|Normal|OPW<hash>|1".
            string output = new Station().Run("WEB|" + commandAndValue.Replace("|", "|" + OpName + "|"));
            // Every expectation starts with a controller write; {0} places the station name in any
            // later write lines, so "Normal|1" expects tag 112 = 1 and then tag 113 = 0.
            Assert.Equal("PLC write " + OpName + " " + string.Format(writes, OpName) + "\n", output);
        }

        [Fact]
        public void Pallet_done_is_written_back_as_the_controller_holds_it()
        {
            // Tag 45 is set to 1 by the PLC event first, and the page's value "x" plays no part:
            // the 1 the controller holds is written back. An unset tag gives 0, as in the theory
            // case above.
            string output = new Station().Run(Plc("OPP", 45, 1), "WEB|PartPalletGoOver|OPP|x");
            Assert.Equal("PLC write OPP tag 45 = 1\n", output);
        }

        [Fact]
        public void Online_state_accepts_up_to_2_and_drops_other_values()
        {
            // Of the four values, 3 and "abc" write nothing and send nothing, so the output is the
            // two writes and two notices for 2 and 0.
            string output = new Station().Run("WEB|OnLineState|OPL|2", "WEB|OnLineState|OPL|3", "WEB|OnLineState|OPL|abc", "WEB|OnLineState|OPL|0");
            Assert.Contains("PLC write OPL tag 110 = 2\n", output);
            Assert.Contains("MES|Notice|OPL|屏蔽MES！\n", output);
            Assert.Contains("PLC write OPL tag 110 = 0\n", output);
            Assert.Contains("MES|Notice|OPL|启用MES！\n", output);
            Assert.DoesNotContain("= 3", output);
            Assert.Equal(4, output.Trim().Split("\n").Length);
        }

        [Fact]
        public void Heartbeat_is_echoed_to_tag_15()
        {
            // The value set on tag 14 is written unchanged to tag 15.
            Assert.Equal("PLC write OPH tag 15 = 41\n", new Station().Run(Plc("OPH", 14, 41)));
        }

        [Fact]
        public void Plc_status_is_1_when_the_tag_reads_true_or_1()
        {
            Station station = new Station();
            Assert.Equal("MES|PlcStatus|OPS|1\n", station.Run(Plc("OPS", 63, 1)));
            // The same Station is used twice; false reads as 0, just as the int 0 would.
            Assert.Equal("MES|PlcStatus|OPS|0\n", station.Run(Plc("OPS", 63, false)));
        }

        [Fact]
        public void Quality_mask_reports_the_controller_mask()
        {
            Station station = new Station();
            // The first run relies on tag 22 never having been set for OPQ, so it reads 0; the
            // second run sets tag 22 before the event on tag 21.
            Assert.Equal("MES|QualityMask|OPQ|0\n", station.Run(Plc("OPQ", 21, 1)));
            Assert.Equal("MES|QualityMask|OPQ|1\n", station.Run(Plc("OPQ", 22, 1), Plc("OPQ", 21, 1)));
        }

        [Fact]
        public void Part_load_clears_the_cycle_flags()
        {
            // Both flags start at 1; the sum of 0 below shows that both were cleared in the
            // database as well as reported.
            Station station = new Station().Sql("INSERT INTO MIS_MOBY (OpName, 允许工作, MesRead) VALUES ('OPA', 1, 1)");
            string output = station.Run(Plc("OPA", 43, 1));
            Assert.Equal("MES|WorkStart|OPA|0\nMES|EngineTypeGetOverPLC|OPA|0\nMES|PartLoad|OPA|0\nMES|MesRead|OPA|0\nMES|MesReadOver|OPA|0\nMES|FixAllow|OPA|0\n", output);
            Assert.Equal(0L, station.Scalar("SELECT 允许工作 + MesRead FROM MIS_MOBY WHERE OpName = 'OPA'"));
        }

        [Theory]
        [InlineData("Reset")]
        [InlineData("SetMoby")]
        [InlineData("Reset_Engine")]
        public void Station_reset_clears_the_row_and_pulses_device_reset(string command)
        {
            Station station = new Station().Sql("INSERT INTO MIS_MOBY (OpName, 允许工作) VALUES ('OPR', 1)");
            string output = station.Run("WEB|" + command + "|OPR|1");
            // All three commands give the same output and leave MIS_MOBY empty, and tag 114 is
            // written True and then False.
            Assert.Equal("MES|5123|OPR|1111\nPLC write OPR tag 114 = True\nPLC write OPR tag 114 = False\n", output);
            Assert.Equal(0L, station.Scalar("SELECT COUNT(*) FROM MIS_MOBY"));
        }

        [Fact]
        public void A_bad_line_is_reported_and_the_next_one_runs()
        {
            Station station = new Station();
            // "WEB|Normal" has too few fields and goes to standard error, and handling continues
            // with the next line. The five-field line keeps "a|b" as its value and writes nothing,
            // so only the UnNormal writes appear.
            string output = station.Run("WEB|Normal", "WEB|Normal|OPB|a|b", "WEB|UnNormal|OPB|1");
            Assert.Contains("Line not handled: WEB|Normal", station.Errors);
            Assert.Equal("PLC write OPB tag 112 = 0\nPLC write OPB tag 113 = 1\n", output);
        }
    }
}
