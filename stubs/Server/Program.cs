// Starts the stand-in for the video service and the other servers the app reaches, e.g.
//   dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
Dalrero.Server.VideoService.Create(args).Run();
