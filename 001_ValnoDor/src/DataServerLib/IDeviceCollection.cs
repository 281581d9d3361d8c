/*
 * Declares an enumerable COM collection of devices with lookup by name.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DataServerLib
{
    [DefaultMember("Item")]
    [TypeIdentifier]
    [Guid("A62B64B0-FB06-4330-97CA-6C795B9F6B57")]
    [ComImport]
    public interface IDeviceCollection : IEnumerable
    {
        /// <summary>
        /// The name is marshalled as a BSTR and the device comes back as a VARIANT object;
        /// DefaultMember marks Item as the default member for late binding.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object get_DeviceByName([In] [MarshalAs(UnmanagedType.BStr)] string str_name);
    }
}
