// Stand-in for the support REST API (svc-support): the tickets it keeps, in memory.
using System.Collections.Concurrent;

namespace SupportServer;

/// <summary>Contact details sent with a ticket.</summary>
public record ContactInformation(string FirstName, string LastName, string Email, string Phone);

/// <summary>System details sent with a ticket.</summary>
public record SystemInformation(string ApplicationId, string ApplicationVersion, string OsVersion, string DeviceId);

/// <summary>A request to create a ticket.</summary>
public record CreateTicketRequest(ContactInformation ContactInfo, string Description, SystemInformation SystemInfo);

/// <summary>The answer to a created ticket.</summary>
public record CreateTicketResponse(string TicketId);

/// <summary>A file attached to a ticket.</summary>
public record Attachment(string FileName, byte[] Content);

/// <summary>Outcome of a change to a ticket.</summary>
public enum TicketChange
{
    Done,
    NotFound,
    Ended
}

/// <summary>
/// One ticket: what was reported, its attachments, and whether it has ended.
/// </summary>
public class Ticket
{
    public Ticket(string id, CreateTicketRequest request)
    {
        Id = id;
        Request = request;
    }

    public string Id { get; }

    public CreateTicketRequest Request { get; }

    public List<Attachment> Attachments { get; } = new();

    public bool Ended { get; set; }
}

/// <summary>
/// The tickets, by id. Attachments and the end are refused for unknown or ended tickets.
/// </summary>
public class TicketStore
{
    private readonly ConcurrentDictionary<string, Ticket> tickets = new();

    public Ticket Create(CreateTicketRequest request)
    {
        var ticket = new Ticket(Guid.NewGuid().ToString("N"), request);
        tickets[ticket.Id] = ticket;
        return ticket;
    }

    public bool TryGet(string id, out Ticket ticket) => tickets.TryGetValue(id, out ticket);

    public TicketChange AddAttachment(string id, string fileName, byte[] content) =>
        Change(id, ticket => ticket.Attachments.Add(new Attachment(fileName, content)));

    public TicketChange End(string id) => Change(id, ticket => ticket.Ended = true);

    private TicketChange Change(string id, Action<Ticket> change)
    {
        if (!tickets.TryGetValue(id, out var ticket))
        {
            return TicketChange.NotFound;
        }

        lock (ticket)
        {
            if (ticket.Ended)
            {
                return TicketChange.Ended;
            }

            change(ticket);
            return TicketChange.Done;
        }
    }
}
