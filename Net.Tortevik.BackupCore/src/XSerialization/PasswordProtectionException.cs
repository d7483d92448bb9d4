/*
 * Signals that a protected property could not be encrypted or decrypted, and keeps the underlying
 * exception as its cause.
 */
using System;

namespace Net.Tortevik.BackupCore.XSerialization
{
    public class PasswordProtectionException : Exception
    {
        public PasswordProtectionException(string message, Exception cause)
            : base(message, cause)
        {
        }
    }
}
