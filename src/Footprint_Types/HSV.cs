using System;
using System.Windows.Media;

namespace Footprint_Types
{
	public static class HSV
	{
		public static RGB[]  GetSpectrum()
		{		
			 RGB[] sRGB =new RGB[360];

		for (int i=0; i<360; i++)
		{			
			sRGB[i]=         RGBFromHSV(i,1,1);		
		}				
		return	sRGB;
		}

        /// <summary>
        /// Seven hues 0, 60 ... 360, so the first and last entries are both pure red.
        /// </summary>
        public static RGB[] GradientSpectrum()
        {
            RGB[] sRGB = new RGB[7];
            for (int i = 0; i < 7; i++)
            {
                sRGB[i] = RGBFromHSV(60 * i, 1, 1);
            }
            return sRGB;
        }

        /// <summary>
        /// Hue comes back in degrees 0..360, or -1 for greys where max equals min; saturation is 0
        /// then.
        /// </summary>
        public static void ColorToHSV(Color color, out double hue, out double saturation, out double value)
        {
            int max = Math.Max(color.R, Math.Max(color.G, color.B));
            int min = Math.Min(color.R, Math.Min(color.G, color.B));

            double delta = max - min;
            value = max / 255d;
            if (delta == 0)
            {
                hue = -1;
                saturation = 0;
                return;
            }
            // Max cannot be zero here because delta is non-zero.
            saturation = 1 * delta / max;
            if (color.R == max)
            {
                hue = (color.G - color.B) / delta;
            }
            else if (color.G == max)
            {
                hue = 2 + (color.B - color.R) / delta;
            }
            else
            {
                hue = 4 + (color.R - color.G) / delta;
            }
            hue = hue * 60;
            // The red sector gives negative hues when B exceeds G, so they are wrapped into
            // 0..360.
            if (hue < 0) hue = hue + 360;
        }

        /// <summary>
        /// Hue is in degrees 0..360; saturation and value are 0..1. Any argument outside those
        /// ranges yields null, so callers must check.
        /// </summary>
        public static RGB RGBFromHSV(double h, double s, double v)		
        {
            // if the input is out of range then return a null RGB Value
            if ((h > 360) || (h < 0) || (s > 1) || (s < 0) || (v > 1) || (v < 0))
                return null;

            double chroma = v*s;//chroma value -> amount of color in the color
            // X is the secondary component rising or falling across each 60-degree sector, e.g.
            // h=90, chroma=1 gives 1*(1-|1.5-1|)=0.5.
            double X = chroma*(1 - Math.Abs(h/60%2 - 1));

            double Rtmp = 0;//red point before the final value is found
            double Gtmp = 0;//green point before the final value is found
            double Btmp = 0;//blue point before the final value is found

            if (h < 60)//red to yellow
            {
                Rtmp = chroma;
                Gtmp = X;
            }
            else if (h < 120)//yellow to green
            {
                Rtmp = X;
                Gtmp = chroma;
            }
            else if (h < 180)//green to teal
            {
                Gtmp = chroma;
                Btmp = X;

            }
            else if (h < 240)//teal  to blue
            {
                Gtmp = X;
                Btmp = chroma;
            }
            else if (h < 300)//blue to violet
            {
                Rtmp = X;
                Btmp = chroma;
            }
            else if (h <= 360)//violet to red
            {
                Rtmp = chroma;
                Btmp = X;
            }

            // Adding v-chroma lifts all channels to the value level before scaling to 0..255.
            return new RGB((Rtmp + v - chroma)*255, (Gtmp + v - chroma)*255, (Btmp + v - chroma)*255);
        }

	}
}
