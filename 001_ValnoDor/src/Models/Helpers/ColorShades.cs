/*
 * Three fixed palettes of seven shades each, ordered from the darkest at index 0 to the lightest
 * at index 6.
 */
using System.Windows.Media;

namespace ValnoDor.Models.Helpers
{
    public static class ColorShades
    {
        /// <summary>
        /// These are shared static arrays, so writing an element changes that shade for every later
        /// reader.
        /// </summary>
        public static Color[] Blue = new Color[7]
        {
            Color.FromRgb(12,63,104),
            Color.FromRgb(20,96,137),
            Color.FromRgb(15,120,174),
            Color.FromRgb(23,154,213),
            Color.FromRgb(16,177,228),
            Color.FromRgb(80,198,239),
            Color.FromRgb(187,228,250)
        };

        /// <summary>
        /// Index positions line up across the palettes, so one index picks the same step of
        /// darkness in each.
        /// </summary>
        public static Color[] Red = new Color[7]
        {
            Color.FromRgb(108,13,16),
            Color.FromRgb(135,22,22),
            Color.FromRgb(163,29,33),
            Color.FromRgb(211,32,39),
            Color.FromRgb(238,59,63),
            Color.FromRgb(241,107,110),
            Color.FromRgb(248,182,183)
        };

        public static Color[] Yellow = new Color[7]
        {
            Color.FromRgb(244,114,33),
            Color.FromRgb(246,137,31),
            Color.FromRgb(250,163,26),
            Color.FromRgb(252,188,24),
            Color.FromRgb(253,211,51),
            Color.FromRgb(251,223,99),
            Color.FromRgb(253,239,176)
        };
    }
}
