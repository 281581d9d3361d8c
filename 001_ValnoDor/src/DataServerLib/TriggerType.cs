/*
 * Lists the trigger modes passed to IDaqControl.Start; values are implicit, from 0 for
 * trigImmediate to 12 for trigHWDigital.
 */
using System.Runtime.InteropServices;

namespace DataServerLib
{
    [Guid("F9F1BD47-F2F9-4EAC-8DC1-DB5CFC0614D6")]
    [TypeIdentifier("0f22982f-f8b2-4605-8f6d-2922770b9087", "DataServerLib.TriggerType")]
    public enum TriggerType
    {
        /// <summary>
        /// Inserting or reordering members shifts the numbers sent over COM.
        /// </summary>
        trigImmediate,
        trigSoftware,
        trigHWDigitalRisingEdge,
        trigHWDigitalFallingEdge,
        trigAnalogRisingEdge,
        trigAnalogFallingEdge,
        trigAnalogAbove,
        trigAnalogBelow,
        trigSWDigitalRisingEdge,
        trigSWDigitalFallingEdge,
        trigSWDigitalHighLevel,
        trigSWDigitalLowLevel,
        trigHWDigital
    }
}
