// Stand-in for the Zalrania portal server (not rebuilt): serves a data folder of models by path, whatever Host the request names.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

// Data folder:
//   models/<id>/descriptor.json  the ModelDescriptor the portal returns; "{host}" is replaced by the scheme://host the request named
//   models/<id>/password.txt     optional: 401 with the public descriptor until the "password" header matches
//   models/<id>/removed          optional marker: 410
//   files/...                    any other path: /snapshots/x → files/snapshots/x ("=s<size>" suffix ignored)
//   mounts.txt                   optional lines "<url prefix> <folder relative to the data folder>" (e.g. a pack served from src/)
//   version.txt                  optional: latest app version; newer than the asked one → 200, else 204
public static class PortalServer
{
	public static string Url { get; private set; }
	public static string DataDir { get; private set; }
	public static string LatestAppVersion;
	public static bool verbose = true;
	public static int delayMs;
	public static readonly ConcurrentDictionary<string, List<string>> syncLists = new ConcurrentDictionary<string, List<string>>();

	private static readonly List<KeyValuePair<string, string>> mounts = new List<KeyValuePair<string, string>>();
	private static readonly FileExtensionContentTypeProvider contentTypes = new FileExtensionContentTypeProvider();

	public static void Main(string[] args)
	{
		string data = null;
		int port = 8750;
		for (int i = 0; i + 1 < args.Length; i++)
		{
			if (args[i] == "--data") data = args[++i];
			else if (args[i] == "--port") port = int.Parse(args[++i]);
		}
		WebApplication app = Start(data ?? FindDataDir(), port);
		Console.WriteLine("Portal >> listening on " + Url + " (data " + DataDir + ")");
		app.WaitForShutdown();
	}

	// The data folder beside this source file, else stubs/Portal/data looked for upward from the program and the working folder.
	public static string FindDataDir()
	{
		string beside = Path.Combine(SourceDir(), "data");
		if (Directory.Exists(Path.Combine(beside, "models"))) return beside;
		foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
		{
			for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
			{
				string candidate = Path.Combine(dir.FullName, "stubs", "Portal", "data");
				if (Directory.Exists(Path.Combine(candidate, "models"))) return candidate;
			}
		}
		throw new DirectoryNotFoundException("Portal data folder not found");
	}

	private static string SourceDir([CallerFilePath] string source = "")
	{
		return Path.GetDirectoryName(source) ?? ".";
	}

	public static WebApplication Start(string dataDir, int port = 0)
	{
		DataDir = Path.GetFullPath(dataDir);
		string versionFile = Path.Combine(DataDir, "version.txt");
		LatestAppVersion = File.Exists(versionFile) ? File.ReadAllText(versionFile).Trim() : null;
		syncLists.Clear();
		mounts.Clear();
		string mountFile = Path.Combine(DataDir, "mounts.txt");
		if (File.Exists(mountFile))
		{
			foreach (string line in File.ReadAllLines(mountFile))
			{
				string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 2 && !parts[0].StartsWith("#")) mounts.Add(new KeyValuePair<string, string>(parts[0].TrimEnd('/') + "/", Path.GetFullPath(Path.Combine(DataDir, parts[1]))));
			}
		}
		mounts.Add(new KeyValuePair<string, string>("/", Path.Combine(DataDir, "files")));

		WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = DataDir });
		builder.Logging.ClearProviders();
		builder.WebHost.UseUrls("http://127.0.0.1:" + port);
		WebApplication app = builder.Build();

		app.Use(async (context, next) =>
		{
			if (delayMs > 0) await Task.Delay(delayMs);
			await next();
			if (verbose) Console.WriteLine("Portal >> " + context.Request.Method + " " + context.Request.Host + context.Request.Path + context.Request.QueryString + " >> " + context.Response.StatusCode);
		});

		app.MapGet("/api/model/updated", (HttpRequest request) =>
		{
			JsonArray list = new JsonArray();
			foreach (string id in request.Query["id"])
			{
				JsonObject descriptor = ReadDescriptor(id, request);
				if (descriptor == null || File.Exists(ModelFile(id, "removed"))) continue;
				list.Add(new JsonObject { ["modelId"] = id, ["title"] = descriptor["title"]?.DeepClone(), ["hasPassword"] = File.Exists(ModelFile(id, "password.txt")), ["updated"] = descriptor["updated"]?.DeepClone() });
			}
			return Results.Text(list.ToJsonString(), "application/json");
		});

		app.MapGet("/api/model/sync/code", () =>
		{
			string code;
			do { code = Random.Shared.Next(100000, 1000000).ToString(); } while (!syncLists.TryAdd(code, new List<string>()));
			return Results.Text(new JsonObject { ["id"] = code }.ToJsonString(), "application/json");
		});

		app.MapPut("/api/model/sync/{code}", async (string code, HttpRequest request) =>
		{
			string body = await new StreamReader(request.Body).ReadToEndAsync();
			List<string> ids;
			try { ids = JsonSerializer.Deserialize<List<string>>(body); }
			catch (JsonException) { return Results.BadRequest(); }
			syncLists[code] = ids ?? new List<string>();
			return Results.Ok();
		});

		app.MapGet("/api/model/sync/{code}", (string code) =>
			syncLists.TryGetValue(code, out List<string> ids) ? Results.Text(JsonSerializer.Serialize(ids), "application/json") : Results.NotFound());

		app.MapGet("/api/model/{id}", (string id, HttpRequest request) =>
		{
			JsonObject descriptor = ReadDescriptor(id, request);
			if (descriptor == null) return Results.NotFound();
			if (File.Exists(ModelFile(id, "removed"))) return Results.StatusCode(410);
			string passwordFile = ModelFile(id, "password.txt");
			if (File.Exists(passwordFile))
			{
				descriptor["hasPassword"] = true;
				if (request.Headers["password"].ToString() != File.ReadAllText(passwordFile).Trim())
				{
					foreach (string hidden in new[] { "packId", "packPath" }) descriptor.Remove(hidden);
					return Results.Text(descriptor.ToJsonString(), "application/json", Encoding.UTF8, 401);
				}
			}
			return Results.Text(descriptor.ToJsonString(), "application/json");
		});

		app.MapGet("/api/version/last/mobile/kubityvr/{version}", (string version) =>
			IsNewer(LatestAppVersion, version) ? Results.Text(new JsonObject { ["version"] = LatestAppVersion }.ToJsonString(), "application/json") : Results.NoContent());

		app.MapGet("/{**path}", (string path, HttpRequest request, HttpResponse response) => ServeFile("/" + path, request, response));

		app.StartAsync().GetAwaiter().GetResult();
		string address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
		Url = address.TrimEnd('/');
		return app;
	}

	private static string ModelFile(string id, string name)
	{
		return Path.Combine(DataDir, "models", id, name);
	}

	private static JsonObject ReadDescriptor(string id, HttpRequest request)
	{
		if (string.IsNullOrEmpty(id) || id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || id.Contains("..")) return null;
		string file = ModelFile(id, "descriptor.json");
		if (!File.Exists(file)) return null;
		return JsonNode.Parse(File.ReadAllText(file).Replace("{host}", request.Scheme + "://" + request.Host)).AsObject();
	}

	private static bool IsNewer(string latest, string asked)
	{
		if (string.IsNullOrEmpty(latest)) return false;
		if (Version.TryParse(latest, out Version l) && Version.TryParse(asked, out Version a)) return l > a;
		return string.CompareOrdinal(latest, asked) > 0;
	}

	private static async Task<IResult> ServeFile(string path, HttpRequest request, HttpResponse response)
	{
		path = Regex.Replace(path, "=s[0-9]+$", string.Empty);
		if (path.Contains("..")) return Results.NotFound();
		foreach (KeyValuePair<string, string> mount in mounts)
		{
			if (!path.StartsWith(mount.Key, StringComparison.Ordinal)) continue;
			string file = Path.GetFullPath(Path.Combine(mount.Value, path.Substring(mount.Key.Length)));
			if (!file.StartsWith(mount.Value, StringComparison.Ordinal) || !File.Exists(file)) continue;

			byte[] bytes = await File.ReadAllBytesAsync(file);
			string extension = Path.GetExtension(file);
			if (!contentTypes.TryGetContentType(file, out string type)) type = "application/octet-stream";
			if ((extension == ".bin" || extension == ".json") && request.Headers.AcceptEncoding.ToString().Contains("gzip"))
			{
				using (MemoryStream zipped = new MemoryStream())
				{
					using (GZipStream gzip = new GZipStream(zipped, CompressionLevel.Fastest, true)) gzip.Write(bytes, 0, bytes.Length);
					bytes = zipped.ToArray();
				}
				response.Headers.ContentEncoding = "gzip";
			}
			return Results.Bytes(bytes, type);
		}
		return Results.NotFound();
	}
}
