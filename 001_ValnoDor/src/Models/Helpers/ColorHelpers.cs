/*
 * Blends colors channel by channel; GetBrighterColor is MixColors toward white.
 */
using System.Windows.Media;

namespace ValnoDor.Models.Helpers
{
    public static class ColorHelpers
    {
        public static Color GetBrighterColor(Color value)
        {
            return MixColors(value, Colors.White, 1.0 / 3);
        }

        /// <summary>
        /// Color is a struct, so value1 is a copy; each channel becomes ratio × value1 + (1 −
        /// ratio) × value2, truncated, and alpha stays value1's. At ratio 1/3 toward white, 30
        /// becomes about 180.
        /// </summary>
        public static Color MixColors(Color value1, Color value2, double firstToSecondRatio)
        {
            value1.R = (byte)(((1 - firstToSecondRatio) * (value2.R / 255.0) + ((value1.R / 255.0) * firstToSecondRatio)) * 255);
            value1.G = (byte)(((1 - firstToSecondRatio) * (value2.G / 255.0) + ((value1.G / 255.0) * firstToSecondRatio)) * 255);
            value1.B = (byte)(((1 - firstToSecondRatio) * (value2.B / 255.0) + ((value1.B / 255.0) * firstToSecondRatio)) * 255);

            return value1;
        }
    }
}
