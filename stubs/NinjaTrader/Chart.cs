// Stand-in for the NinjaTrader 8 host (not the platform): only the types and members the project calls.
using System;
using System.Windows.Controls;

namespace NinjaTrader.Gui.Chart
{
    public enum ScaleJustification { Left, Right, Overlay }

    public class ChartControl : UserControl
    {
        public float BarWidth { get; set; }
        public int GetXByBarIndex(ChartBars chartBars, int barIndex) { return 0; }
    }

    public class ChartBars
    {
        public int Count { get; set; }
        public int FromIndex { get; set; }
        public int ToIndex { get; set; }
    }

    public class ChartPanel : Panel
    {
        public int H { get; set; }
        public int W { get; set; }
        public int PanelIndex { get; set; }
    }

    public class ChartScale
    {
        public int GetYByValue(double value) { return 0; }
    }
}
