/*
 * Declares an internal class with one empty private method; it holds no state and does nothing.
 */
using MesServerWork;
using MisDataFunDll;

using Newtonsoft.Json;

using DeviceDriver_BasicData;
using MyLog4Net;
using MisDataSaveDate.Helper;

namespace MesServerFunctions
{
    class Function1053
    {
        void aa()
        {
            
        }
    }
}
