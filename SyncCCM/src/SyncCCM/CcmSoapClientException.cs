/*
 * Carries a failed web-service result code and its error text in one formatted exception message.
 */
using CcmSoapServiceReference;
using NLog;
using System;
using System.ServiceModel;

namespace SyncCCM
{
    public class CcmSoapClientException : Exception
    {
        public CcmSoapClientException(int error, string message)
            : base($"WS method returned error {error} - {message}")
        { 
        }
    }
}
