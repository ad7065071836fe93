/*
 * Exception carrying a message, optionally wrapping an inner exception, with no state beyond the
 * base Exception.
 */
using System;

namespace SyncCCM.Models
{
    public class AppSettingsException : Exception
    {
        public AppSettingsException(string message)
            : base(message)
        {
        }
        
        public AppSettingsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
