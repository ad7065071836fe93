/*
 * GetProperties returns ReportFilesProperties, which the other methods take to list attachment or
 * operational files, optionally with the log, or to name the diagnostic file.
 */
using System.Collections.Generic;

namespace Welmeno.CardManager.Services
{
    public interface IReportService
    {
        IList<string> GetAttachmentsFilesList(bool appendLog, ReportFilesProperties properties);
        string GetDiagnosticFileName(ReportFilesProperties properties);
        IList<string> GetOperationalFilesList(bool appendLog, ReportFilesProperties properties);
        ReportFilesProperties GetProperties();
    }
}
