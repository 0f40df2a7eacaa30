using System;
using System.Collections.Generic;
using System.Data;

using MesServerFunctions;
using MesServerWork;

namespace MisDataFunDll
{
    /// <summary>The station table (MIS_MOBY), orders, materials and work records.</summary>
    public static class MisDataFun
    {
        public enum MobyTagType
        {
            FixAllow, WorkStart, WorkStartIn, EngineTypeID, EngineType, EngineID, OrderForm,
            EngineTypeID_MES, EngineType_MES, EngineID_MES, OrderForm_MES, MesRead, MesReadOver,
            EngineTypeGetOverPLC, PartLoad,
        }

        /// <summary>Head|Command|OpName|Value: at most four fields, the last keeps any further '|'.</summary>
        public static List<string> GetCmdStringList(string recData)
        {
            return new List<string>(recData.Split('|', 4));
        }

        static string Column(MobyTagType type)
        {
            switch (type)
            {
                case MobyTagType.FixAllow: return "允许工作";
                case MobyTagType.EngineTypeID_MES: return "产品型号代码_MES";
                case MobyTagType.EngineType_MES: return "发动机型号_MES";
                case MobyTagType.EngineID_MES: return "变速器序列号_MES";
                case MobyTagType.OrderForm_MES: return "订单号_MES";
                default: return type.ToString();
            }
        }

        public static void OpName_MIS_MOBY_Insert(string OpName, MobyTagType type, string value)
        {
            string column = Column(type);
            Db.Execute("INSERT INTO MIS_MOBY (OpName, " + column + ") VALUES (@op, @value) " +
                "ON CONFLICT (OpName) DO UPDATE SET " + column + " = excluded." + column,
                ("@op", OpName), ("@value", value));
        }

        public static void MobySendWebAndSaveData(string OpName, MobyTagType type, string value)
        {
            OpName_MIS_MOBY_Insert(OpName, type, value);
            SendMessageFun.SendInfomation(type.ToString(), value, OpName);
        }

        public static DataTable GetMobyTableByOpName(string OpName)
        {
            return Db.Query("SELECT * FROM MIS_MOBY WHERE OpName = @op", ("@op", OpName));
        }

        /// <summary>
        /// The first serial, in entry order, of the given order (any order when empty) that this
        /// station has not completed. None: flag 2 with the reason in errMsg.
        /// </summary>
        public static void GetEngineType_Order(string OpName, string orderform, ref int EngineTypeID, ref string EngineType, ref string EngineID, ref string OrderForm, ref int flag, ref int extraValue1, ref int extraValue2, ref int extraValue3, ref string errMsg)
        {
            DataTable serials = Db.Query(
                "SELECT SerialNumber, OrderForm, EngineTypeID, EngineType FROM OrderSerial o " +
                "WHERE (@order = '' OR o.OrderForm = @order) " +
                "AND NOT EXISTS (SELECT 1 FROM WorkRecord w WHERE w.OpName = @op AND w.SerialNumber = o.SerialNumber) " +
                "ORDER BY o.Id LIMIT 1", ("@op", OpName), ("@order", orderform ?? ""));
            if (serials.Rows.Count == 0)
            {
                flag = 2;
                errMsg = string.IsNullOrEmpty(orderform) ? "没有待生产的订单！" : "订单" + orderform + "没有待生产的产品！";
                return;
            }
            DataRow row = serials.Rows[0];
            EngineTypeID = Convert.ToInt32(row["EngineTypeID"]);
            EngineType = row["EngineType"].ToString();
            EngineID = row["SerialNumber"].ToString();
            OrderForm = row["OrderForm"].ToString();
            flag = 1;
        }

        public static void MesServer_Process_EngineTypeOverBQ(string OpName)
        {
            MobySendWebAndSaveData(OpName, MobyTagType.EngineTypeGetOverPLC, "1");
        }

