/*
 * Declares the COM control interface for a data acquisition board, and the runtime dispatches each
 * call to the COM object by its DispId. It switches measurement on and off and starts sampling
 * with a per-channel rate and sample count, a TriggerType and a RangeType. It reports progress
 * through LastAvailableScan and Running, and exposes the board's devices and offset reading.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DataServerLib
{
    [Guid("CC437592-56E6-4F51-A7D2-740101187586")]
    [TypeIdentifier]
    [ComImport]
    public interface IDaqControl
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void MeasureOn();

        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void MeasureOff();

        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Start([In] int rate_per_chan, [In] int samples_per_chan, [In] TriggerType trigger, [In] RangeType range);

        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Stop();

        [DispId(5)]
        int LastAvailableScan
        {
            [DispId(5)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        [DispId(7)]
        bool Running
        {
            [DispId(7)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// Marshalled as a VARIANT, so callers cast the returned object to the collection interface
        /// they expect.
        /// </summary>
        [DispId(8)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetDeviceCollection();

        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void trigger();

        /// <summary>
        /// Takes the same RangeType as Start.
        /// </summary>
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void ReadOffsets([In] RangeType range);
    }
}
