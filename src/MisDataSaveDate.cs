/*
 * Logs handler errors and reports and records alarms. Alarm_SaveFileLog4Error writes the failing
 * event as JSON followed by the exception. The alarm helpers read a station's active alarms into a
 * key-to-text table and send one alarm as an output line. SaveMesLog adds a row to MesLog.
 */
using System;
using System.Collections;
using System.Data;

using MesServerFunctions;
using MesServerWork;
using MyLog4Net;
using Newtonsoft.Json;

namespace MisDataSaveDate
{
    public static class FuntionMesRead
    {
        public static void Alarm_SaveFileLog4Error(string method, object e, string function, Exception ex)
        {
            // The event is serialized first, so the log shows the input that caused the failure,
            // followed by the full exception text.
            MyLogHelper.Error(function + "." + method, JsonConvert.SerializeObject(e) + Environment.NewLine + ex);
        }

        /// <summary>Fills the table with the station's active alarms, key -> text.</summary>
        public static void Alarm_InitAlarm_Send(string OpName, ref Hashtable alarms)
        {
            // A new table is assigned to the caller's variable, so a table the caller held before
            // is left unchanged.
            alarms = new Hashtable();
            foreach (DataRow row in Db.Query("SELECT AlarmKey, AlarmText FROM Alarm WHERE OpName = @op AND Active = 1", ("@op", OpName)).Rows)
            {
                alarms[row["AlarmKey"]] = row["AlarmText"];
            }
        }

        /// <summary>One alarm to the page: MES|Alarm|key|text.</summary>
        public static void Send_AlarmMsg(string key, string text)
        {
            SendMessage.AsyncSendMessage("MES|Alarm|" + key + "|" + text);
        }
    }
}

namespace MisDataSaveDate.Helper
{
    public enum MesLogType
    {
        Error,
    }

    public static class ApiLogHelper
    {
        public static void SaveMesLog(string OpName, string text, MesLogType type)
        {
            // The time is stored as DateTime.Now.ToString(), so its text format follows the
            // current culture.
            Db.Execute("INSERT INTO MesLog (OpName, LogType, Text, Time) VALUES (@op, @type, @text, @time)",
                ("@op", OpName), ("@type", type.ToString()), ("@text", text), ("@time", DateTime.Now.ToString()));
        }
    }
}
