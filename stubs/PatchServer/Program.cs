// Stand-in for the patch and download servers (patches.example, downloads.example): serves one
// folder as static files over http://127.0.0.1:80 and https://127.0.0.1:443, whatever the Host.
// Usage: dotnet PatchServer.dll <folder> <server.pfx> [pfx password]
using System.Net;
using Microsoft.Extensions.FileProviders;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: PatchServer <folder> <server.pfx> [pfx password]");
    return 2;
}

string folder = Path.GetFullPath(args[0]);
string pfx = args[1];
string password = args.Length > 2 ? args[2] : "";

// args are not handed to the builder: a path starting with "/" would be read as a config switch.
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = folder });
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.Listen(IPAddress.Loopback, 80);
    kestrel.Listen(IPAddress.Loopback, 443, listen => listen.UseHttps(pfx, password));
});

var app = builder.Build();
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(folder),
    ServeUnknownFileTypes = true,
    DefaultContentType = "application/octet-stream",
});
app.Run();
return 0;
