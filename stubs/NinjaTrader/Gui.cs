// Stand-in for the NinjaTrader 8 host (not the platform): only the types and members the project calls.
using System.Windows.Media;

namespace NinjaTrader.Gui
{
    public enum DashStyleHelper { Dash, DashDot, DashDotDot, Dot, Solid }

    public enum PlotStyle { Bar, Block, Cross, Dot, Hash, HLine, Line, PriceBox, Square, TriangleDown, TriangleLeft, TriangleRight, TriangleUp }

    public class Stroke
    {
        public Stroke() { }
        public Stroke(Brush brush) { Brush = brush; }
        public Stroke(Brush brush, float width) { Brush = brush; Width = width; }
        public Stroke(Brush brush, DashStyleHelper dashStyleHelper, float width) { Brush = brush; DashStyleHelper = dashStyleHelper; Width = width; }
        public Stroke(Brush brush, DashStyleHelper dashStyleHelper, float width, int opacity) : this(brush, dashStyleHelper, width) { Opacity = opacity; }

        public Brush Brush { get; set; }
        public DashStyleHelper DashStyleHelper { get; set; }
        public float Width { get; set; } = 1;
        public int Opacity { get; set; } = 100;
        public SharpDX.Direct2D1.StrokeStyle StrokeStyle { get; set; }
    }

    /// <summary>How the host stores a brush in a workspace.</summary>
    public static class Serialize
    {
        public static string BrushToString(Brush brush) { return brush == null ? null : brush.ToString(); }
        /// <summary>
        /// Always gives null here, whatever the text; NinjaTrader's StringToBrush turns the stored
        /// text back into a brush.
        /// </summary>
        public static Brush StringToBrush(string value) { return null; }
    }

    public static class DxExtensions
    {
        /// <summary>
        /// Gives null in this stub; the platform creates a Direct2D brush for the render target.
        /// </summary>
        public static SharpDX.Direct2D1.Brush ToDxBrush(this Brush brush, SharpDX.Direct2D1.RenderTarget renderTarget) { return null; }
    }
}

namespace NinjaTrader.Gui.Tools
{
    public class SimpleFont
    {
        public FontFamily Family { get; set; }
        public double Size { get; set; } = 12;
        public Typeface Typeface { get { return new Typeface(Family, System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal, System.Windows.FontStretches.Normal); } }
        public SharpDX.DirectWrite.TextFormat ToDirectWriteTextFormat() { return null; }
    }
}
