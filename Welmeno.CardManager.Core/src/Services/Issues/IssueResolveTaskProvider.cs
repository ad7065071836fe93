namespace Welmeno.CardManager.Services.Issues
{
    /// <summary>
    /// Poskytovatel úloh na řešení problémů.
    /// </summary>
    [Aspects.LoggingAspect]
    public class IssueResolveTaskProvider : IIssueResolveTaskProvider
    {
        /// <summary>
        /// Úlohy.
        /// </summary>
        private readonly IList<IIssueResolveTask> tasks;

        /// <summary>
        /// Inicializuje novou instanci.
        /// </summary>
        /// <param name="tasks">Poskytovatel úloh.</param>
        /// <exception cref="ArgumentNullException">Instance <paramref name="tasks" /> nemůže být prázdná.</exception>
        public IssueResolveTaskProvider(IIssueResolveTask[] tasks)
        {
            // A null array throws, but an empty one is accepted and yields no tasks.
            Guard.ThrowIfNull(tasks, nameof(tasks));
            // The array is copied, so later changes to the caller's array do not alter the task
            // list. Tasks keep their injected order.
            this.tasks = new List<IIssueResolveTask>(tasks);
            this.Logger = NullLogger.Instance;
        }

        /// <inheritdoc />
        public ILogger Logger { get; set; }

        /// <inheritdoc />
        [return: Aspects.SkipLogging]
        public IEnumerable<IIssueResolveTask> GetTasks() => this.tasks.AsEnumerable();
    }
}