        /// <summary>
        /// A scan is valid when the station's current part needs a material whose code it begins
        /// with; it is stored for the part, replacing an earlier scan of that material type.
        /// </summary>
        public static void PartMaterial_DM_Update(string OpName, string code, ref bool checkOk)
        {
            checkOk = Db.Execute(
                "INSERT OR REPLACE INTO MaterialScan (OpName, SerialNumber, MaterialType, Barcode) " +
                "SELECT s.OpName, s.变速器序列号_MES, m.MaterialType, @code FROM MIS_MOBY s " +
                "JOIN StationMaterial m ON m.OpName = s.OpName AND m.EngineTypeID = s.产品型号代码_MES " +
                "WHERE s.OpName = @op AND s.变速器序列号_MES <> '' AND substr(@code, 1, length(m.MaterialCode)) = m.MaterialCode LIMIT 1",
                ("@op", OpName), ("@code", code)) > 0;
        }

        /// <summary>1 when a part is loaded and every material it needs here has a scan; else 0.</summary>
        public static void MesServer_Judge_IsCanWork(string OpName, ref int judgeOK)
        {
            object ready = Db.Scalar(
                "SELECT COUNT(*) FROM MIS_MOBY s WHERE s.OpName = @op AND s.变速器序列号_MES <> '' " +
                "AND NOT EXISTS (SELECT 1 FROM StationMaterial m WHERE m.OpName = s.OpName AND m.EngineTypeID = s.产品型号代码_MES " +
                "AND NOT EXISTS (SELECT 1 FROM MaterialScan c WHERE c.OpName = s.OpName AND c.SerialNumber = s.变速器序列号_MES AND c.MaterialType = m.MaterialType))",
                ("@op", OpName));
            judgeOK = Convert.ToInt32(ready) > 0 ? 1 : 0;
        }

        /// <summary>Books the current part's scans that are not booked yet with the quantity.</summary>
        public static void Material_Insert(string OpName, int qty)
        {
            Db.Execute(
                "UPDATE MaterialScan SET Qty = @qty WHERE Qty = 0 AND OpName = @op " +
                "AND SerialNumber = (SELECT 变速器序列号_MES FROM MIS_MOBY WHERE OpName = @op)",
                ("@op", OpName), ("@qty", qty));
        }

        /// <summary>One row, column result: 1 when the product's type needs that material type here and the code begins with its code.</summary>
        public static DataTable XD_MaterialsVerify(string OpName, string EngineID, string code, int materialType)
        {
            return Db.Query(
                "SELECT COUNT(*) > 0 AS result FROM StationMaterial m JOIN OrderSerial o ON o.EngineTypeID = m.EngineTypeID " +
                "WHERE o.SerialNumber = @id AND m.OpName = @op AND m.MaterialType = @type AND substr(@code, 1, length(m.MaterialCode)) = m.MaterialCode",
                ("@op", OpName), ("@id", EngineID), ("@code", code), ("@type", materialType));
        }

        public static void WorkOrderOpWorkOver(string OpName, string SerialNumber, string OrderForm)
        {
            Db.Execute("INSERT INTO WorkRecord (OpName, SerialNumber, OrderForm) VALUES (@op, @sn, @order)",
                ("@op", OpName), ("@sn", SerialNumber), ("@order", OrderForm));
        }

        /// <summary>Records the finished work of the station's current part.</summary>
        public static void WorkStartInsert(string OpName, int qty)
        {
            Db.Execute(
                "UPDATE WorkRecord SET EngineTypeID = s.产品型号代码_MES, EngineType = s.发动机型号_MES, StartTime = s.WorkStartIn, EndTime = @now, Qty = @qty " +
                "FROM MIS_MOBY s WHERE s.OpName = @op AND WorkRecord.OpName = s.OpName AND WorkRecord.SerialNumber = s.变速器序列号_MES AND WorkRecord.EndTime IS NULL",
                ("@op", OpName), ("@qty", qty), ("@now", DateTime.Now.ToString()));
        }
    }
}
