/*
 * Drives the support client through a whole ticket over HTTP: create, attach zipped logs, end. It
 * then reads what the server stored from its TicketStore. InitializeAsync starts the server,
 * writes its real address into SupportServiceUrl, and only then builds the container with
 * RestApiWindsorInstaller. DisposeAsync disposes the container, stops the server, and deletes the
 * temporary log directory.
 */
using System.Configuration;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using SupportServerApp = SupportServer.SupportServerApp;
using TicketStore = SupportServer.TicketStore;
using Welmeno.CardManager.Infrastructure;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Services.ApiGateways;
using Xunit;

namespace Welmeno.CardManager.Tests.Core;

/// <summary>
/// The support client as the program's container builds it (RestApiWindsorInstaller, SupportServiceUrl from
/// appSettings), against the support stand-in started in-process on a free port.
/// </summary>
[Collection("Static state")] // writes appSettings, which the composition-root tests write and read
public sealed class SupportServiceClientTests : IAsyncLifetime
{
    private WebApplication server = null!;
    private WindsorContainer container = null!;
    private readonly string logDirectory = Directory.CreateTempSubdirectory("core-support-").FullName;

    public Task InitializeAsync()
    {
        // Port 0 lets the system pick a free port, and server.Urls then holds the bound address.
        server = SupportServerApp.Start("http://127.0.0.1:0");
        ConfigurationManager.AppSettings["SupportServiceUrl"] = server.Urls.Single() + "/tickets";

        container = new WindsorContainer();
        container.Register(Component.For<IServiceLocator>().Instance(new WindsorServiceLocator(container)));
        container.Install(new RestApiWindsorInstaller());
        return Task.CompletedTask;
    }

    public async Task DisposeAsync()
    {
        container.Dispose();
        await server.DisposeAsync();
        Directory.Delete(logDirectory, true);
    }

    [Fact]
    public async Task Ticket_IsCreatedGivenTheZippedLogsAndEnded()
    {
        var logFile = Path.Combine(logDirectory, "cardmanager.log");
        File.WriteAllText(logFile, "2026-01-01 INFO started");
        // The log is zipped with ZipArchiveService, and the attachment the server stores must hold
        // exactly these bytes.
        var zippedLogs = new ZipArchiveService().Compress(new[] { logFile });
        var client = container.Resolve<ISupportServiceClient>();

        var response = await client.CreateTicketAsync(new CreateTicketRequest
        {
            ContactInfo = new ContactInformation { FirstName = "Jana", LastName = "Nová", Email = "jana@example.test", Phone = "+420 123" },
            Description = "Card not read",
            SystemInfo = new SystemInformation { ApplicationId = "app", ApplicationVersion = "1.0", OsVersion = "os", DeviceId = "" }
        });
        // AddAttachment and EndTicket take the id the server returned.
        await client.AddAttachment(response.TicketId, "logs.zip", zippedLogs);
        await client.EndTicket(response.TicketId);

        Assert.True(server.Services.GetRequiredService<TicketStore>().TryGet(response.TicketId, out var ticket));
        Assert.Equal("Card not read", ticket.Request.Description);
        Assert.Equal("jana@example.test", ticket.Request.ContactInfo.Email);
        Assert.Equal("1.0", ticket.Request.SystemInfo.ApplicationVersion);
        var attachment = Assert.Single(ticket.Attachments);
        Assert.Equal("logs.zip", attachment.FileName);
        Assert.Equal(zippedLogs, attachment.Content);
        Assert.True(ticket.Ended);
    }

    [Fact]
    public async Task ServerRefusal_IsRaisedToTheCaller()
    {
        var client = container.Resolve<ISupportServiceClient>();
        var response = await client.CreateTicketAsync(new CreateTicketRequest { Description = "x" });
        await client.EndTicket(response.TicketId);

        // Attaching to an ended ticket gets 409 Conflict, and ending an unknown id gets 404. The
        // client must raise both as HttpRequestException with StatusCode set.
        var ended = await Assert.ThrowsAsync<HttpRequestException>(() => client.AddAttachment(response.TicketId, "logs.zip", new byte[] { 1 }));
        var unknown = await Assert.ThrowsAsync<HttpRequestException>(() => client.EndTicket("no-such-ticket"));

        Assert.Equal(System.Net.HttpStatusCode.Conflict, ended.StatusCode);
        Assert.Equal(System.Net.HttpStatusCode.NotFound, unknown.StatusCode);
    }
}
