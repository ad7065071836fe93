/*
 * Loads IssueResolveInfo items cancellably; FilterIssues narrows any given list depending on
 * whether the standard view is active.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welmeno.CardManager.Services.Issues;

namespace Welmeno.CardManager.Services
{
    public interface IIssueResolveService
    {
        Task<IEnumerable<IssueResolveInfo>> GetIssueResolveAsync(CancellationToken cancellationToken);
        IEnumerable<IssueResolveInfo> FilterIssues(IEnumerable<IssueResolveInfo> originalIssueList, bool isStandardView);
    }
}
