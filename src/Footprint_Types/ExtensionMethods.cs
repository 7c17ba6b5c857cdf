using System.Windows.Media;

namespace Footprint_Types
{
    /// <summary>
    /// The footprint stores its colours as 0xAARRGGBB uints (4290822336 is #FFC0C0C0).
    /// </summary>
    public static class ExtensionMethods
    {
        public static Color ToColor(this uint argb)
        {
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        public static uint FromColor(this Color color)
        {
            return ((uint)color.A << 24) | ((uint)color.R << 16) | ((uint)color.G << 8) | color.B;
        }
    }
}
