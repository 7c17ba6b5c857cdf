// Stand-in for the NinjaTrader 8 host (not the platform): only the types and members the project calls.
namespace NinjaTrader.Core
{
    public static class Globals { }
}

namespace NinjaTrader.Custom
{
    public class Resource { }
}
