// Stands in for the company's servers: the ASMX web services the app calls, the device database
// downloads, GetImage.aspx for photos, and the blob storage that photos and documents go to.
// Start: dotnet run --project stubs/SyncServer -- --urls http://127.0.0.1:5080 [--data FOLDER]
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using NormeTix.Models;
using NormeTix.Services;

namespace SyncServer
{
    public static class Program
    {
        public static void Main(string[] args) => Create(args).Run();

        /// <summary>
        /// The server, not yet started. Its store (one of its services) is made anew in the data
        /// folder ("--data", by default "data" beside the program) from the seed.json beside the program.
        /// </summary>
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var store = new Store(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data"), Path.Combine(AppContext.BaseDirectory, "seed.json"));
            builder.Services.AddSingleton(store);
            var app = builder.Build();
            var operations = new Operations(store);
            var types = new FileExtensionContentTypeProvider();

            app.MapPost("/{service}.asmx", (HttpContext context, string service) => Soap.Handle(context, service, operations.Invoke));

            app.MapGet("/builds/{file}", (string file) => Results.File(Path.Combine(store.Folder, "builds", Path.GetFileName(file)), "application/zip"));

            app.MapGet("/GetImage.aspx", (int id) =>
            {
                var photo = (Photo)store.Find(store.Table(nameof(Photo)), id);
                var file = Path.Combine(store.Folder, "photos", id + Path.GetFileName(photo?.FileExtension ?? ""));
                return photo == null || !File.Exists(file) ? Results.NotFound() : Results.File(file, types.TryGetContentType(file, out var type) ? type : "application/octet-stream");
            });

            // Common.asmx/GetThirdPartyInfo: the photo and document storage addresses, each encrypted
            // with a key made from the device id as ThirdPartyInfoService makes it.
            app.MapPost("/Common.asmx/GetThirdPartyInfo", async (HttpContext context) =>
            {
                var credentials = JObject.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync())["creds"];
                if (store.Authenticate((string)credentials?["user"], (string)credentials?["pwHash"]) == null) return Results.Unauthorized();
                var deviceId = (string)credentials["deviceId"] ?? "";
                var expiry = Uri.EscapeDataString(DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-ddTHH:mm:ssZ"));
                string Address(string container) => $"{context.Request.Scheme}://{context.Request.Host}/blobs/{container}?sv=2020-08-04&se={expiry}&sr=c&sp=racwdl&sig=local";
                string Key(int hashes)
                {
                    var hash = Encoding.UTF8.GetBytes(deviceId);
                    for (var i = 0; i < hashes; i++) hash = SHA256.HashData(hash);
                    return Convert.ToBase64String(hash).ToLower();
                }
                // The core's EncryptionService, the counterpart of the app's decryption.
                var encryption = new EncryptionService();
                return Results.Json(new { d = new { AutoPilot = encryption.SimpleEncryptWithPassword(Address("photos"), Key(1)), Documents = encryption.SimpleEncryptWithPassword(Address("documents"), Key(2)) } }, new JsonSerializerOptions());
            });

            // Blob storage at the addresses GetThirdPartyInfo hands out: put, get and properties.
            app.MapMethods("/blobs/{container}/{**name}", new[] { "GET", "HEAD", "PUT" }, async (HttpContext context, string container, string name) =>
            {
                var root = Path.GetFullPath(Path.Combine(store.Folder, "blobs"));
                var file = Path.GetFullPath(Path.Combine(root, container, name));
                if (!file.StartsWith(root + Path.DirectorySeparatorChar)) return Results.BadRequest();
                if (context.Request.Method == "PUT")
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    using (var stream = File.Create(file)) await context.Request.Body.CopyToAsync(stream);
                    context.Response.StatusCode = StatusCodes.Status201Created;
                }
                else if (!File.Exists(file))
                {
                    context.Response.Headers["x-ms-error-code"] = "BlobNotFound";
                    return Results.NotFound();
                }
                var info = new FileInfo(file);
                var headers = context.Response.Headers;
                headers["Content-MD5"] = Convert.ToBase64String(MD5.HashData(File.ReadAllBytes(file)));
                headers.ETag = $"\"0x{info.LastWriteTimeUtc.Ticks:X}\"";
                headers.LastModified = info.LastWriteTimeUtc.ToString("R");
                headers["x-ms-blob-type"] = "BlockBlob";
                if (context.Request.Method == "PUT") return Results.Empty;
                headers.ContentLength = info.Length;
                return context.Request.Method == "HEAD" ? Results.Empty : Results.File(file, "application/octet-stream");
            });

            return app;
        }
    }
}
