/*
 * Lists the input ranges passed to IDaqControl.Start and ReadOffsets, with explicit values that
 * cross COM by number.
 */
using System.Runtime.InteropServices;

namespace DataServerLib
{
    [Guid("3B893B95-258C-4BA7-BFDD-9ECB8A04D2FA")]
    [TypeIdentifier("0f22982f-f8b2-4605-8f6d-2922770b9087", "DataServerLib.RangeType")]
    public enum RangeType
    {
        /// <summary>
        /// Values do not follow declaration order, e.g. rngBIP10VOLTS is 1 and rngBIP5VOLTS is 0,
        /// so each entry has to keep its exact number.
        /// </summary>
        rngBIP10VOLTS = 1,
        rngBIP5VOLTS = 0,
        rngBIP2PT5VOLTS = 2,
        rngBIP2VOLTS = 14,
        rngBIP1PT25VOLTS = 3,
        rngBIP1VOLTS = 4,
        rngBIPPT5VOLTS = 6,
        rngBIPPT2VOLTS = 13,
        rngBIPPT1VOLTS = 7,
        rngUNI10VOLTS = 100,
        rngUNI5VOLTS = 101,
        rngUNI2PT5VOLTS = 102,
        rngUNI1PT25VOLTS = 104
    }
}
