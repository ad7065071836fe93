namespace Welmeno.CardManager.Services.Issues
{
    /// <summary>
    /// Úloha vyhodnocení problémů.
    /// </summary>
    public interface IIssueResolveTask
    {
        /// <summary>
        /// Vrátí nalezené problémy.
        /// </summary>
        IEnumerable<IssueResolveInfo> GetIssueResolve(CancellationToken cancellationToken);
    }

    /// <summary>
    /// Poskytovatel úloh vyhodnocení problémů.
    /// </summary>
    public interface IIssueResolveTaskProvider
    {
        /// <summary>
        /// Vrátí všechny úlohy.
        /// </summary>
        IEnumerable<IIssueResolveTask> GetTasks();
    }

    /// <summary>
    /// Priorita problému.
    /// </summary>
    public enum IssueResolvePriority
    {
        High,
        Error,
        Critical
    }

    /// <summary>
    /// Druh problému.
    /// </summary>
    public enum IssueResolveType
    {
        General,
        Environment,
        FailedValidation,
        CertificateHealth,
        PinStatus,
        ResetCard,
        UserActionable
    }
}
