// Stand-in for the NinjaTrader 8 host (not the platform): only the types and members the project calls.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.NinjaScript;
using NinjaTrader.NinjaScript;

namespace NinjaTrader.NinjaScript.DrawingTools
{
    public class ChartAnchor
    {
        public double Price { get; set; }
        public System.DateTime Time { get; set; }
    }

    public abstract class DrawingTool : IChartObject
    {
        public string Tag { get; set; }
        public string Name { get; set; }
        public bool IsUserDrawn { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsLocked { get; set; }
        public bool IsAutoScale { get; set; }
        public bool DisplayOnChartsMenus { get; set; }
        public ChartPanel ChartPanel { get; set; }
    }

    public class HorizontalLine : DrawingTool
    {
        public ChartAnchor StartAnchor { get; set; } = new ChartAnchor();
        public Stroke Stroke { get; set; }
    }

    public class RegionHighlightX : DrawingTool
    {
        public ChartAnchor StartAnchor { get; set; } = new ChartAnchor();
        public ChartAnchor EndAnchor { get; set; } = new ChartAnchor();
        public Brush AreaBrush { get; set; }
        public Stroke OutlineStroke { get; set; }
        public int AreaOpacity { get; set; }
    }

    public class Text : DrawingTool
    {
        public string DisplayText { get; set; }
        public ChartAnchor Anchor { get; set; } = new ChartAnchor();
    }

    /// <summary>A chart's drawing objects by tag.</summary>
    public class DrawObjectCollection : IEnumerable<DrawingTool>
    {
        private readonly Dictionary<string, DrawingTool> byTag = new Dictionary<string, DrawingTool>();

        public DrawingTool this[string tag] { get { return byTag.TryGetValue(tag, out DrawingTool tool) ? tool : null; } }
        internal void Add(DrawingTool tool) { byTag[tool.Tag] = tool; }
        internal void Remove(string tag) { byTag.Remove(tag); }
        internal void Clear() { byTag.Clear(); }
        public IEnumerator<DrawingTool> GetEnumerator() { return byTag.Values.ToList().GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public static class Draw
    {
        /// <summary>
        /// A reused tag replaces the stored object with the new one here, whereas NinjaTrader
        /// updates the existing object; an owner that is not an IndicatorRenderBase stores nothing.
        /// </summary>
        private static T Add<T>(NinjaScriptBase owner, string tag, T tool) where T : DrawingTool
        {
            tool.Tag = tag;
            (owner as IndicatorRenderBase)?.DrawObjects.Add(tool);
            return tool;
        }

        /// <summary>
        /// drawOnPricePanel is ignored here, while NinjaTrader uses it to choose between the price
        /// panel and the indicator's own panel.
        /// </summary>
        public static HorizontalLine HorizontalLine(NinjaScriptBase owner, string tag, double y, Brush brush, bool drawOnPricePanel)
        {
            var line = new HorizontalLine { Stroke = new Stroke(brush) };
            line.StartAnchor.Price = y;
            return Add(owner, tag, line);
        }

        /// <summary>
        /// barsAgo is ignored, so Anchor.Time stays unset, while NinjaTrader anchors the text at
        /// that bar's time.
        /// </summary>
        public static Text Text(NinjaScriptBase owner, string tag, string text, int barsAgo, double y)
        {
            var label = new Text { DisplayText = text };
            label.Anchor.Price = y;
            return Add(owner, tag, label);
        }

        public static RegionHighlightX RegionHighlightX(NinjaScriptBase owner, string tag, System.DateTime startTime, System.DateTime endTime, Brush brush, Brush areaBrush, int areaOpacity)
        {
            var region = new RegionHighlightX { OutlineStroke = new Stroke(brush), AreaBrush = areaBrush, AreaOpacity = areaOpacity };
            region.StartAnchor.Time = startTime;
            region.EndAnchor.Time = endTime;
            return Add(owner, tag, region);
        }
    }
}
