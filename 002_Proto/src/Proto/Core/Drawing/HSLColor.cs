using System;
using System.Drawing;

namespace Proto.Core.Drawing
{
    /// <summary>
    /// A colour as hue, saturation and luminosity, each on the 0-240 scale; converts to and from Color.
    /// </summary>
    public class HSLColor
    {
        private const double Scale = 240.0;
        private double hue, saturation, luminosity;

        public double Hue { get { return hue * Scale; } set { hue = Clamp(value / Scale); } }
        public double Saturation { get { return saturation * Scale; } set { saturation = Clamp(value / Scale); } }
        public double Luminosity { get { return luminosity * Scale; } set { luminosity = Clamp(value / Scale); } }

        public HSLColor(Color color)
        {
            hue = color.GetHue() / 360.0;
            saturation = color.GetSaturation();
            luminosity = color.GetBrightness();
        }

        private static double Clamp(double v)
        {
            return v < 0 ? 0 : v > 1 ? 1 : v;
        }

        public static implicit operator Color(HSLColor c)
        {
            double r = c.luminosity, g = c.luminosity, b = c.luminosity;
            if (c.saturation > 0)
            {
                double q = c.luminosity < 0.5 ? c.luminosity * (1 + c.saturation) : c.luminosity + c.saturation - c.luminosity * c.saturation;
                double p = 2 * c.luminosity - q;
                r = Channel(p, q, c.hue + 1.0 / 3);
                g = Channel(p, q, c.hue);
                b = Channel(p, q, c.hue - 1.0 / 3);
            }
            return Color.FromArgb((int)Math.Round(r * 255), (int)Math.Round(g * 255), (int)Math.Round(b * 255));
        }

        private static double Channel(double p, double q, double t)
        {
            if (t < 0) t += 1;
            if (t > 1) t -= 1;
            if (t < 1.0 / 6) return p + (q - p) * 6 * t;
            if (t < 0.5) return q;
            if (t < 2.0 / 3) return p + (q - p) * (2.0 / 3 - t) * 6;
            return p;
        }
    }
}
