/*
 * Sends messages to the station page as lines on standard output. SendInfomation builds
 * MES|Command|OpName|value, so the value goes last even though it is the second parameter. Every
 * SendMessageFun call ends in SendMessage.AsyncSendMessage. The Show and List methods read the
 * database and send one line per column or per material row.
 */
using System;
using System.Data;

using MesServerFunctions;
using MisDataFunDll;

namespace MesServerWork
{
    /// <summary>
    /// The station page channel: each message is one line on standard output,
    /// MES|Command|OpName|Value. SendMessageFun's calls go through SendMessage.
    /// </summary>
    public static class SendMessageFun
    {
        public static void SendInfomation(string Command, string value, string OpName)
        {
            // Example: SendInfomation("Material", "1,GB,GB-1", "OP1053") sends
            // MES|Material|OP1053|1,GB,GB-1.
            AsyncSendMessage("MES|" + Command + "|" + OpName + "|" + value);
        }

        public static void SendMessage(string Command, string value, string OpName)
        {
            SendInfomation(Command, value, OpName);
        }

        public static void AsyncSendMessage(string message)
        {
            // The class name is written out in full because, inside SendMessageFun, the plain name
            // SendMessage would refer to its own method.
            MesServerWork.SendMessage.AsyncSendMessage(message);
        }

        public static void AsyncSendMessage_Notice(string OpName, string text, string sender)
        {
            MesServerWork.SendMessage.AsyncSendMessage_Notice(OpName, text, sender);
        }
    }

    public static class SendMessage
    {
        public static void AsyncSendMessage(string message)
        {
            Console.WriteLine(message);
        }

        public static void AsyncSendMessage_Notice(string OpName, string text, string sender = "misServer")
        {
            AsyncSendMessage("MES|Notice|" + OpName + "|" + text);
        }

        /// <summary>The station's row of the station table, a line a column.</summary>
        public static void ShowMoby_FirstOpName(string OpName)
        {
            // Sends nothing when the station has no row; NULL cells are sent as empty text.
            foreach (DataRow row in MisDataFun.GetMobyTableByOpName(OpName).Rows)
            {
                foreach (DataColumn column in row.Table.Columns)
                {
                    SendMessageFun.SendInfomation(column.ColumnName, Convert.ToString(row[column]), OpName);
                }
            }
        }

        /// <summary>The current part's needed materials: type,code,scan (empty when not scanned).</summary>
        public static void MaterialList_FirstOpName(string OpName)
        {
            // The LEFT JOIN keeps every needed material: those without a scan for the current
            // serial get an empty barcode.
            DataTable materials = Db.Query(
                "SELECT m.MaterialType, m.MaterialCode, IFNULL(c.Barcode, '') AS Barcode FROM MIS_MOBY s " +
                "JOIN StationMaterial m ON m.OpName = s.OpName AND m.EngineTypeID = s.产品型号代码_MES " +
                "LEFT JOIN MaterialScan c ON c.OpName = s.OpName AND c.SerialNumber = s.变速器序列号_MES AND c.MaterialType = m.MaterialType " +
                "WHERE s.OpName = @op ORDER BY m.MaterialType", ("@op", OpName));
            foreach (DataRow row in materials.Rows)
            {
                SendMessageFun.SendInfomation("Material", row["MaterialType"] + "," + row["MaterialCode"] + "," + row["Barcode"], OpName);
            }
        }

        /// <summary>The station's completed count for its current order.</summary>
        public static void SendActuallyCount(string OpName, int value)
        {
            // Only work records whose order matches the station's current order are counted; with
            // no station row the count is 0.
            object count = Db.Scalar(
                "SELECT COUNT(*) FROM WorkRecord w JOIN MIS_MOBY s ON s.OpName = w.OpName AND s.订单号_MES = w.OrderForm WHERE w.OpName = @op",
                ("@op", OpName));
            SendMessageFun.SendInfomation("ActuallyCount", Convert.ToString(count), OpName);
        }
    }
}
