/*
 * Produces one diagnostics record per connected smart card reported by the device class service,
 * each holding ten name/value pairs that describe the device and its driver. The service comes in
 * through the constructor and is required. If it returns null, the method returns an empty list
 * instead of failing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Castle.Core.Logging;
using Welmeno.Castle.Extensions.Aspects;

namespace Welmeno.CardManager.Services.Diagnostics
{
    [LoggingAspect]
    public class ReadersConnectedDiagnosticsTask : IDiagnosticsTask
    {
        private readonly IDeviceClassService deviceClassService;

        /// <summary>
        /// Defaults to NullLogger, so the task works when no logger is injected.
        /// </summary>
        public ILogger Logger { get; set; }

        public ReadersConnectedDiagnosticsTask(IDeviceClassService deviceClassService)
        {
            // Guard rejects a null service here, which lets GetDiagnostics call it without a
            // check.
            Guard.ThrowIfNull(deviceClassService, nameof(deviceClassService));

            this.deviceClassService = deviceClassService;
            Logger = NullLogger.Instance;
        }

        public IEnumerable<DiagnosticsInfo> GetDiagnostics(CancellationToken cancellationToken)
        {
            var result = new List<DiagnosticsInfo>();

            // Only a null result returns early; an empty collection simply produces an empty list.
            var cards = deviceClassService.GetSmartCardsConnected();
            if (cards == null)
                return result;

            // AddRange enumerates the Select once, so every record is built here with the card
            // values copied in at that moment.
            result.AddRange(cards.Select(r => new DiagnosticsInfo
            {
                Type = DiagnosticsType.ReaderConnected,
                Items = new List<DiagnosticsItem>
                    {
                        new DiagnosticsItem
                        {
                            // The labels are fixed English text and appear in this order; values
                            // pass through unchanged, so a null field stays null.
                            Name = "Device name",
                            Value = r.DeviceName
                        },
                        new DiagnosticsItem
                        {
                            Name = "Provider name",
                            Value = r.ProviderName
                        },
                        new DiagnosticsItem
                        {
                            Name = "Driver date",
                            Value = r.DriverDate
                        },
                        new DiagnosticsItem
                        {
                            Name = "Driver version",
                            Value = r.DriverVersion
                        },
                        new DiagnosticsItem
                        {
                            Name = "Class ID",
                            Value = r.ClassId
                        },
                        new DiagnosticsItem
                        {
                            Name = "Device ID",
                            Value = r.DeviceId
                        },
                        new DiagnosticsItem
                        {
                            Name = "Driver reference",
                            Value = r.DriverReference
                        },
                        new DiagnosticsItem
                        {
                            Name = "Inf file",
                            Value = r.InfFile
                        },
                        new DiagnosticsItem
                        {
                            Name = "Service",
                            Value = r.Service
                        },
                        new DiagnosticsItem
                        {
                            Name = "Driver file",
                            Value = r.DriverFile
                        },
                    }
            }));

            return result;
        }
    }
}
