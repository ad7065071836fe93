/*
 * Collects issue entries from several task providers at once and flattens them into one sequence.
 * It can also hide entries that belong only in the extended view. CardsNotLoaded is a predefined
 * high-priority validation issue shared through a static field.
 */
using Welmeno.CardManager.Resources;
using Welmeno.CardManager.Services.Issues;
using Welmeno.Castle.Extensions.Aspects;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Welmeno.CardManager.Services
{
    [LoggingAspect]
    public class IssueResolveService : IIssueResolveService
    {
        /// <summary>
        /// Static initializers run once, at type initialization, so Message holds the resource
        /// string from the culture active at that moment.
        /// </summary>
        public static IssueResolveInfo CardsNotLoaded = new IssueResolveInfo()
        {
            Priority = IssueResolvePriority.High,
            Type = IssueResolveType.FailedValidation,
            Message = StringResources.IssueResolveService_CardsNotLoaded
        };

        private readonly IIssueResolveTaskProvider issueResolveTaskProvider;

        public global::Castle.Core.Logging.ILogger Logger { get; set; }

        public IssueResolveService(IIssueResolveTaskProvider issueResolveTaskProvider)
        {
            Guard.ThrowIfNull(issueResolveTaskProvider, nameof(issueResolveTaskProvider));
            this.issueResolveTaskProvider = issueResolveTaskProvider;
            Logger = global::Castle.Core.Logging.NullLogger.Instance;
        }

        public async Task<IEnumerable<IssueResolveInfo>> GetIssueResolveAsync(CancellationToken cancellationToken)
        {
            // ToList runs inside Task.Run, so each provider's sequence is fully enumerated on the
            // thread pool rather than later on the caller's thread. The token also stops tasks
            // that have not started yet.
            var tasks = issueResolveTaskProvider.GetTasks().Select(t => Task.Run(() => t.GetIssueResolve(cancellationToken).ToList(), cancellationToken));

            var results = await Task.WhenAll(tasks).ConfigureAwait(false);
            return results.SelectMany(r => r);
        }

        /// <summary>
        /// In the standard view, issues flagged ExtendedViewVisibleOnly are dropped. Otherwise the
        /// list is returned as given. Where is lazy, so the filter runs again on each enumeration.
        /// </summary>
        public IEnumerable<IssueResolveInfo> FilterIssues(IEnumerable<IssueResolveInfo> originalIssueList, bool isStandardView)
        {
            if(isStandardView)
            {
                return originalIssueList.Where(i => !i.ExtendedViewVisibleOnly);
            }
            else
            {
                return originalIssueList;
            }
        }
    }
}
