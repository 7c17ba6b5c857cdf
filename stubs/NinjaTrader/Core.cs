// Stand-in for the NinjaTrader 8 host (not the platform): only the types and members the project calls.
using System;

namespace NinjaTrader.Core
{
    public static class Globals
    {
        public static string InstallDir { get; set; } = "";
        public static DateTime ToApplicationTime(DateTime time) { return time; }
        public static SharpDX.DirectWrite.Factory DirectWriteFactory { get; set; }
        public static SharpDX.Direct2D1.Factory D2DFactory { get; set; }
    }
}

namespace NinjaTrader.Custom
{
    /// <summary>The host's resource strings (used as a Display attribute's ResourceType).</summary>
    public class Resource { }
}
