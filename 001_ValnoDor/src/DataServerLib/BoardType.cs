/*
 * Lists the board kinds passed to IDataServer.CreateDaqObject; the implicit values 0 to 2 cross
 * COM by number.
 */
using System;
using System.Runtime.InteropServices;

namespace DataServerLib
{
    [Guid("359FD4B6-2E71-4FCB-B59D-0962D623D131")]
    [TypeIdentifier("0f22982f-f8b2-4605-8f6d-2922770b9087", "DataServerLib.BoardType")]
    public enum BoardType
    {
        brdKistler5691A1,
        brdKistler5695A1,
        brdMCC1602_16
    }
}
