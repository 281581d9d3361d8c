/*
 * Login failure exception carrying WasForced, fixed at construction and read-only afterwards.
 */
using System;

namespace SelviVel.Exceptions
{
    public class LoginFailedException : Exception
    {
        public LoginFailedException(bool wasForced)
        {
            WasForced = wasForced;
        }

        public bool WasForced { get; }
    }
}
