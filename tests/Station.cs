/*
 * Gives each test its own database file in the temp folder and seeds it through the static Db
 * calls. It then runs the program's assembly with that file as its argument, feeding lines on
 * standard input and returning everything written to standard output. Small helpers build
 * controller event lines and seed two orders with their station materials.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

using MesServerFunctions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MesServer1053.Tests
{
    /// <summary>A fresh database, and lines typed into the program's own start (Program.Main).</summary>
    public class Station
    {
        /// <summary>
        /// A new GUID per instance keeps every station's database apart, while every Sql, Scalar
        /// and Run of one instance shares the file.
        /// </summary>
        readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        /// <summary>
        /// Standard error of the latest Run, kept for inspecting failures.
        /// </summary>
        public string Errors { get; private set; }

        public Station Sql(string sql)
        {
            // Db is reached through static calls, so this station's file is opened before each use
            // rather than once.
            Db.Open(file);
            Db.Execute(sql);
            // Returning the station lets seeding chain onto the constructor, as WithOrders does.
            return this;
        }

        public object Scalar(string sql)
        {
            Db.Open(file);
            return Db.Scalar(sql);
        }

        public string Run(params string[] lines)
        {
            // Output is decoded as UTF-8 so the Chinese notices compare exactly, and input is
            // written without a byte order mark so the first line starts with its own text.
            ProcessStartInfo start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardInputEncoding = new UTF8Encoding(false),
            };
            start.ArgumentList.Add(typeof(Program).Assembly.Location);
            start.ArgumentList.Add(file);
            using (Process program = Process.Start(start))
            {
                // Standard error drains in the background while standard output is read, so
                // neither pipe can fill and stall the child.
                Task<string> errors = program.StandardError.ReadToEndAsync();
                program.StandardInput.Write(string.Join("\n", lines) + "\n");
                // Closing input marks the end of the lines, letting the program finish so that
                // reading output can end.
                program.StandardInput.Close();
                string output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                Errors = errors.Result;
                return output;
            }
        }

        /// <summary>The controller's type load request for OP1053 (tag 44, TagValueUp 6).</summary>
        public const string TypeLoad = "PLC|Event|OP1053|{\"OpName\":\"OP1053\",\"TagTypeCodeID\":44,\"TagValue\":1,\"TagValueUp\":6}";

        /// <summary>
        /// For example, Plc("OP1053", 44, 1, "0") gives
        /// PLC|Event|OP1053|{"OpName":"OP1053","TagTypeCodeID":44,"TagValue":1,"TagValueUp":"0"},
        /// where TagValueUp is a JSON string, unlike the number in TypeLoad.
        /// </summary>
        public static string Plc(string OpName, int tag, object value, string valueUp = null)
        {
            return "PLC|Event|" + OpName + "|" + Newtonsoft.Json.JsonConvert.SerializeObject(
                new { OpName, TagTypeCodeID = tag, TagValue = value, TagValueUp = valueUp });
        }

        /// <summary>Two orders: PO-1 of type 7 (needs materials GB and SH at OP1053), PO-2 of type 8 (none).</summary>
        public static Station WithOrders(string OpName)
        {
            // The station name is placed straight into the SQL text, so both type 7 materials
            // belong to that station.
            return new Station().Sql(
                "INSERT INTO OrderSerial (OrderForm, SerialNumber, EngineTypeID, EngineType) VALUES " +
                "('PO-1', 'SN-001', 7, 'DQ200'), ('PO-1', 'SN-002', 7, 'DQ200'), ('PO-2', 'SN-101', 8, 'DQ380');" +
                "INSERT INTO StationMaterial (OpName, EngineTypeID, MaterialType, MaterialCode) VALUES " +
                "('" + OpName + "', 7, 1, 'GB'), ('" + OpName + "', 7, 2, 'SH');");
        }
    }
}
