// Stand-in for the support REST API (svc-support) that SupportServiceClient calls:
// creates tickets, takes their attachments and ends them, keeping everything in memory.
// The client's SupportServiceUrl is this server's address followed by /tickets.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace SupportServer;

/// <summary>
/// Builds and starts the support server.
/// </summary>
public static class SupportServerApp
{
    /// <summary>
    /// Builds the app from command-line arguments (e.g. <c>--urls http://127.0.0.1:5080</c>).
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddSingleton<TicketStore>();
        var app = builder.Build();

        // POST /tickets: JSON { contactInfo, description, systemInfo } -> { ticketId }
        app.MapPost("/tickets", (CreateTicketRequest request, TicketStore store) =>
        {
            var ticket = store.Create(request);
            return Results.Ok(new CreateTicketResponse(ticket.Id));
        });

        // POST /tickets/{id}/attachments: the file as application/octet-stream, its name in the File-Name header.
        app.MapPost("/tickets/{id}/attachments", async (string id, HttpRequest httpRequest, TicketStore store) =>
        {
            var fileName = httpRequest.Headers["File-Name"].ToString();
            if (string.IsNullOrEmpty(fileName))
            {
                return Results.BadRequest("File-Name header missing.");
            }

            using var content = new MemoryStream();
            await httpRequest.Body.CopyToAsync(content);
            return Answer(store.AddAttachment(id, fileName, content.ToArray()));
        });

        // POST /tickets/{id}/end
        app.MapPost("/tickets/{id}/end", (string id, TicketStore store) => Answer(store.End(id)));

        return app;
    }

    /// <summary>
    /// Builds the app and starts it listening on <paramref name="url"/>; the caller stops and disposes it.
    /// </summary>
    public static WebApplication Start(string url)
    {
        var app = Build(new[] { "--urls", url });
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    private static IResult Answer(TicketChange change) => change switch
    {
        TicketChange.Done => Results.NoContent(),
        TicketChange.NotFound => Results.NotFound(),
        _ => Results.Conflict("The ticket has ended."),
    };
}
