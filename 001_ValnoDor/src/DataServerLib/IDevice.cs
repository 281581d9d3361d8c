using System.Runtime.InteropServices;

namespace DataServerLib
{
    /// <summary>
    /// Base interface of every device in the collection. No member of it is called.
    /// </summary>
    [Guid("5D0F1A63-8C2E-4B7A-9E41-3F6B2C8D7A10")]
    [TypeIdentifier]
    [ComImport]
    public interface IDevice
    {
    }
}
