/*
 * Declares the COM factory that creates a DAQ object from a configuration file name, board type
 * and board number.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DataServerLib
{
    [TypeIdentifier]
    [ComImport]
    [Guid("6EC800BB-C07E-4A9E-BD1A-B9CCAFF76122")]
    public interface IDataServer
    {
        /// <summary>
        /// The object comes back as a VARIANT and has to be cast to a control interface before use.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object CreateDaqObject([In] [MarshalAs(UnmanagedType.BStr)] string config_filename, [In] BoardType board_type,
            [In] int board_nbr);
    }
}
