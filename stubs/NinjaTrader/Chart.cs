// Stand-in for the NinjaTrader 8 host (not the platform): only the types and members the project calls.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using NinjaTrader.Gui.NinjaScript;
using NinjaTrader.NinjaScript.ChartStyles;

namespace NinjaTrader.Gui.Chart
{
    public enum ScaleJustification { Left, Right, Overlay }

    public enum ChartAlignment { }

    /// <summary>The chart window.</summary>
    public class Chart : System.Windows.Window
    {
        public List<object> MainMenu { get; } = new List<object>();
    }

    public class ChartControl : UserControl
    {
        public float BarWidth { get; set; }
        public ChartControlProperties Properties { get; set; } = new ChartControlProperties();
        public DateTime FirstTimePainted { get; set; }
        public DateTime LastTimePainted { get; set; }
        public List<IndicatorRenderBase> Indicators { get; } = new List<IndicatorRenderBase>();
        public List<ChartPanel> ChartPanels { get; } = new List<ChartPanel>();
        /// <summary>
        /// Both return 0 in this stub, unlike NinjaTrader, which gives the x pixel of the bar or of
        /// the time.
        /// </summary>
        public int GetXByBarIndex(ChartBars chartBars, int barIndex) { return 0; }
        public int GetXByTime(DateTime time) { return 0; }
        public double GetBarPaintWidth(ChartBars chartBars) { return BarWidth; }
    }

    public class ChartControlProperties
    {
        public float BarDistance { get; set; }
        public int BarMarginRightUser { get; set; }
        public bool AreHGridLinesVisible { get; set; }
        public bool AreVGridLinesVisible { get; set; }
        public Brush ChartBackground { get; set; }
        public ChartControl ChartControl { get; set; }
    }

    public class ChartBars
    {
        public int Count { get; set; }
        public int FromIndex { get; set; }
        public int ToIndex { get; set; }
        public ChartBarsProperties Properties { get; set; } = new ChartBarsProperties();
        /// <summary>
        /// These give fixed results here (bar 0, DateTime.MinValue), while NinjaTrader maps between
        /// a time and its bar index.
        /// </summary>
        public int GetBarIdxByTime(ChartControl chartControl, DateTime time) { return 0; }
        public DateTime GetTimeByBarIdx(ChartControl chartControl, int barIndex) { return DateTime.MinValue; }
    }

    public class ChartBarsProperties
    {
        public ChartStyle ChartStyle { get; set; } = new ChartStyle();
    }

    public class ChartPanel : Panel
    {
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public List<ChartScale> Scales { get; } = new List<ChartScale>();
        public int X { get; set; }
        public int Y { get; set; }
        public int H { get; set; }
        public int W { get; set; }
        public int PanelIndex { get; set; }
    }

    public enum YAxisRangeType { Automatic, Fixed }

    public class ChartScaleProperties
    {
        public YAxisRangeType YAxisRangeType { get; set; }
        public double FixedScaleMax { get; set; }
        public double FixedScaleMin { get; set; }
    }

    public class ChartScale
    {
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public double MaxMinusMin { get { return MaxValue - MinValue; } }
        public ScaleJustification ScaleJustification { get; set; }
        public ChartScaleProperties Properties { get; set; } = new ChartScaleProperties();
        /// <summary>
        /// Both return 0 in this stub, while NinjaTrader converts between a price and its y pixel
        /// on the scale.
        /// </summary>
        public int GetYByValue(double value) { return 0; }
        public double GetValueByY(float y) { return 0; }
    }
}

namespace NinjaTrader.NinjaScript.ChartStyles
{
    public class ChartStyle
    {
        public Brush UpBrush { get; set; }
        public Brush DownBrush { get; set; }
        public NinjaTrader.Gui.Stroke Stroke { get; set; }
        public NinjaTrader.Gui.Stroke Stroke2 { get; set; }
    }
}
