/*
 * Dispatches pipe-separated messages from a barcode source, the web page and the PLC to station
 * handlers. FunWork splits the incoming text and uses the first field to choose the source. For
 * PLC messages it deserializes the fourth field into a CustomeEvetnArgs, maps boolean text to "0"
 * or "1", and routes on TagTypeCodeID. Most handlers are queued on the thread pool, so the lock
 * only serializes parsing and dispatch, and handlers for the same station can overlap. Handlers
 * read and write PLC tags through MIS_BASE, store and push tag values through MisDataFun, and
 * notify the page through SendMessageFun and SendMessage. A cycle runs from engine type selection,
 * through material scanning or verification, which may set FixAllow, to MesRead, which saves the
 * workpiece and clears the cycle flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading;

using MesServerWork;
using MisDataFunDll;

using Newtonsoft.Json;

using DeviceDriver_BasicData;
using MyLog4Net;
using MisDataSaveDate.Helper;

namespace MesServerFunctions
{
    public partial class Db
    {
    }

    /// <summary>
    /// Receives each raw message in FunWork and runs the matching handler, mostly on pool threads,
    /// with the station name (OpName) carried in CustomeEvetnArgs.
    /// </summary>
    public class FunctionMES
    {
        /// <summary>
        /// Per-instance lock object, so FunWork calls are serialized only when they go through the
        /// same FunctionMES instance.
        /// </summary>
        object lockFunWork = new object();
        /// <summary>
        /// Expects at least four fields: source, command, station name and value. With fewer, the
        /// list indexing throws inside the lock, and the exception reaches the caller because
        /// nothing here catches it.
        /// </summary>
        public void FunWork(string recData)
        {
            lock (lockFunWork)
            {
                List<string> recDataList = MisDataFun.GetCmdStringList(recData);
                string strHead = recDataList[0];
                string Command = recDataList[1];
                string OpName = recDataList[2];
                string TagValue = recDataList[3];
                CustomeEvetnArgs e = new CustomeEvetnArgs();
                // Sources other than "BarCode", "WEB" and "PLC" fall through with nothing done.
                switch (strHead)
                {
                    // The value is the scanned code; Barcode validates it later on a pool thread.
                    case "BarCode":
                        e.OpName = OpName;
                        e.TagValue = TagValue;
                        fun_Barcode(e);
                        break;

                    // Command and value are rejoined with "|" so WebSubmit can split them again.
                    // For example, command "OnLineState" with value "2" becomes "OnLineState|2",
                    // while a value that itself contains "|" yields three parts and WebSubmit
                    // drops it.
                    case "WEB":
                        e.OpName = OpName;
                        e.TagValue = Command + "|" + TagValue;
                        fun_WebSubmit(e);
                        break;

                    case "PLC":
                        // The fourth field is JSON for a whole CustomeEvetnArgs that replaces e,
                        // so the station name used by handlers comes from the JSON, not from the
                        // third message field (only case "63" uses that field).
                        e = JsonConvert.DeserializeObject<CustomeEvetnArgs>(TagValue);
                        string tagvalue = "";
                        // Boolean tags can arrive as "True" or "False". Lowercasing maps them to
                        // "1" or "0" so handlers can use Convert.ToInt32; any other value passes
                        // through as its string, e.g. "17" stays "17".
                        switch (e.TagValue.ToString().ToLower())
                        {
                            case "false":
                                tagvalue = "0";
                                break;
                            case "true":
                                tagvalue = "1";
                                break;
                            default:
                                tagvalue = e.TagValue.ToString();
                                break;
                        }
                        e.TagValue = tagvalue;
                        // Tag type codes that are not listed here are ignored without any notice.
                        switch (e.TagTypeCodeID.ToString())
                        {
                            case "2":
                                fun_WorkStart(e);
                                break;
                            case "19":
                                fun_MesRead(e);
                                break;
                            case "20":
                                fun_MesReadOver(e);
                                break;
                            case "43":
                                // PartLoad is called directly rather than queued, so it runs
                                // inside the lock, and its 500 ms sleep holds back every other
                                // message waiting on this instance.
                                PartLoad(e);
                                break;
                            case "44":
                                fun_EngineTypeGetOverPLC(e);
                                break;
                            case "51":
                                fun_ConfirmOkGo(e);
                                break;
                            case "8":
                                fun_FalseGo(e);
                                break;
                            case "21":
                                fun_IsOk(e);
                                break;
                            case "14":
                                fun_HeartBeatMIS(e);
                                break;
                            case "49":
                                fun_Handshake(e);
                                break;
                            case "38":
                                UpdateWait_NUM_PLC(e);
                                break;
                            case "63":
                                string plcstatus;
                                // The status is read from the controller, not taken from the
                                // received value; "true" and "1" report status 1.
                                MIS_BASE.Read_TagTypeID(63, OpName, out plcstatus);
                                if (plcstatus.ToLower() != "true" && plcstatus.ToLower() != "1")
                                {
                                    SendMessageFun.SendInfomation("PlcStatus", "0", OpName);
                                }
                                else
                                {
                                    SendMessageFun.SendInfomation("PlcStatus", "1", OpName);
                                }
                                break;
                            
                            // Material verification is queued; its pass or fail answer goes back
                            // to the PLC on tag 95.
                            case "65":
                                fun_MaterialsVerify(e);
                                break;
                               
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Queues Barcode and returns at once; errors surface only through Barcode's own catch.
        /// WebSubmit's "Barcode" command also comes here.
        /// </summary>
        public void fun_Barcode(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(Barcode), e);
        }

        /// <summary>
        /// Queues the engine-type handler, which acts only when TagValueUp is "6"; the web command
        /// "SelectOrderForm" sets that value before calling it directly.
        /// </summary>
        public void fun_EngineTypeGetOverPLC(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(EngineTypeGetOver_PLC), e);
        }

        public void fun_ConfirmOkGo(CustomeEvetnArgs e )
        {
        }
        public void fun_FalseGo(CustomeEvetnArgs e)
        {
        }

        /// <summary>
        /// Queues the save-and-clear handler for PLC code 19; MesRead acts only when the value is
        /// 1.
        /// </summary>
        public void fun_MesRead(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(MesRead), e);
        }
        /// <summary>
        /// Queues material verification for PLC code 65.
        /// </summary>
        public void fun_MaterialsVerify(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(MaterialsVerify), e);
        }
        public void fun_MesReadOver(CustomeEvetnArgs e)
        {
        }

        /// <summary>
        /// Queues WorkStart for PLC code 2.
        /// </summary>
        public void fun_WorkStart(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(WorkStart), e);
        }

        /// <summary>
        /// Queues WebSubmit with the rejoined "Command|value" text built in FunWork.
        /// </summary>
        public void fun_WebSubmit(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(WebSubmit), e);
        }

        /// <summary>
        /// Queues IsOk, which pushes the normalized quality mask to the page.
        /// </summary>
        public void fun_IsOk(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(IsOk), e);
        }

        /// <summary>
        /// Queues HeartBeat, which echoes the received value to PLC tag 15.
        /// </summary>
        public void fun_HeartBeatMIS(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(HeartBeat), e);
        }

        public void fun_Handshake(CustomeEvetnArgs e)
        {
        }

        public void fun_MesSaveNowData(CustomeEvetnArgs e)
        {
        }
        #region  //业务函数

        //机型通知完成 业务函数
        private void EngineTypeGetOver_PLC_Work(string OpName,int EngineTypeID,string EngineType,string EngineID,int PartPallet_Code,string OrderForm)
        {
            // Finishes an engine type change. It validates the type, reports repair status to the
            // page, then either sets WorkStart, FixAllow and EngineTypeGetOver on the PLC or asks
            // for a material scan. Both callers pass values they read just before.
            int judgeOK = 0;
            int repairStatus = 0;

            // An id of 0 or less, or an empty engine id or type, is logged and announced, and the
            // method returns before any PLC write or page update.
            if (EngineTypeID <= 0 || EngineID.Length==0 || EngineType.Length==0)
            {
                string strErrorDetails = "【" + OpName + "】PLC传递机型为空！";
                MyLogHelper.Error("EngineTypeGetOver", strErrorDetails);
                SendMessageFun.AsyncSendMessage_Notice(OpName, strErrorDetails, "misServer");
                return;
            }

            MisDataFun.MesServer_Process_EngineTypeOverBQ(OpName);

            //发送返修状态到网页
            MIS_BASE.Read_RepairStatus_PLC(OpName, out repairStatus);
            // The repair status goes to the page as its integer text, e.g. 2 becomes "2", whatever
            // the later judgment says.
            SendMessageFun.SendInfomation("RepairPartStatusPLC", Convert.ToString(repairStatus), OpName);

            // The station may start only when judgeOK comes back as 1; any other value, including
            // the untouched 0, leads to the scan prompt.
            MisDataFun.MesServer_Judge_IsCanWork(OpName,ref judgeOK);

            if (judgeOK == 1)
            {
                // The three PLC flags are written before FixAllow "1" is stored and pushed, so the
                // page learns of it only after the controller has it.
                MIS_BASE.Write_WorkStart(OpName,true);
                MIS_BASE.Write_FixAllow(OpName,true);
                MIS_BASE.Write_EngineTypeGetOver_PLC(OpName,true);
                MisDataFun.MobySendWebAndSaveData(OpName,MisDataFun.MobyTagType.FixAllow, "1");
            }
            else
            {
                SendMessageFun.AsyncSendMessage_Notice(OpName, "请扫描物料！", "misServer");
            }

            // Sent on both branches, so it also follows the scan prompt.
            SendMessageFun.SendMessage("1235", "1111",OpName);


        }

        private void EngineTypeGetOver_PLC_Work_two(string OpName)
        {
            // Reads the engine type, id, pallet code and order back from the PLC and reruns the
            // completion with them; the web command "twoWork" triggers it.
            int EngineTypeID;
            int PartPallet_Code;
            string EngineType;
            string EngineID;
            string OrderForm;
            MIS_BASE.GetEngineTypeFromPLC(OpName, out EngineTypeID, out EngineType, out EngineID, out PartPallet_Code,out OrderForm);


            EngineTypeGetOver_PLC_Work(OpName, EngineTypeID, EngineType, EngineID, PartPallet_Code,OrderForm);
        }

        private void EngineTypeGetOver_PLC_Work_Skip(string OpName)
        {
            // Marks material verification done on the PLC without any scan; the web command
            // "twoWorkSkip" triggers it.
            MIS_BASE.Write_MaterialVerifyOver(OpName,true);

        }
       

        private void IsNeedRepaire_OK(string OpName)
        {
        }

        //修改等待数量到PLC
        private void UpdateWait_NUM_PLC(object e)
        {
        }

        #endregion

        //条码
        public void Barcode(object e)
        {
            // Runs on a pool thread. A code that fails validation stops with a notice. A valid
            // code refreshes the material list; then, if the station may work, the material is
            // recorded and MaterialVerifyOver and FixAllow are set.
            try
            {
                CustomeEvetnArgs e1 = (CustomeEvetnArgs)e;
                string OpName = e1.OpName;
                string TagValue = Convert.ToString(e1.TagValue);
                bool checkOk = false;

                // checkOk returns true only when the code is accepted; false ends the method with
                // the notice below.
                MisDataFun.PartMaterial_DM_Update(OpName, TagValue,ref checkOk);
                if (checkOk==false)
                {
                    SendMessageFun.AsyncSendMessage_Notice(OpName, "条码无效,请确认！", "misServer");
                    return;
                }

                SendMessageFun.SendInfomation("MaterialList", "1", OpName);

                int judgeOK = 0;
                MisDataFun.MesServer_Judge_IsCanWork(OpName, ref judgeOK);

                // Both rejections send the same notice, so the page cannot tell an unknown code
                // from a station that is not yet allowed to work.
                if (judgeOK == 1)
                {

                    // The material record is saved before the PLC flags are set, so FixAllow never
                    // precedes the stored data.
                    MisDataFun.Material_Insert(OpName, 1);

                    SendMessageFun.SendMessage("24", "11", OpName);

                    MIS_BASE.Write_MaterialVerifyOver(OpName,true);
                    MIS_BASE.Write_FixAllow(OpName,true);
                }
                else
                {
                    SendMessageFun.AsyncSendMessage_Notice(OpName, "条码无效,请确认！", "misServer");
                    return;
                }


            }
            catch (Exception ex)
            {
                // Failures are logged with the original argument, and the exception text goes to
                // the page as a notice.
                MisDataSaveDate.FuntionMesRead.Alarm_SaveFileLog4Error(System.Reflection.MethodBase.GetCurrentMethod().Name, e, "Fun1053", ex);
                SendMessageFun.AsyncSendMessage_Notice(((CustomeEvetnArgs)e).OpName, "【" + ((CustomeEvetnArgs)e).OpName + "】条码处理失败：" + ex.Message, "misServer");
            }
        }

        //机型切换到页面处理
        private void EngineTypeGetOver_PLC(object e)
        {
            // Runs only when TagValueUp is "6". It clears FixAllow, fetches the engine type for
            // the order, writes it to the PLC and the moby table, and then finishes through
            // EngineTypeGetOver_PLC_Work.
            try
            {
                CustomeEvetnArgs e1 = (CustomeEvetnArgs)e;
                string OpName = e1.OpName;
                // A missing TagValueUp throws here and lands in the catch, which only logs.
                if (e1.TagValueUp.ToString() == "6")
                {
                    // FixAllow is cleared first so the controller cannot proceed while the type is
                    // being changed.
                    MIS_BASE.Write_FixAllow(OpName, false);
                    string orderform = "";      
                    int EngineTypeID=0;
                    string EngineType = null;
                    string EngineID = null;
                    string OrderForm = null;
                    int flag_code = 0;
                    int extraValue1 = 0;
                    int extraValue2 = 0;
                    int extraValue3 = 0;
                    string errMsg = null;
                    // The order form passed in is empty; the results come back through the ref
                    // parameters, together with a flag code and an error text.
                    MisDataFun.GetEngineType_Order(OpName, orderform,ref EngineTypeID,ref EngineType,ref EngineID,ref OrderForm,ref flag_code,ref extraValue1,ref extraValue2,ref extraValue3,ref errMsg);
                    // Flag code 2 means the lookup failed: errMsg is logged and announced, and
                    // nothing is written.
                    if (flag_code == 2)
                    {
                        string strErrorDetails = "【" + OpName + "】"+errMsg;
                        SendMessage.AsyncSendMessage_Notice(OpName, strErrorDetails);
                        MyLogHelper.Error("PartLoad", strErrorDetails);
                        return;
                    }

                    // The four MES values are written to the PLC both before and after the moby
                    // records.
                    MIS_BASE.Write_EngineTypeID_MES(OpName, EngineTypeID);
                    MIS_BASE.Write_EngineType_MES(OpName, EngineType);
                    MIS_BASE.Write_EngineID_MES(OpName, EngineID);
                    MIS_BASE.Write_OrderForm_MES(OpName, OrderForm);
                    // The start time is stored as DateTime.Now text in the server's current
                    // culture format.
                    MisDataFun.OpName_MIS_MOBY_Insert(OpName, MisDataFun.MobyTagType.WorkStartIn, DateTime.Now.ToString());
                    MisDataFun.OpName_MIS_MOBY_Insert(OpName, MisDataFun.MobyTagType.EngineTypeID, EngineTypeID.ToString());
                    MisDataFun.OpName_MIS_MOBY_Insert(OpName,MisDataFun.MobyTagType.EngineType, EngineType);
                    MisDataFun.OpName_MIS_MOBY_Insert(OpName,MisDataFun.MobyTagType.EngineID, EngineID);
                    MisDataFun.OpName_MIS_MOBY_Insert(OpName, MisDataFun.MobyTagType.OrderForm, OrderForm);

                    // The same values are stored a second time under the _MES tag types.
                    MisDataFun.OpName_MIS_MOBY_Insert(OpName,MisDataFun.MobyTagType.EngineTypeID_MES, EngineTypeID.ToString());
                    MisDataFun.OpName_MIS_MOBY_Insert(OpName,MisDataFun.MobyTagType.EngineType_MES, EngineType);
                    MisDataFun.OpName_MIS_MOBY_Insert(OpName,MisDataFun.MobyTagType.EngineID_MES, EngineID);
                    MisDataFun.OpName_MIS_MOBY_Insert(OpName, MisDataFun.MobyTagType.OrderForm_MES,  OrderForm);
                    MIS_BASE.Write_EngineTypeID_MES(OpName, EngineTypeID);
                    MIS_BASE.Write_EngineType_MES(OpName, EngineType);
                    MIS_BASE.Write_EngineID_MES(OpName, EngineID);
                    MIS_BASE.Write_OrderForm_MES(OpName, OrderForm);
                    // Pallet code 0 is passed on; the type values are validated inside this call.
                    EngineTypeGetOver_PLC_Work(OpName, EngineTypeID, EngineType, EngineID, 0, OrderForm);
                }
            }
            catch (Exception ex)
            {
                // Unlike Barcode, this failure is only logged and the page gets no notice.
                MisDataSaveDate.FuntionMesRead.Alarm_SaveFileLog4Error(System.Reflection.MethodBase.GetCurrentMethod().Name, e, "Fun1053", ex);
            }
        }

        //心跳包
        private void HeartBeat(object e)
        {
            // Copies the received heartbeat value to PLC tag 15. A non-numeric value or a failed
            // write is swallowed without logging.
            try
            {
                CustomeEvetnArgs e1 = (CustomeEvetnArgs)e;
                string OpName = e1.OpName;
                Int32 HeartBeat = Convert.ToInt32(e1.TagValue);
                MIS_BASE.WritePLC(15, OpName, HeartBeat);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Handles PLC code 65, answering on tag 95: 1 for pass, 2 for fail, and 0 when the request
        /// value is anything other than 1. Material type and code are read from tags 201 and 40.
        /// </summary>
        public void MaterialsVerify(object e)
        {
            try
            {
                CustomeEvetnArgs e1 = (CustomeEvetnArgs)e;
                string OpName = e1.OpName;
                int value = Convert.ToInt32(e1.TagValue);
                if (value == 1)
                {
                    int EngineTypeID;
                    string EngineType;
                    string EngineID;
                    int PartPallet_Code;
                    string OrderForm;
                    // Only the engine id from this read is used in the verification below.
                    MIS_BASE.GetEngineTypeFromPLC(OpName, out EngineTypeID, out EngineType, out EngineID, out PartPallet_Code,out OrderForm);

                    // A non-numeric material type throws and falls into the catch, which answers
                    // fail.
                    int materialType =Convert.ToInt32(MIS_BASE.ReadPLC(201, OpName));
                    string materialCode = MIS_BASE.ReadPLC(40, OpName).ToString();
                    DataTable dt =MisDataFun.XD_MaterialsVerify(OpName,EngineID,materialCode,materialType);
                    // The procedure returns at least one row with a "result" column; 1 means pass.
                    // An empty table or a failed read throws, and the catch answers fail (2).
                    int result = Convert.ToInt32(dt.Rows[0]["result"]);
                    if (result == 1)
                    {
                        MIS_BASE.WritePLC(95,OpName,1);
                    }
                    else
                    {
                        // A fail is also logged to the MES log with the product, material code and
                        // material type.
                        MIS_BASE.WritePLC(95, OpName, 2);
                        string strErrorDetails = "【" + OpName + "】"+"产品:" + EngineID + " | 物料码:" + materialCode + " | 物料类型:" + materialType + " 物料校验失败！";
                        ApiLogHelper.SaveMesLog(OpName, "MaterialsVerify " + strErrorDetails, MesLogType.Error);
                    }
                }
                else
                {
                    // A request value such as 0 resets the answer to 0 on the controller.
                    MIS_BASE.WritePLC(95,OpName,0);
                }
            }
            catch (Exception ex)
            {
                // The error is logged first; the fail answer is then written in its own try so a
                // second PLC error cannot escape the pool thread.
                MisDataSaveDate.FuntionMesRead.Alarm_SaveFileLog4Error(System.Reflection.MethodBase.GetCurrentMethod().Name, e, "Fun1053", ex);
                try
                {
                    MIS_BASE.WritePLC(95, ((CustomeEvetnArgs)e).OpName, 2);
                }
                catch (Exception)
                {
                }
            }
           
        }
        //工件数据收集开始
        private void MesRead(object e)
        {
            // Handles PLC code 19 on a pool thread; the web command "outLineOpNameWorkOver" also
            // calls it directly on the WebSubmit thread with value 1.
            try
            {
                CustomeEvetnArgs e1 = (CustomeEvetnArgs)e;
                string OpName = e1.OpName;
                Int32 value = Convert.ToInt32(e1.TagValue);
                // The read flag is pulsed 0 then to the controller's value, with 500 ms between, so
                // the page sees a fresh rising edge even if the flag was already 1.
                MisDataFun.MobySendWebAndSaveData(OpName,MisDataFun.MobyTagType.MesRead, "0");
                Thread.Sleep(500);
                MisDataFun.MobySendWebAndSaveData(OpName,MisDataFun.MobyTagType.MesRead, value.ToString());

                // Only value 1 saves the workpiece; other values only complete the pulse above.
                if (value == 1)
                {
                    // The station's first moby row supplies the MES values; an empty table throws
                    // and is only logged.
                    DataRow dr = MisDataFun.GetMobyTableByOpName(OpName).Rows[0];
                    int  EngineTypeID = Convert.ToInt32(dr["产品型号代码_MES"]);
                    string  EngineType = dr["发动机型号_MES"].ToString();
                    string SerialNumber = dr["变速器序列号_MES"].ToString();
                    string OrderForm = dr["订单号_MES"].ToString();
                    bool workAllowed = Convert.ToBoolean(dr["允许工作"]);
                    // If the row's work flag is false, the save is refused with a notice and none
                    // of the cycle flags change.
                    if (workAllowed==false)
                    {
                        string strErrorDetailsNotAllowed = "【" + OpName + "】请先开始订单生产后再进行保存，当前未允许工作!";
                        SendMessage.AsyncSendMessage_Notice(OpName, strErrorDetailsNotAllowed);
                        return;
                    }
                    // The work order step is closed with the serial number and order from the row.
                    MisDataFun.WorkOrderOpWorkOver(OpName,SerialNumber,OrderForm);

                    MisDataFun.Material_Insert(OpName, 1);
                    MisDataFun.WorkStartInsert(OpName, 1);

                    // value is always 1 here, so the count sent is 1.
                    SendMessage.SendActuallyCount(OpName, value);
                    MisDataFun.MobySendWebAndSaveData(OpName,MisDataFun.MobyTagType.MesReadOver, "1");
                    // MesReadOver stays "1" for 1 s before the flags are cleared, giving the page
                    // time to show it.
                    Thread.Sleep(1000);

                    //清除工作PLC与DB中标志
                    MisDataFun.MobySendWebAndSaveData(OpName,MisDataFun.MobyTagType.WorkStart, "0");
                    MisDataFun.MobySendWebAndSaveData(OpName,MisDataFun.MobyTagType.EngineTypeGetOverPLC, "0");
                    MisDataFun.MobySendWebAndSaveData(OpName, MisDataFun.MobyTagType.PartLoad, "0");
                    MisDataFun.MobySendWebAndSaveData(OpName, MisDataFun.MobyTagType.MesRead, "0");
                    MisDataFun.MobySendWebAndSaveData(OpName, MisDataFun.MobyTagType.MesReadOver, "0");
                    // These are the same six flags, cleared in the same order, as in PartLoad.
                    MisDataFun.MobySendWebAndSaveData(OpName, MisDataFun.MobyTagType.FixAllow, "0");

                    string strDetails = "【" + OpName + "】工件数据保存完成!";
                    SendMessage.AsyncSendMessage_Notice(OpName, strDetails);
                }

            }
            catch (Exception ex)
            {
                // The log gets the original argument; the page gets no completion notice on
                // failure.
                MisDataSaveDate.FuntionMesRead.Alarm_SaveFileLog4Error(System.Reflection.MethodBase.GetCurrentMethod().Name, e, "Fun1053", ex);
            }
        }

        //物料上线
        private void PartLoad(object e)
        {
            // Runs inside FunWork's lock for PLC code 43. It clears the six cycle flags and sleeps
            // 500 ms.
            try
            {
                CustomeEvetnArgs e1 = (CustomeEvetnArgs)e;
                string OpName = e1.OpName;
                // A non-numeric value throws here, before any flag is cleared.
                Int32 value = Convert.ToInt32(e1.TagValue);

                //清除工作PLC与DB中标志
                MisDataFun.MobySendWebAndSaveData(OpName, MisDataFun.MobyTagType.WorkStart, "0");
                MisDataFun.MobySendWebAndSaveData(OpName, MisDataFun.MobyTagType.EngineTypeGetOverPLC, "0");
                MisDataFun.MobySendWebAndSaveData(OpName, MisDataFun.MobyTagType.PartLoad, "0");
                MisDataFun.MobySendWebAndSaveData(OpName, MisDataFun.MobyTagType.MesRead, "0");
                MisDataFun.MobySendWebAndSaveData(OpName, MisDataFun.MobyTagType.MesReadOver, "0");
                MisDataFun.MobySendWebAndSaveData(OpName, MisDataFun.MobyTagType.FixAllow, "0");

                // The lock is held through this pause, so PLC, web and barcode messages for this
                // instance wait behind it.
                Thread.Sleep(500);

            }
            catch (Exception ex)
            {

                MisDataSaveDate.FuntionMesRead.Alarm_SaveFileLog4Error(System.Reflection.MethodBase.GetCurrentMethod().Name, e, "Fun1053", ex);
            }
        }

        //页面发送指令
        private void WebSubmit(object e)
        {
            // The text must split into exactly "Command|value"; anything else returns silently.
            try
            {
                CustomeEvetnArgs e1 = (CustomeEvetnArgs)e;
                string OpName = e1.OpName;
                string TagValue = Convert.ToString(e1.TagValue);
                string[] parts = TagValue.Split('|');
                if (parts.Length != 2)
                {
                    return;
                }
                string Command = parts[0];
                string commandValue = parts[1];

                // The value may hold "&"-separated parts, e.g. "3&5" gives strCount 2, which the
                // single-value commands below refuse.
                string[] commandValues = commandValue.Split('&');
                int strCount = commandValues.Length;

                // The lookup table is built lazily on first use; if it is still null after
                // that, the command is dropped.
                if (MIS_BASE.hashtable_EngineGetOver_EngineTypeID == null)
                {
                    MIS_BASE.InitHashtable_MesServerCode();
                }
                if (MIS_BASE.hashtable_EngineGetOver_EngineTypeID == null)
                {
                    return;
                }

                // The value string is passed unchanged as the new argument's TagValue.
                CustomeEvetnArgs commandArgs = new CustomeEvetnArgs();
                commandArgs.OpName = OpName;
                commandArgs.TagValue = commandValue;

                switch (Command)
                {

                    case "Barcode":
                        if (strCount > 1)
                        {
                            return;
                        }
                        fun_Barcode(commandArgs);
                        break;

                    // Values up to 2, including negatives, are written to the PLC. Only 2 and 0
                    // also send a notice, values above 2 are ignored, and a non-numeric value is
                    // swallowed by the inner catch.
                    case "OnLineState":
                        try
                        {
                            if (strCount > 1)
                            {
                                return;
                            }
                            int onLineState = Convert.ToInt32(commandValue);
                            if (onLineState <= 2)
                            {
                                MIS_BASE.Write_OnLineState(OpName, onLineState);
                                if (onLineState == 2) SendMessage.AsyncSendMessage_Notice(OpName, "屏蔽MES！");
                                if (onLineState == 0) SendMessage.AsyncSendMessage_Notice(OpName, "启用MES！");
                            }
                        }
                        catch
                        {
                        }
                        break;

                    // The same as "SetMoby" and "Reset_Engine": clears the moby data and pulses
                    // the device reset.
                    case "Reset":
                        SetMoby(OpName);

                        break;

                    // Written false then true with no delay, which re-raises FixAllow even if it
                    // was already set.
                    case "FixAllow":
                        MIS_BASE.Write_FixAllow(OpName, false);
                        MIS_BASE.Write_FixAllow(OpName, true);
                        break;

                    case "IsAutoGetEngineID":
                        if (strCount > 1)
                        {
                            return;
                        }
                        MIS_BASE.Write_IsAutoGetEngineID(OpName, Convert.ToInt32(commandValue));
                        break;

                    // Reads the flag and writes it back as 1 if it was 1, otherwise as 0, e.g. 3
                    // is written as 0.
                    case "PartPalletGoOver":
                        int partPalletGoOver;
                        MIS_BASE.Read_PartPalletGoOver(OpName, out partPalletGoOver);
                        if (partPalletGoOver == 1)
                        {
                            MIS_BASE.Write_PartPalletGoOver(OpName, 1);
                        }
                        else
                        {
                            MIS_BASE.Write_PartPalletGoOver(OpName, 0);
                        }
                        break;

                    case "SetMoby":
                        SetMoby(OpName);
                        break;

                    case "RepairUplineMES"://强制上线标志
                        MIS_BASE.Write_RepairUpline_MES(OpName, true);
                        break;
                    case "CancelRepair":
                        break;
                    case "PartPalletCode":
                        break;
                    // A non-numeric value throws and is reported to the page through the outer
                    // catch.
                    case "WritePartPalletCode":
                        if (strCount > 1)
                        {
                            return;
                        }
                        MIS_BASE.Write_PalletCode(OpName,Convert.ToInt32( commandValue));
                        break;

                    // Normal and UnNormal are always written as a complementary pair.
                    case "Normal":
                        MIS_BASE.Write_Normal(OpName, 1);
                        MIS_BASE.Write_UnNormal(OpName, 0);
                        break;

                    case "UnNormal":
                        MIS_BASE.Write_Normal(OpName, 0);
                        MIS_BASE.Write_UnNormal(OpName, 1);
                        break;

                    // Pulses the reset high for 1 s and blocks this pool thread while it does.
                    case "ResetDevice":
                        MIS_BASE.Write_ResetDevice(OpName, true);
                        Thread.Sleep(1000);
                        MIS_BASE.Write_ResetDevice(OpName, false);
                        break;

                    // 1 marks a repair pallet and confirms the pallet. 0 confirms the pallet and
                    // marks material verification done. Other numbers do nothing, and non-numeric
                    // text reaches the outer catch.
                    case "IsNeedRepaire":
                        if (Convert.ToInt32(commandValue) == 1)
                        {
                            //是托盘上线，发送返修标志到左1工位，PLC点动开始按钮
                            MIS_BASE.Write_PalletInfo(OpName, 3); //返修托盘
                            MIS_BASE.Write_UpdatePalletOK(OpName, true);

                            IsNeedRepaire_OK(OpName);
                        }
                        else if (Convert.ToInt32(commandValue) == 0)
                        {
                            MIS_BASE.Write_UpdatePalletOK(OpName, true);
                            MIS_BASE.Write_MaterialVerifyOver(OpName,true);

                        }
                        else
                        {
                        }
                        break;

                 

                    case "ContinueMatch":
                        break;


                    // Replays the current PLC state and the alarms to the page.
                    case "IniSingalToWeb":
                        InitializeSingalToWeb(OpName);



                        break;

                    //返修切换机型复位MES
                    case "Reset_Engine":
                        // Clears the moby data and pulses the device reset, as "Reset" does.
                        SetMoby(OpName);
                        break;

                    case "twoWorkSkip"://返修件跳过扫描
                        EngineTypeGetOver_PLC_Work_Skip(OpName);
                        break;

                    case "twoWork":
                        EngineTypeGetOver_PLC_Work_two(OpName);
                        break;
                    // Calls the engine-type handler synchronously, with TagValueUp set to "6" so
                    // its guard passes.
                    case "SelectOrderForm":
                        commandArgs.TagValueUp = "6";
                        EngineTypeGetOver_PLC(commandArgs);
                        break;
                    case "outLineOpNameWorkOver":
                        // TagValue is set to the integer 1 so that MesRead takes its save path.
                        commandArgs.TagValueUp = "6";
                        commandArgs.TagValue = 1;
                        MesRead(commandArgs);
                        break;
                        
                }
            }
            catch (Exception ex)
            {
                // Errors from every command, including those thrown by directly called handlers,
                // end here and go to the log and the page.
                MisDataSaveDate.FuntionMesRead.Alarm_SaveFileLog4Error(System.Reflection.MethodBase.GetCurrentMethod().Name, e, "Fun1053", ex);
                SendMessageFun.AsyncSendMessage_Notice(((CustomeEvetnArgs)e).OpName, "【" + ((CustomeEvetnArgs)e).OpName + "】页面指令处理失败：" + ex.Message, "misServer");
            }
        }

        private void SetMoby(string OpName)
        {
            // Clears the MES moby on the PLC, informs the page, then holds the device reset high
            // for 1 s. Any failure is swallowed without logging.
            try
            {
                MIS_BASE.Write_ClearMesMoby(OpName);
                SendMessageFun.SendMessage("5123", "1111", OpName);


                MIS_BASE.Write_ResetDevice(OpName, true);
                Thread.Sleep(1000);
                MIS_BASE.Write_ResetDevice(OpName, false);
            }
            catch
            {
               
            }
        }

        /// <summary>
        /// Pushes the station's current flags, then a fixed message, then the active alarms to the
        /// page, for the web command "IniSingalToWeb".
        /// </summary>
        private void InitializeSingalToWeb(string OpName)
        {
            //工位状态发送
            InitOpPosion(OpName);
            SendMessageFun.SendMessage("315", "111", OpName);



            //发送报警代码到网页
            InitAlarm(OpName);
        }

        /// <summary>
        /// Builds "MES|Command|OpName|value", e.g. ("OP10", 1, "FixAllow") gives
        /// "MES|FixAllow|OP10|1", and sends it asynchronously.
        /// </summary>
        private void sendmessage(string OpName, int tagValue, string Command)
        {
            string sendcommmand = "MES|" + Command + "|" + OpName + "|" + tagValue.ToString();
            SendMessageFun.AsyncSendMessage(sendcommmand);
        }

        private void InitAlarm(string Opname)
        {
            // The alarm table is filled by reference; if it is still null, the foreach throws and
            // the error reaches WebSubmit's catch.
            Hashtable alarms = null;
            //报警信息
            MisDataSaveDate.FuntionMesRead.Alarm_InitAlarm_Send(Opname, ref alarms);
            // Each entry is sent as its own key and value pair, in Hashtable order, which is not
            // guaranteed.
            foreach (DictionaryEntry entry in alarms)
            {
                string alarmKey = entry.Key.ToString();
                string alarmValue = entry.Value.ToString();
                MisDataSaveDate.FuntionMesRead.Send_AlarmMsg(alarmKey, alarmValue);
            }
        }

        /// <summary>
        /// Sends the repair status, then each cycle flag only when it is set, so the page is never
        /// told here that a flag is clear. The PLC status is always sent.
        /// </summary>
        private void InitOpPosion(string OpName)
        {

            //****************PLC返修施工号**************
            int repairstatus = Convert.ToInt32(MIS_BASE.ReadPLC((int)Tag.RepairStatus, OpName));
            //发送信息到网页
            string sendstrPartStatusPLC = "MES|checkWorkOverIsShow|" + OpName + "|" + repairstatus.ToString();
            SendMessage.AsyncSendMessage(sendstrPartStatusPLC);
            #region  读信号

            bool worKStart;
            MIS_BASE.Read_WorkStart(OpName, out worKStart);
            if (worKStart)
            {
                // Converting the bool to int sends "1", the only value that reaches this line.
                SendMessageFun.SendInfomation("WorkStart", Convert.ToString(Convert.ToInt32(worKStart)), OpName);
            }


            bool partLoad;
            MIS_BASE.Read_PartLoad(OpName, out partLoad);
            if (partLoad)
            {
                SendMessageFun.SendInfomation("PartLoad", Convert.ToString(Convert.ToInt32(partLoad)), OpName);
            }

            bool engineTypeGetOver;
            MIS_BASE.Read_EngineGetOver_PLC(OpName, out engineTypeGetOver);
            if (engineTypeGetOver)
            {
                // A finished engine type also makes the page show the moby data and the material
                // list.
                SendMessageFun.SendInfomation("EngineTypeGetOverPLC", Convert.ToString(Convert.ToInt32(engineTypeGetOver)), OpName);
                SendMessage.ShowMoby_FirstOpName(OpName);
                SendMessage.MaterialList_FirstOpName(OpName);
            }


            bool fixAllow;
            MIS_BASE.Read_FixAllow(OpName, out fixAllow);
            if (fixAllow)
            {
                SendMessageFun.SendInfomation("FixAllow", Convert.ToString(Convert.ToInt32(fixAllow)), OpName);
            }


            bool mesRead;
            // The MesRead state comes from the quality-data read tag.
            MIS_BASE.Read_QualityData_Read_CF(OpName, out mesRead);
            if (mesRead)
            {
                SendMessageFun.SendInfomation("MesRead", Convert.ToString(Convert.ToInt32(mesRead)), OpName);
            }


            bool mesReadOver;
            MIS_BASE.Read_MesReadOver(OpName, out mesReadOver);
            if (mesReadOver)
            {
                SendMessageFun.SendInfomation("MesReadOver", Convert.ToString(Convert.ToInt32(mesReadOver)), OpName);
            }


            bool materialVerifyOver;
            MIS_BASE.Read_MaterialVerifyOver(OpName, out materialVerifyOver);
            if (materialVerifyOver)
            {
                SendMessageFun.SendInfomation("MaterialVerifyOver", Convert.ToString(Convert.ToInt32(materialVerifyOver)), OpName);
            }

            int qualityMask;
            MIS_BASE.Read_QualityMask(OpName, out qualityMask);
            // The quality mask is pushed only when it equals 1.
            if (qualityMask == 1)
            {
                SendMessageFun.SendInfomation("QualityMask", Convert.ToString(qualityMask), OpName);
            }

            //发送PLC状态到网页
            string StatusInfo;
            MIS_BASE.Read_TagTypeID(63, OpName, out StatusInfo);
            if (StatusInfo.ToLower() != "true" && StatusInfo.ToLower() != "1")
            {
                SendMessageFun.SendInfomation("PlcStatus", "0", OpName);
            }
            else
            {
                SendMessageFun.SendInfomation("PlcStatus", "1", OpName);
            }



            #endregion
        }

        /// <summary>
        /// Sends the station's quality mask to the page as "MES|QualityMask|OpName|x". A
        /// non-numeric TagValue ends the method silently.
        /// </summary>
        private void IsOk(object e)
        {
            try
            {
                CustomeEvetnArgs e1 = (CustomeEvetnArgs)e;
                string OpName = e1.OpName;
                Int32 value = Convert.ToInt32(e1.TagValue);
                    int qualityMask;
                    MIS_BASE.Read_QualityMask(OpName, out qualityMask);
                    // Any mask value other than 1 is sent as 0, e.g. 3 becomes "0".
                    if (qualityMask==1)
                    {
                        qualityMask = 1;
                    }
                    else
                    {
                        qualityMask = 0;
                    }

                    string sendcommand = "MES|QualityMask|" + OpName + "|" +qualityMask.ToString();
                    SendMessage.AsyncSendMessage(sendcommand);
            }
            catch (Exception)
            {
            }
        }

        private void WorkStart(object e)
        {
            try
            {
                // The argument is cast and its value converted, and a failing conversion is
                // swallowed.
                CustomeEvetnArgs e1 = (CustomeEvetnArgs)e;
                string OpName = e1.OpName;
                Int32 value = Convert.ToInt32(e1.TagValue);
            }
            catch (Exception)
            {
            }
        }
    }
}
