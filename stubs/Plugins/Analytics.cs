// Stand-in for Microsoft.AppCenter.Analytics: events are written to the console.
using System;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name)
        {
            Console.WriteLine("Analytics: " + name);
        }
    }
}
