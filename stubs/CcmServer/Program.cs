// Replaces the card management (CCM) web service: `dotnet run --project stubs/CcmServer -- --urls http://127.0.0.1:5080`.
CcmServer.CcmServerHost.Build(args).Run();
