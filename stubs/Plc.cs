// Stand-in for the station controller (PLC), a device that is not here: a tag memory per
// station and tag type number, all 0 at start. Each write from the MES is printed as one line
// on standard output; Program sets the tag of each PLC event that arrives, as the controller
// would hold it.
using System;
using System.Collections.Concurrent;

namespace Stubs
{
    public static class Plc
    {
        static readonly ConcurrentDictionary<(string, int), object> tags = new ConcurrentDictionary<(string, int), object>();

        public static object Read(string OpName, int tag)
        {
            return tags.TryGetValue((OpName, tag), out object value) ? value : 0;
        }

        public static void Set(string OpName, int tag, object value)
        {
            tags[(OpName, tag)] = value;
        }

        public static void Write(string OpName, int tag, object value)
        {
            Set(OpName, tag, value);
            Console.WriteLine("PLC write " + OpName + " tag " + tag + " = " + value);
        }
    }
}
