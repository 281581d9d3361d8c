/*
 * Extends the IPlate reads with four more Fz arrays, arrFz1 to arrFz4. Each is taken over a scan
 * range and returned from COM as a System.Array.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DataServerLib
{
    [Guid("3B96FFC4-46EB-46C1-B020-6FEECF099817")]
    [TypeIdentifier]
    [ComImport]
    public interface IKistlerPlate : IPlate
    {
        /// <summary>
        /// Passing the same scan_start and scan_end to each call gives arrays over the same scans,
        /// so their elements line up.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(44)]
        Array arrFz1([In] int scan_start, [In] int scan_end);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(45)]
        Array arrFz2([In] int scan_start, [In] int scan_end);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(46)]
        Array arrFz3([In] int scan_start, [In] int scan_end);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(47)]
        Array arrFz4([In] int scan_start, [In] int scan_end);
    }
}
