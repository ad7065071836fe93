// Replaces the card management (CCM) web service host: serves CcmSoapEndpoint at /ccm/ccm.asmx,
// from `dotnet run` or started in-process (tests).
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace CcmServer;

/// <summary>
/// Builds the stand-in web app, and starts one in-process on a given address (port 0: a free port).
/// </summary>
public sealed class CcmServerHost : IAsyncDisposable
{
    public const string ServicePath = "/ccm/ccm.asmx";

    private readonly WebApplication _app;

    private CcmServerHost(WebApplication app, CardStore cards, string serviceUrl)
    {
        _app = app;
        Cards = cards;
        ServiceUrl = serviceUrl;
    }

    /// <summary>The cards synchronized to this server.</summary>
    public CardStore Cards { get; }

    /// <summary>The service address to give the client, e.g. http://127.0.0.1:5080/ccm/ccm.asmx.</summary>
    public string ServiceUrl { get; }

    /// <summary>The web app, taking its addresses from the usual ASP.NET Core arguments (--urls).</summary>
    public static WebApplication Build(string[] args, CardStore? cards = null)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddSingleton(cards ?? new CardStore());
        var app = builder.Build();
        app.MapPost(ServicePath, (HttpContext context, CardStore store) => CcmSoapEndpoint.HandleAsync(context, store));
        return app;
    }

    /// <summary>Starts the server on <paramref name="url"/>, by default on a free port of 127.0.0.1.</summary>
    public static async Task<CcmServerHost> StartAsync(string url = "http://127.0.0.1:0")
    {
        var cards = new CardStore();
        var app = Build(["--urls", url], cards);
        await app.StartAsync();
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        return new CcmServerHost(app, cards, address.TrimEnd('/') + ServicePath);
    }

    public async ValueTask DisposeAsync()
    {
        await _app.StopAsync();
        await _app.DisposeAsync();
    }
}
