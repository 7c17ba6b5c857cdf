// Stand-in for the NinjaTrader 8 host (not the platform): only the types and members the project calls.
// Compiled into the product (src/EvraLor.csproj): the generated regions in src extend these partial classes.
using NinjaTrader.NinjaScript;

namespace NinjaTrader.NinjaScript.Indicators
{
    public partial class Indicator : NinjaTrader.Gui.NinjaScript.IndicatorRenderBase
    {
        public ISeries<double> Input { get; set; }

        public bool EqualsInput(ISeries<double> input) { return ReferenceEquals(Input, input); }

        protected T CacheIndicator<T>(T indicator, ISeries<double> input, ref T[] cache) where T : Indicator
        {
            indicator.Input = input;
            var grown = new T[(cache == null ? 0 : cache.Length) + 1];
            cache?.CopyTo(grown, 0);
            grown[grown.Length - 1] = indicator;
            cache = grown;
            return indicator;
        }
    }
}

namespace NinjaTrader.NinjaScript.MarketAnalyzerColumns
{
    public partial class MarketAnalyzerColumn : MarketAnalyzerColumnBase
    {
        protected Indicators.Indicator indicator = new Indicators.Indicator();
        public ISeries<double> Input { get; set; }
    }
}

namespace NinjaTrader.NinjaScript.Strategies
{
    public partial class Strategy : NinjaTrader.Gui.NinjaScript.StrategyRenderBase
    {
        protected Indicators.Indicator indicator = new Indicators.Indicator();
        public ISeries<double> Input { get; set; }
    }
}
