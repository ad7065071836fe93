/*
 * Reports reader and card environment problems, based on the main window's tree refresh state and
 * its reader list. GetIssueResolve returns a lazy sequence, so the state is read when the caller
 * enumerates it, not when the method is called. Each refresh failure state yields one fixed issue.
 * Otherwise the reader checks run from the most basic to the least basic.
 */
using Castle.Core.Logging;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Resources;
using Welmeno.CardManager.ViewModels;
using Welmeno.Castle.Extensions.Aspects;
using System.Threading;

namespace Welmeno.CardManager.Services.Issues;

[LoggingAspect]
public class ReaderIssueResolveTask : IIssueResolveTask
{
    private const bool DebugOutput = true;
    private readonly IMainWindowContext mainWindowContext;

    /// <summary>
    /// Settable, so a different logger can be assigned. Until then, the constructor's
    /// NullLogger.Instance discards every message.
    /// </summary>
    public ILogger Logger { get; set; }

    public ReaderIssueResolveTask(IMainWindowContext? mainWindowContext)
    {
        Guard.ThrowIfNull(mainWindowContext);
        this.mainWindowContext = mainWindowContext;
        Logger = NullLogger.Instance;
    }

    public IEnumerable<IssueResolveInfo> GetIssueResolve(CancellationToken cancellationToken)
    {
        return CheckReaderAvailable();
    }

    private IEnumerable<IssueResolveInfo> CheckReaderAvailable()
    {
        // Refresh failure states take precedence. NotLoaded returns the shared CardsNotLoaded
        // instance, and UserCanceled and GeneralError each yield one High environment issue.
        switch (mainWindowContext.TreeRefreshState)
        {
            case TreeRefreshState.NotLoaded:
                yield return IssueResolveService.CardsNotLoaded;
                break;
            case TreeRefreshState.UserCanceled:
                yield return new IssueResolveInfo
                {
                    Priority = IssueResolvePriority.High,
                    Type = IssueResolveType.Environment,
                    Message = StringResources.ReaderIssueResolveTask_TreeRefreshState_UserCanceled,
                };
                break;
            case TreeRefreshState.GeneralError:
                yield return new IssueResolveInfo
                {
                    Priority = IssueResolvePriority.High,
                    Type = IssueResolveType.Environment,
                    Message = StringResources.ReaderIssueResolveTask_TreeRefreshState_GeneralError,
                };
                break;
            // For any other state, the checks run in order: no readers, then no card present, then
            // no present card that is supported. Only the first one that holds is reported, so two
            // readers with no cards give just CardNotFound.
            default:
                var cardReaders = mainWindowContext.CardReaders?.ToList();
                if (cardReaders == null || !cardReaders.Any())
                {
                    yield return new IssueResolveInfo
                    {
                        Priority = IssueResolvePriority.High,
                        Type = IssueResolveType.Environment,
                        Message = StringResources.ReaderIssueResolveTask_CardReaderNotFound,
                    };
                }
                else if (!cardReaders.Any(cr => cr.ReaderInfo.IsCardPresent))
                {
                    yield return new IssueResolveInfo
                    {
                        Priority = IssueResolvePriority.High,
                        Type = IssueResolveType.Environment,
                        Message = StringResources.ReaderIssueResolveTask_CardNotFound,
                    };
                }
                else if (!cardReaders.Any(cr => cr.ReaderInfo.IsCardPresent && cr.ReaderInfo.IsCardSupported))
                {
                    yield return new IssueResolveInfo
                    {
                        Priority = IssueResolvePriority.High,
                        Type = IssueResolveType.Environment,
                        Message = StringResources.ReaderIssueResolveTask_CardNotSupported,
                    };
                }
                else if (mainWindowContext.TreeRefreshState == TreeRefreshState.CardError)
                {
                    // Reached only when a supported card is present. One General issue is raised
                    // for each reader whose ReadCardException is set, so this branch may yield
                    // several issues or none.
                    foreach (var cardReader in cardReaders)
                    {
                        if (cardReader.ReadCardException != null)
                        {
                            yield return new IssueResolveInfo
                            {
                                Priority = IssueResolvePriority.High,
                                Type = IssueResolveType.General,
                                Message = string.Format(StringResources.ReaderIssueResolveTask_CardReadError,
                                    cardReader.Name,
                                    cardReader.NavigationId),
                            };
                        }

                    }
                }
                break;
        }
    }
}

/// <summary>
/// A plain holder for reader and card collections; either may be null.
/// </summary>
public class ResolveIssueContext
{
    public IEnumerable<ReaderInfo>? CardReaders { get; set; }
    public IEnumerable<CardInfo>? Cards { get; set; }
}
