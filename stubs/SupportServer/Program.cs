// Stand-in for the support REST API (svc-support) that SupportServiceClient calls.
// Start: dotnet run --project stubs/SupportServer -- --urls http://127.0.0.1:PORT
SupportServer.SupportServerApp.Build(args).Run();
