/*
 * Exception type that carries no message or data of its own.
 */
using System;

namespace ValnoDor.Models
{
    public class ConnectionFailedException: Exception
    {
        public ConnectionFailedException() : base()
        {

        }
    }
}
