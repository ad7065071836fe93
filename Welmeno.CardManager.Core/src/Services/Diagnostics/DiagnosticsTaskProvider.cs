namespace Welmeno.CardManager.Services.Diagnostics
{
    /// <summary>
    /// Poskytovatel úloh diagnostikace problémů.
    /// </summary>
    [Aspects.LoggingAspect]
    public class DiagnosticsTaskProvider : IDiagnosticsTaskProvider
    {
        /// <summary>
        /// Úlohy.
        /// </summary>
        private readonly IList<IDiagnosticsTask> tasks;

        /// <summary>
        /// Inicializuje novou instanci.
        /// </summary>
        /// <param name="tasks">Poskytovatel úloh.</param>
        /// <exception cref="ArgumentNullException">Instance <paramref name="tasks" /> nemůže být prázdná.</exception>
        public DiagnosticsTaskProvider(IDiagnosticsTask[] tasks)
        {
            // A null array throws, but an empty one is accepted and yields no tasks.
            Guard.ThrowIfNull(tasks, nameof(tasks));
            // The array is copied, so later changes to the caller's array do not alter the task
            // list. Tasks keep their injected order.
            this.tasks = new List<IDiagnosticsTask>(tasks);
            this.Logger = NullLogger.Instance;
        }

        /// <inheritdoc />
        public ILogger Logger { get; set; }

        /// <inheritdoc />
        [return: Aspects.SkipLogging]
        public IEnumerable<IDiagnosticsTask> GetTasks() => this.tasks.AsEnumerable();
    }

    /// <summary>
    /// Informace o souboru.
    /// </summary>
    public class FileInfo
    {
        /// <summary>
        /// Získá nebo nastaví název.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Získá nebo nastaví pbitnost.
        /// </summary>
        public BitsEnum Bits { get; set; }

        /// <inheritdoc />
        public override string ToString() => $"{{Name={this.Name},Bits={this.Bits}}}";
    }
}
