/*
 * Names the controller tag numbers and wraps reads and writes of controller tags by station name.
 * ReadPLC and WritePLC take the tag number first and pass it to Plc with the station first.
 * ReadBool and ReadInt convert whatever the tag holds, and the many Read_ and Write_ one-liners
 * fix the tag for each signal. A few helpers read the station table from the database or delete a
 * station's row in it.
 */
using System;
using System.Collections;
using System.Data;

using MesServerFunctions;
using Stubs;

namespace MesServerWork
{
    /// <summary>
    /// The station's controller tags, by tag type number. FunctionMES also uses the fixed
    /// numbers 14, 15, 40, 63, 65, 95 and 201 directly.
    /// </summary>
    public enum Tag
    {
        WorkStart = 2,
        FixAllow = 3,
        QualityData_Read_CF = 19,
        MesReadOver = 20,
        QualityMask = 22,
        RepairStatus = 30,
        PartLoad = 43,
        EngineTypeGetOver = 44,
        PartPalletGoOver = 45,
        MaterialVerifyOver = 66,
        EngineTypeID_MES = 101,
        EngineType_MES = 102,
        EngineID_MES = 103,
        OrderForm_MES = 104,
        PalletCode = 105,
        PalletInfo = 106,
        UpdatePalletOK = 107,
        RepairUpline_MES = 108,
        OnLineState = 110,
        IsAutoGetEngineID = 111,
        Normal = 112,
        UnNormal = 113,
        ResetDevice = 114,
    }

    public static class MIS_BASE
    {
        // Station -> product type id of the last type load, built from the station table.
        public static Hashtable hashtable_EngineGetOver_EngineTypeID;

        /// <summary>
        /// Plc.Read returns int 0 for a tag that has never been set, so unset tags read as 0, never
        /// null.
        /// </summary>
        public static object ReadPLC(int tagTypeID, string OpName)
        {
            return Plc.Read(OpName, tagTypeID);
        }

        public static void WritePLC(int tagTypeID, string OpName, object value)
        {
            Plc.Write(OpName, tagTypeID, value);
        }

        public static void Read_TagTypeID(int tagTypeID, string OpName, out string value)
        {
            // An unset tag gives the text "0".
            value = Convert.ToString(ReadPLC(tagTypeID, OpName));
        }

        static bool ReadBool(Tag tag, string OpName)
        {
            object value = ReadPLC((int)tag, OpName);
            // A bool is used as it is; anything else goes through Convert.ToInt32, so 1 or "1"
            // gives true and 0 or an unset tag gives false. A non-numeric string such as "abc"
            // throws FormatException to the caller.
            return value is bool flag ? flag : Convert.ToInt32(value) != 0;
        }

        static int ReadInt(Tag tag, string OpName)
        {
            // Uses the same conversion: "12" gives 12, true gives 1, and a non-numeric string
            // throws.
            return Convert.ToInt32(ReadPLC((int)tag, OpName));
        }

        static void Write(Tag tag, string OpName, object value)
        {
            WritePLC((int)tag, OpName, value);
        }

        /// <summary>
        /// Each reader fixes one tag and returns its value through an out parameter, as a bool or
        /// an int.
        /// </summary>
        public static void Read_WorkStart(string OpName, out bool value) { value = ReadBool(Tag.WorkStart, OpName); }
        public static void Read_FixAllow(string OpName, out bool value) { value = ReadBool(Tag.FixAllow, OpName); }
        public static void Read_PartLoad(string OpName, out bool value) { value = ReadBool(Tag.PartLoad, OpName); }
        public static void Read_EngineGetOver_PLC(string OpName, out bool value) { value = ReadBool(Tag.EngineTypeGetOver, OpName); }
        public static void Read_QualityData_Read_CF(string OpName, out bool value) { value = ReadBool(Tag.QualityData_Read_CF, OpName); }
        public static void Read_MesReadOver(string OpName, out bool value) { value = ReadBool(Tag.MesReadOver, OpName); }
        public static void Read_MaterialVerifyOver(string OpName, out bool value) { value = ReadBool(Tag.MaterialVerifyOver, OpName); }
        public static void Read_QualityMask(string OpName, out int value) { value = ReadInt(Tag.QualityMask, OpName); }
        public static void Read_RepairStatus_PLC(string OpName, out int value) { value = ReadInt(Tag.RepairStatus, OpName); }
        public static void Read_PartPalletGoOver(string OpName, out int value) { value = ReadInt(Tag.PartPalletGoOver, OpName); }

