/*
 * Two enums list US men's and women's shoe sizes. Each member carries a ShoeSize attribute with
 * three numbers, and the second always equals the US size in the member name. The attribute lets
 * one value be related to the other numbers it holds.
 */
using System.Windows;
using ValnoDor.Models.Helpers;

namespace ValnoDor.Models.Entities
{
    /// <summary>
    /// Men's sizes run in half steps from 6 to 12, then whole sizes 13 to 16. The third argument is
    /// always 0.5 below the second, as in 6 giving 5.5. Neighbours often share a first argument,
    /// for example US_6 and US_6_5 both give 39, so a reverse lookup by that number is not unique.
    /// </summary>
    public enum ShoeSizesMenUS
    {
        [ShoeSize(39, 6, 5.5)]
        US_6,
        [ShoeSize(39, 6.5, 6)]
        US_6_5,
        [ShoeSize(40, 7, 6.5)]
        US_7,
        [ShoeSize(40, 7.5, 7)]
        US_7_5,
        [ShoeSize(41, 8, 7.5)]
        US_8,
        [ShoeSize(41, 8.5, 8)]
        US_8_5,
        [ShoeSize(42, 9, 8.5)]
        US_9,
        [ShoeSize(42, 9.5, 9)]
        US_9_5,
        [ShoeSize(43, 10, 9.5)]
        US_10,
        [ShoeSize(43, 10.5, 10)]
        US_10_5,
        [ShoeSize(44, 11, 10.5)]
        US_11,
        [ShoeSize(44, 11.5, 11)]
        US_11_5,
        [ShoeSize(45, 12, 11.5)]
        US_12,
        /// <summary>
        /// From here the step is a whole size, and the first argument rises by 1 each time, 46 to
        /// 49.
        /// </summary>
        [ShoeSize(46, 13, 12.5)]
        US_13,
        [ShoeSize(47, 14, 13.5)]
        US_14,
        [ShoeSize(48, 15, 14.5)]
        US_15,
        [ShoeSize(49, 16, 15.5)]
        US_16
    }
    /// <summary>
    /// Women's sizes run from 4 to 12 in half steps. Here the third argument is 2 below the second,
    /// as in 4 giving 2, instead of 0.5 below as in the men's table. US_4, US_4_5 and US_5 all
    /// share a first argument of 35.
    /// </summary>
    public enum ShoeSizesWomenUS
    {
        [ShoeSize(35, 4, 2)]
        US_4,
        [ShoeSize(35, 4.5, 2.5)]
        US_4_5,
        [ShoeSize(35, 5, 3)]
        US_5,
        [ShoeSize(36, 5.5, 3.5)]
        US_5_5,
        [ShoeSize(36, 6, 4)]
        US_6,
        [ShoeSize(37, 6.5, 4.5)]
        US_6_5,
        [ShoeSize(37, 7, 5)]
        US_7,
        [ShoeSize(38, 7.5, 5.5)]
        US_7_5,
        [ShoeSize(38, 8, 6)]
        US_8,
        [ShoeSize(39, 8.5, 6.5)]
        US_8_5,
        [ShoeSize(39, 9, 7)]
        US_9,
        [ShoeSize(40, 9.5, 7.5)]
        US_9_5,
        [ShoeSize(40, 10, 8)]
        US_10,
        [ShoeSize(41, 10.5, 8.5)]
        US_10_5,
        [ShoeSize(41, 11, 9)]
        US_11,
        [ShoeSize(42, 11.5, 9.5)]
        US_11_5,
        [ShoeSize(43, 12, 10)]
        US_12
    }
}
