// Stand-in for the NinjaTrader 8 host (not the platform): only the types and members the project calls.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using NinjaTrader.Gui.NinjaScript;

namespace NinjaTrader.Gui.Chart
{
    public enum ScaleJustification { Left, Right, Overlay }

    public class ChartControl : UserControl
    {
        public float BarWidth { get; set; }
        public ChartControlProperties Properties { get; set; } = new ChartControlProperties();
        public DateTime FirstTimePainted { get; set; }
        public DateTime LastTimePainted { get; set; }
        public List<IndicatorRenderBase> Indicators { get; } = new List<IndicatorRenderBase>();
        public int GetXByBarIndex(ChartBars chartBars, int barIndex) { return 0; }
        public int GetXByTime(DateTime time) { return 0; }
        public double GetBarPaintWidth(ChartBars chartBars) { return BarWidth; }
    }

    public class ChartControlProperties
    {
        public float BarDistance { get; set; }
    }

    public class ChartBars
    {
        public int Count { get; set; }
        public int FromIndex { get; set; }
        public int ToIndex { get; set; }
        public int GetBarIdxByTime(ChartControl chartControl, DateTime time) { return 0; }
        public DateTime GetTimeByBarIdx(ChartControl chartControl, int barIndex) { return DateTime.MinValue; }
    }

    public class ChartPanel : Panel
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int H { get; set; }
        public int W { get; set; }
        public int PanelIndex { get; set; }
    }

    public class ChartScale
    {
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public int GetYByValue(double value) { return 0; }
    }
}