        /// <summary>
        /// The value is passed on with its own type, and Plc.Write prints it with ToString, so bool
        /// writes appear as "True" or "False".
        /// </summary>
        public static void Write_WorkStart(string OpName, bool value) { Write(Tag.WorkStart, OpName, value); }
        public static void Write_FixAllow(string OpName, bool value) { Write(Tag.FixAllow, OpName, value); }
        public static void Write_EngineTypeGetOver_PLC(string OpName, bool value) { Write(Tag.EngineTypeGetOver, OpName, value); }
        public static void Write_MaterialVerifyOver(string OpName, bool value) { Write(Tag.MaterialVerifyOver, OpName, value); }
        public static void Write_PartPalletGoOver(string OpName, int value) { Write(Tag.PartPalletGoOver, OpName, value); }
        public static void Write_EngineTypeID_MES(string OpName, int value) { Write(Tag.EngineTypeID_MES, OpName, value); }
        public static void Write_EngineType_MES(string OpName, string value) { Write(Tag.EngineType_MES, OpName, value); }
        public static void Write_EngineID_MES(string OpName, string value) { Write(Tag.EngineID_MES, OpName, value); }
        public static void Write_OrderForm_MES(string OpName, string value) { Write(Tag.OrderForm_MES, OpName, value); }
        public static void Write_OnLineState(string OpName, int value) { Write(Tag.OnLineState, OpName, value); }
        public static void Write_IsAutoGetEngineID(string OpName, int value) { Write(Tag.IsAutoGetEngineID, OpName, value); }
        public static void Write_RepairUpline_MES(string OpName, bool value) { Write(Tag.RepairUpline_MES, OpName, value); }
        public static void Write_PalletCode(string OpName, int value) { Write(Tag.PalletCode, OpName, value); }
        public static void Write_Normal(string OpName, int value) { Write(Tag.Normal, OpName, value); }
        public static void Write_UnNormal(string OpName, int value) { Write(Tag.UnNormal, OpName, value); }
        public static void Write_ResetDevice(string OpName, bool value) { Write(Tag.ResetDevice, OpName, value); }
        public static void Write_PalletInfo(string OpName, int value) { Write(Tag.PalletInfo, OpName, value); }
        public static void Write_UpdatePalletOK(string OpName, bool value) { Write(Tag.UpdatePalletOK, OpName, value); }

        /// <summary>Reads back the product data that the MES wrote to the controller at the type load.</summary>
        public static void GetEngineTypeFromPLC(string OpName, out int EngineTypeID, out string EngineType, out string EngineID, out int PartPallet_Code, out string OrderForm)
        {
            // Reads five tags in this order; the two int reads throw if their tag holds
            // non-numeric text, which leaves the later out values unset.
            EngineTypeID = ReadInt(Tag.EngineTypeID_MES, OpName);
            EngineType = Convert.ToString(ReadPLC((int)Tag.EngineType_MES, OpName));
            EngineID = Convert.ToString(ReadPLC((int)Tag.EngineID_MES, OpName));
            PartPallet_Code = ReadInt(Tag.PalletCode, OpName);
            OrderForm = Convert.ToString(ReadPLC((int)Tag.OrderForm_MES, OpName));
        }

        public static void InitHashtable_MesServerCode()
        {
            Hashtable typeIds = new Hashtable();
            // Later rows overwrite earlier ones with the same OpName, and a NULL column is stored
            // as DBNull.Value.
            foreach (DataRow row in Db.Query("SELECT OpName, 产品型号代码_MES FROM MIS_MOBY").Rows)
            {
                typeIds[row["OpName"]] = row["产品型号代码_MES"];
            }
            // The field is replaced only after the table is fully built, so readers see either the
            // old table or the complete new one.
            hashtable_EngineGetOver_EngineTypeID = typeIds;
        }

        public static void Write_ClearMesMoby(string OpName)
        {
            // Only the station's row in MIS_MOBY is deleted; no controller tag is written.
            Db.Execute("DELETE FROM MIS_MOBY WHERE OpName = @op", ("@op", OpName));
        }
    }
}
