using System;
using System.Windows.Media;

namespace Footprint_Types
{
    /// <summary>
    /// A colour as three 0..255 channels, as the colour picker edits it. HSV.RGBFromHSV builds one
    /// from a hue, saturation and value.
    /// </summary>
    public class RGB
    {
        public byte R;
        public byte G;
        public byte B;

        public RGB()
        {
        }

        public RGB(double r, double g, double b)
        {
            R = (byte)Math.Round(r);
            G = (byte)Math.Round(g);
            B = (byte)Math.Round(b);
        }

        public Color Color()
        {
            return System.Windows.Media.Color.FromRgb(R, G, B);
        }

        public void SetColor(Color color)
        {
            R = color.R;
            G = color.G;
            B = color.B;
        }

        /// <summary>The colour packed as 0xAARRGGBB, fully opaque.</summary>
        public uint GetUintColor()
        {
            return Color().FromColor();
        }
    }
}
