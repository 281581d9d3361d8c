/*
 * Adds nothing to Exception; callers tell this failure apart by type alone.
 */
using System;

namespace SelviVel.Exceptions
{
    public class ConnectionFailedException : Exception
    {
    }
}
