/*
 * Declares per-channel reads from a plate device over a range of scan indices, each returned from
 * COM as a System.Array. Besides the inherited IDevice members, it gives time, Fx, Fy, Fz, Mx, My,
 * Mz, Tz, COFx, COFy and COFxy arrays. A caller reading several channels passes the same scan
 * range to each so their elements line up.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DataServerLib
{
    [Guid("79672375-07A1-4265-ACB7-FCDF82D74FA9")]
    [TypeIdentifier]
    [ComImport]
    public interface IPlate : IDevice
    {
        /// <summary>
        /// arrTime is the only read that takes a rate in addition to the scan range.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(5)]
        Array arrTime([In] int rate, [In] int scan_start, [In] int scan_end);

        /// <summary>
        /// The signature gives the Array no element type, so callers cast or copy elements to the
        /// numeric type they expect.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(19)]
        Array arrFx([In] int scan_start, [In] int scan_end);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(20)]
        Array arrFy([In] int scan_start, [In] int scan_end);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(21)]
        Array arrFz([In] int scan_start, [In] int scan_end);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(22)]
        Array arrMx([In] int scan_start, [In] int scan_end);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(23)]
        Array arrMy([In] int scan_start, [In] int scan_end);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(24)]
        Array arrMz([In] int scan_start, [In] int scan_end);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(25)]
        Array arrTz([In] int scan_start, [In] int scan_end);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(29)]
        Array arrCOFx([In] int scan_start, [In] int scan_end);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(30)]
        Array arrCOFy([In] int scan_start, [In] int scan_end);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(31)]
        Array arrCOFxy([In] int scan_start, [In] int scan_end);
    }
}
