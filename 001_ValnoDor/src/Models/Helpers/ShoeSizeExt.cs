/*
 * Converts shoe sizes between EU, US and UK using sizes attached as attributes to the men's and
 * women's enum members, read by reflection. Conversion snaps the input to the nearest listed size
 * in the source system, then reads that member's size in the target system.
 */
using ValnoDor.Models.Entities;
using System;
using System.Linq;

namespace ValnoDor.Models.Helpers
{
    public static class ShoeSizeExt
    {
        //from: https://www.braintrack.com/international-shoe-sizes/mens-shoe-size-conversion-chart/?unit=eu&gender=men
        public static double GetDefaultShoeSize(this ShoeSizeUnit unit) => unit switch
        {
            ShoeSizeUnit.EU => 40,
            ShoeSizeUnit.US => 7,
            ShoeSizeUnit.UK => 7,
            _ => 40
        };

        public static double GetShoeSize(this ShoeSizesMenUS shoeSize, ShoeSizeUnit unit)
        {
            // Finds the enum field by name to read its attribute; SingleOrDefault yields null when
            // none is attached.
            var at = typeof(ShoeSizesMenUS).GetField(Enum.GetName(typeof(ShoeSizesMenUS), shoeSize))
                                                .GetCustomAttributes(true).OfType<ShoeSizeAttribute>().SingleOrDefault();
            if (at == null) return GetDefaultShoeSize(unit);

            return unit switch
            {
                ShoeSizeUnit.EU => at.EU,
                ShoeSizeUnit.US => at.US,
                ShoeSizeUnit.UK => at.UK,
                _ => at.EU
            };
        }

        public static double GetShoeSize(this ShoeSizesWomenUS shoeSize, ShoeSizeUnit unit)
        {
            var at = typeof(ShoeSizesWomenUS).GetField(Enum.GetName(typeof(ShoeSizesWomenUS), shoeSize))
                                                .GetCustomAttributes(true).OfType<ShoeSizeAttribute>().SingleOrDefault();
            if (at == null) return GetDefaultShoeSize(unit);

            return unit switch
            {
                ShoeSizeUnit.EU => at.EU,
                ShoeSizeUnit.US => at.US,
                ShoeSizeUnit.UK => at.UK,
                _ => at.EU
            };
        }

        public static double ConvertShoeSize(this double sourceValue, bool isMen, ShoeSizeUnit sourceUnit, ShoeSizeUnit targetUnit)
        {
            // The same unit returns the input unchanged, not snapped to a listed size.
            if (targetUnit == sourceUnit) return sourceValue;

            if (isMen)
            {
                // Keeps the member whose source-unit size is closest, the earlier one on a tie
                // since the test is strictly greater. So 42.3 EU with nearest listed EU size 42
                // returns that member's US size, and converting back need not give 42.3.
                return Enum.GetValues(typeof(ShoeSizesMenUS)).Cast<ShoeSizesMenUS>()
                    .Aggregate((x, y) => Math.Abs(x.GetShoeSize(sourceUnit) - sourceValue) > Math.Abs(y.GetShoeSize(sourceUnit) - sourceValue) ? y : x)
                    .GetShoeSize(targetUnit);
            }
            else
            {
                return Enum.GetValues(typeof(ShoeSizesWomenUS)).Cast<ShoeSizesWomenUS>()
                    .Aggregate((x, y) => Math.Abs(x.GetShoeSize(sourceUnit) - sourceValue) > Math.Abs(y.GetShoeSize(sourceUnit) - sourceValue) ? y : x)
                    .GetShoeSize(targetUnit);
            }
        }
    }
}
