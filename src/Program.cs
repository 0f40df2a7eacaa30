using System;
using System.Collections.Generic;
using System.Threading;

using DeviceDriver_BasicData;
using MisDataFunDll;
using Newtonsoft.Json;
using Stubs;

namespace MesServerFunctions
{
    /// <summary>
    /// The start: one FunctionMES gets every line of standard input. The first argument is the
    /// database file (default mes.db).
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Db.Open(args.Length > 0 ? args[0] : "mes.db");
            FunctionMES function = new FunctionMES();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    Handle(function, line);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Line not handled: " + line + " (" + ex.Message + ")");
                }
            }
            WaitHandlers();
        }

        /// <summary>A PLC event first sets its own tag in the controller, as the controller holds it.</summary>
        static void Handle(FunctionMES function, string line)
        {
            List<string> fields = MisDataFun.GetCmdStringList(line);
            if (fields.Count == 4 && fields[0] == "PLC")
            {
                CustomeEvetnArgs e = JsonConvert.DeserializeObject<CustomeEvetnArgs>(fields[3]);
                Plc.Set(e.OpName, e.TagTypeCodeID, e.TagValue);
            }
            function.FunWork(line);
        }

        /// <summary>Waits until the handlers that FunctionMES queued to the thread pool have run.</summary>
        static void WaitHandlers()
        {
            int self = Thread.CurrentThread.IsThreadPoolThread ? 1 : 0;
            while (true)
            {
                ThreadPool.GetMaxThreads(out int max, out _);
                ThreadPool.GetAvailableThreads(out int available, out _);
                if (ThreadPool.PendingWorkItemCount == 0 && max - available <= self)
                {
                    return;
                }
                Thread.Sleep(20);
            }
        }
    }
}
