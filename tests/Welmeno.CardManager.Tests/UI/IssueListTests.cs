using Welmeno.CardManager.Models;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Services.Issues;
using Xunit;

namespace Welmeno.CardManager.Tests.UI;

/// <summary>
/// The issue list: the service gathers the issues of every task the provider holds, hides the
/// extended-view ones in the standard view, and an issue's text is split into text, links and bold.
/// </summary>
public class IssueListTests
{
    private sealed class Task(params IssueResolveInfo[] issues) : IIssueResolveTask
    {
        public IEnumerable<IssueResolveInfo> GetIssueResolve(CancellationToken cancellationToken) => issues;
    }

    [Theory]
    [InlineData(true, "no reader")]
    [InlineData(false, "no reader|certificate chain")]
    public async System.Threading.Tasks.Task IssuesOfAllTasksAreListedAndFilteredByView(bool standardView, string expected)
    {
        var service = new IssueResolveService(new IssueResolveTaskProvider(new IIssueResolveTask[]
        {
            new Task(new IssueResolveInfo { Message = "no reader" }),
            new Task(),
            new Task(new IssueResolveInfo { Message = "certificate chain", ExtendedViewVisibleOnly = true }),
        }));

        var issues = service.FilterIssues(await service.GetIssueResolveAsync(CancellationToken.None), standardView);

        Assert.Equal(expected, string.Join("|", issues.Select(i => i.Message)));
    }

    [Fact]
    public void IssueTextIsSplitIntoTextLinksAndBold()
    {
        var items = new ResourceTextService().Parse(
            "PIN of {action command=\"NavigateCardCommand\" text=\"card 12\" parameter=\"#12#\"} is {bold text=\"blocked\"}.{lineBreak}Unblock it.").ToList();

        Assert.Equal(
            "Text:PIN of |Action:card 12|Text: is |Bold:blocked|Text:." + Environment.NewLine + "Unblock it.",
            string.Join("|", items.Select(i => $"{i.TextItemType}:{i.Text}")));
        var link = Assert.IsType<ActionResourceTextItem>(items[1]);
        Assert.Equal(("NavigateCardCommand", "#12#"), (link.CommandName, link.CommandParameter));
    }
}
