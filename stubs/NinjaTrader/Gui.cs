// Stand-in for the NinjaTrader 8 host (not the platform): only the types and members the project calls.
namespace NinjaTrader.Gui
{
    public class Stroke { }
}

namespace NinjaTrader.Gui.Tools
{
    public class SimpleFont { }
}

namespace NinjaTrader.Gui.NinjaScript
{
    public interface IChartObject { }
}
