// Stand-in for the NinjaTrader 8 host (not the platform): only the types and members the project calls.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.DrawingTools;

namespace NinjaTrader.Gui.NinjaScript
{
    public interface IChartObject
    {
        ChartPanel ChartPanel { get; }
    }

    /// <summary>What an indicator on a chart reaches: the chart, its drawing and its plots.</summary>
    public abstract class IndicatorRenderBase : ChartScriptBase
    {
        public ChartControl ChartControl { get; set; }
        public ChartBars ChartBars { get; set; }
        public ChartPanel ChartPanel { get; set; }
        public SharpDX.Direct2D1.RenderTarget RenderTarget { get; set; }
        public Dispatcher Dispatcher { get; set; }
        public List<UIElement> UserControlCollection { get; } = new List<UIElement>();
        public DrawObjectCollection DrawObjects { get; } = new DrawObjectCollection();
        public double MinValue { get; set; }
        public double MaxValue { get; set; }

        public void AddPlot(Brush brush, string name) { AddPlot(new Stroke(brush), PlotStyle.Line, name); }

        /// <summary>
        /// Stroke, style and name are dropped here and only a value series is added; NinjaTrader
        /// also keeps them as a plot of the indicator.
        /// </summary>
        public void AddPlot(Stroke stroke, PlotStyle plotStyle, string name)
        {
            var values = new List<Series<double>>(Values) { new Series<double>(this) };
            Values = values.ToArray();
        }

        public void ForceRefresh() { }
        public void RemoveDrawObject(string tag) { DrawObjects.Remove(tag); }
        public void RemoveDrawObjects() { DrawObjects.Clear(); }

        protected virtual void OnRender(ChartControl chartControl, ChartScale chartScale) { }
        public virtual void OnCalculateMinMax() { }
    }

    public abstract class StrategyRenderBase : ChartScriptBase { }
}
