using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zalrania.App;
using Zalrania.MobileInterop;
using Zalrania.Player;
using Zalrania.SharedFetcher.Descriptors;
using Zalrania.SharedFetcher.Tools;
using Zalrania.Utils.Tools;
using Error = Zalrania.SharedFetcher.Tools.FetchManager.ErrorSource;

namespace Zalrania.Tests
{
	public class FetchTests : TestHost
	{
		const string Domain = "http://www.zalrania.com";
		/// <summary>
		/// An empty behaviour, only there to host coroutines.
		/// </summary>
		class Runner : MonoBehaviour { }
		/// <summary>
		/// Kept so Dispose can restore the server's latest version after AppVersionCheck changes
		/// it.
		/// </summary>
		readonly string appVersion;

		public FetchTests()
		{
			// xUnit builds a new instance for each test, so this runs before every test.
			PortalFixture.Use();
			appVersion = PortalServer.LatestAppVersion;
			// as Dispatcher.Awake sets them
			FetchManager.requestTokenName = "x-mobile-token";
			FetchManager.requestTokenValue = "YOUR_MOBILE_TOKEN";
			FetchManager.requestVersionIdentifier = DeviceInfo.Version;
			FetchManager.packVersionCompatibility = DeviceInfo.AppPackVersion;
			// A dialog left by an earlier test must not count in this one.
			NativeDialog.last = null;
		}

		public override void Dispose()
		{
			PortalServer.LatestAppVersion = appVersion;
			PortalServer.delayMs = 0;
			base.Dispose();
		}

		static string ModelDir(string id) => StorageManager.GetModelPath(StorageManager.GetModelKey(id));
		static string PackDir(string id) => StorageManager.GetPackPath(StorageManager.GetPackKey(id));
		static string Served(string path) => Path.Combine(PortalServer.DataDir, path);
		/// <summary>
		/// The app's bundled default model, reached from the served data folder.
		/// </summary>
		static string DefaultModel(string file) => Served(Path.Combine("../../../src/StreamingAssets/DefaultModel", file));
		/// <summary>
		/// Null removes the variable, so the fetcher goes back online.
		/// </summary>
		static void Offline(bool off) => Environment.SetEnvironmentVariable("UNITY_OFFLINE", off ? "1" : null);

		static IEnumerator Then(IEnumerator job, Action end)
		{
			// An exception stops the coroutine, so end runs only when the job finishes normally.
			yield return job;
			end();
		}

		// Runs a coroutine on a bare behaviour until it ends, or stops on an exception (logged, as in Unity).
		static void Run(IEnumerator job, double seconds = 20)
		{
			bool done = false;
			// A logged exception also ends the wait, so the caller's asserts judge the outcome
			// rather than the timeout.
			Application.LogCallback died = (condition, stack, type) => done |= type == LogType.Exception;
			Application.logMessageReceived += died;
			new GameObject("runner").AddComponent<Runner>().StartCoroutine(Then(job, () => done = true));
			// The callback is unhooked even when the assert fails, so later logs cannot set this
			// done.
			try { Assert.True(EngineHost.RunUntil(() => done, seconds), "coroutine did not end"); }
			finally { Application.logMessageReceived -= died; }
		}

		class Outcome
		{
			public readonly List<Error> errors = new List<Error>();
			public readonly List<float> progress = new List<float>();
			public bool packInAtSuccess;
			public int successes;
		}

		static Outcome Fetch(string id, string password = "", string domain = Domain)
		{
			var fm = new FetchManager();
			var o = new Outcome();
			// Records whether the pack is already stored at the moment of success; with no
			// descriptor, the key "none" is looked up instead.
			fm.onSuccess += () => { o.successes++; o.packInAtSuccess = FetchManager.HasPack(FetchManager.GetModelDescriptor(StorageManager.GetModelKey(id))?.packKey ?? "none"); };
			fm.onFailure += e => o.errors.Add(e);
			// Scaled so p == total gives 2, e.g. 50 of 100 gives 1; the test expects the last
			// report to be 2.
			fm.onProgress += (p, total) => o.progress.Add(p * 2f / total);
			Run(fm.FetchModel(id, domain, password));
			return o;
		}

		static void AssertFetched(Outcome o)
		{
			Assert.Empty(o.errors);
			Assert.True(o.successes > 0 && o.packInAtSuccess);
		}

		[Fact]
		public void FetchStoresModelAndPackThenReadsThemFromThePhone()
		{
			var o = Fetch("sample");
			AssertFetched(o);
			Assert.Equal(2f, o.progress.Last(), 3);
			// Each report may be at most 1e-4 below the one before.
			Assert.True(o.progress.Zip(o.progress.Skip(1), (a, b) => b >= a - 1e-4f).All(up => up), "progress went back");

			var model = FetchManager.GetModelDescriptor("KUB_MDLsample");
			Assert.Equal(("Sample model", Domain, "KUB_MDLsample", "available", "KUB_PACsample"), (model.title, model.host, model.key, model.status, model.packKey));
			byte[] snapshot = File.ReadAllBytes(Served("files/snapshots/sample"));
			Assert.Equal(snapshot, File.ReadAllBytes(Path.Combine(ModelDir("sample"), "snapshot")));
			// The HD snapshot is the same served file as the plain one.
			Assert.Equal(snapshot, File.ReadAllBytes(Path.Combine(ModelDir("sample"), "snapshot_hd")));
			Assert.Equal(File.ReadAllBytes(Served("files/snapshots/sample-social")), File.ReadAllBytes(Path.Combine(ModelDir("sample"), "snapshotSocial")));
			foreach (string file in new[] { "version.json", "metadata.json", "kub.bin", "etc1.bin", "edges.bin" })
				Assert.Equal(File.ReadAllBytes(DefaultModel(file)), File.ReadAllBytes(Path.Combine(PackDir("sample"), file)));
			var pack = JsonUtility.FromJson<PackDescriptor>(File.ReadAllText(Path.Combine(PackDir("sample"), "packdata")));
			Assert.Equal(("sample", "KUB_PACsample"), (pack.id, pack.key));
			Assert.Equal(new[] { "KUB_MDLsample" }, pack.models);

			// a social snapshot whose download failed (network) is fetched again
			File.Delete(Path.Combine(ModelDir("sample"), "snapshotSocial"));
			AssertFetched(Fetch("sample"));
			Assert.True(File.Exists(Path.Combine(ModelDir("sample"), "snapshotSocial")));

			Offline(true);
			// With everything stored, an offline fetch still succeeds from the phone.
			AssertFetched(Fetch("sample"));
		}

		[Theory]
		[InlineData("nothere", Domain, "", Error.NOT_FOUND)]
		[InlineData("goneaway", Domain, "", Error.REMOVED)]
		[InlineData("secret", Domain, "", Error.PASSWORD)]
		[InlineData("oldpack", Domain, "", Error.INCOMPATIBLE)]
		[InlineData("sample", Domain, "offline", Error.NETWORK)]
		[InlineData("sample", Domain, "storage", Error.STORAGE)]
		[InlineData("", Domain, "", Error.QRCODE)]
		[InlineData("sample", "", "", Error.QRCODE)]
		public void FetchErrorsReportTheirSource(string id, string domain, string mode, Error expected)
		{
			Offline(mode == "offline");
			// A file at the cache path keeps the cache folder from being created, so storage
			// fails.
			if (mode == "storage") File.WriteAllText(Path.Combine(Application.persistentDataPath, "cache"), "");
			var o = Fetch(id, "", domain);
			// Exactly one failure is reported, no pack is in place, and no exception is logged.
			Assert.Equal(new[] { expected }, o.errors);
			Assert.False(o.packInAtSuccess);
			Assert.False(Logged("Exception"));
			switch (expected)
			{
				case Error.NOT_FOUND:
				case Error.REMOVED:
					// A missing or removed model leaves no model folder behind.
					Assert.False(Directory.Exists(ModelDir(id)));
					break;
				case Error.PASSWORD:
					// the public descriptor is kept so the app can show the title and snapshot
					var locked = FetchManager.GetModelDescriptor("KUB_MDLsecret");
					Assert.Equal(("Secret model", "locked", true), (locked.title, locked.status, locked.hasPassword));
					Assert.True(File.Exists(Path.Combine(ModelDir(id), "snapshot")));
					// Fetching again with the password succeeds, and the status becomes available.
					AssertFetched(Fetch(id, "1234"));
					Assert.Equal("available", FetchManager.GetModelDescriptor("KUB_MDLsecret").status);
					break;
				case Error.INCOMPATIBLE:
					// An incompatible pack is not kept.
					Assert.False(Directory.Exists(PackDir("oldpack")));
					break;
			}
		}

		[Fact]
		public void LocalStoreKeepsSharedPackUntilItsLastModelGoes()
		{
			AssertFetched(Fetch("sample"));
			AssertFetched(Fetch("secret", "1234"));
			Assert.True(FetchManager.HasModel("KUB_MDLsecret") && FetchManager.CheckModel("sample") && !FetchManager.CheckModel("nothere"));
			Assert.True(FetchManager.HasPack("KUB_PACsample") && FetchManager.CheckPack("sample") && !FetchManager.CheckPack("oldpack"));
			// The secret model uses the sample pack, so the two share one pack folder.
			Assert.Equal("sample", FetchManager.GetModelDescriptor("KUB_MDLsecret").packId);
			Assert.Equal(new[] { "sample", "secret" }, StorageManager.GetInstalledModels().Select(m => m.id));

			FetchManager.RemoveModel("sample");
			Assert.False(Directory.Exists(ModelDir("sample")));
			// The pack stays while the secret model still lists it.
			Assert.True(FetchManager.CheckPack("sample"));
			Assert.Equal(new[] { "KUB_MDLsecret" }, PackModels());
			FetchManager.RemovePack("sample");
			// RemovePack does nothing while a model still lists the pack.
			Assert.True(FetchManager.CheckPack("sample"), "a pack still listed by a model stays");
			FetchManager.RemoveModel("secret");
			// Removing the last model that lists the pack also deletes the pack.
			Assert.False(Directory.Exists(PackDir("sample")) || Directory.Exists(ModelDir("secret")));
			Assert.Empty(StorageManager.GetInstalledModels());

			AssertFetched(Fetch("sample"));
			File.WriteAllText(Path.Combine(PackDir("sample"), "version.json"), "{\"version\": \"2.0.0\"}");
			Assert.False(FetchManager.CheckPack("sample"), "pack of another major version");
			File.Delete(Path.Combine(PackDir("sample"), "packdata"));
			// Without packdata, no model lists the pack, so it can be removed.
			FetchManager.RemovePack("sample");
			Assert.False(Directory.Exists(PackDir("sample")));
			new FetchManager().ResetData();
			// ResetData deletes the whole cache folder.
			Assert.False(Directory.Exists(Path.Combine(Application.persistentDataPath, "cache")));
			Assert.Empty(StorageManager.GetInstalledModels());
		}

		static string[] PackModels() =>
			JsonUtility.FromJson<PackDescriptor>(File.ReadAllText(Path.Combine(PackDir("sample"), "packdata"))).models.ToArray();

		[Fact]
		public void UpdateCheckRewritesStoredMetadata()
		{
			AssertFetched(Fetch("sample"));
			AssertFetched(Fetch("secret", "1234"));
			var stale = FetchManager.GetModelDescriptor("KUB_MDLsecret");
			Assert.False(stale.hasPassword);
			stale.title = "Old title";
			stale.updated = "2017-01-01T00:00:00Z";
			// Old title and date are stored so the update check has something to rewrite.
			StorageManager.SaveTextFile(ModelDir("secret"), "metadata", JsonUtility.ToJson(stale));

			var fm = new FetchManager();
			Run(fm.GetUpdatedModels(Domain));
			Assert.Equal(new[] { "sample", "secret" }, fm.updatedModels.Keys.OrderBy(k => k));
			var answer = fm.updatedModels["secret"];
			Assert.Equal(("Secret model", true, "2018-06-21T10:00:00Z"), (answer.title, answer.hasPassword, answer.updated));
			fm.UpdateModel("secret", answer);
			var updated = FetchManager.GetModelDescriptor("KUB_MDLsecret");
			// After the update, the password flag is stored along with hasPassword.
			Assert.Equal(("Secret model", true, true, "2018-06-21T10:00:00Z"), (updated.title, updated.hasPassword, updated.password, updated.updated));

			Offline(true);
			var errors = new List<Error>();
			fm.onFailure += errors.Add;
			Run(fm.GetUpdatedModels(Domain));
			Assert.Equal(new[] { Error.SERVER }, errors);
			// Offline, the check reports SERVER and leaves no answer.
			Assert.Null(fm.updatedModels);
		}

		[Fact]
		public void SettingsPairingCodeIssuedStoredAndSynced()
		{
			AssertFetched(Fetch("sample"));
			Load("Dispatcher");
			Assert.True(EngineHost.RunUntil(() => Shown("ToSettingsScreen"), 5));
			Commands.Execute("click ToSettingsScreen");
			var text = Commands.Find("pairingCodeText").GetComponent<Text>();
			// The code shown in settings names the server's sync list, which holds the installed
			// ids.
			Assert.True(EngineHost.RunUntil(() => PortalServer.syncLists.TryGetValue(text.text, out var ids) && ids.SequenceEqual(new[] { "sample" }), 5), "installed ids not synced");
			Assert.Equal(text.text, JsonUtils.Deserialize<OculusGoPairingCode>(File.ReadAllText(StorageManager.oculusGoPairingCodePath)).id);

			string code = text.text;
			int issued = PortalServer.syncLists.Count;
			// Loading a scene again reuses the stored code, so the server issues no new one.
			Load("Scan");
			Assert.True(EngineHost.RunUntil(() => Shown("ToSettingsScreen"), 5));
			Commands.Execute("click ToSettingsScreen");
			EngineHost.RunFor(0.5);
			Assert.Equal(code, Commands.Find("pairingCodeText").GetComponent<Text>().text);
			Assert.Equal(issued, PortalServer.syncLists.Count);
		}

		[Theory]
		[InlineData("2.0.0", false, false)]
		[InlineData("1.0.0", false, true)]
		[InlineData("2.0.0", true, true)]
		public void AppVersionCheck(string latest, bool offline, bool upToDate)
		{
			PortalServer.LatestAppVersion = latest;
			Offline(offline);
			var vm = new GameObject("VersionManager").AddComponent<VersionManager>();
			bool? answer = null;
			vm.onAppUpdateResponse.AddListener(ok => answer = ok);
			vm.CheckAppUpdate();
			Assert.True(EngineHost.RunUntil(() => answer != null, 5));
			Assert.Equal(upToDate, answer);
			if (upToDate) Assert.Null(NativeDialog.last);
			else Assert.Equal((true, "https://play.google.com/store/apps/details?id=com.zalrania.kubitycardboard"), (NativeDialog.last.shown, NativeDialog.last.url));
		}

		[Fact]
		public void WebRequestsSendHeadersAndTimeOut()
		{
			string url = Domain + "/api/model/secret";
			var answers = new List<(long, string)>();
			var get = new WebRequest(url);
			get.SetRequestHeader("password", "1234");
			get.onSuccess.AddListener((u, code, body) => answers.Add((code, body)));
			var refused = new WebRequest(url);
			refused.onError.AddListener((u, code, body) => answers.Add((code, body)));
			var fetcher = new FetcherWebRequest(url);
			fetcher.SetRequestHeader("password", "1234");
			fetcher.onSuccess.AddListener((u, code, body, data) => answers.Add((code, System.Text.Encoding.UTF8.GetString(data))));
			Run(get.Send());
			Run(refused.Send());
			Run(fetcher.Send());
			// Without the password header the server answers 401; the fetcher also hands over the
			// raw bytes.
			Assert.Equal(new long[] { 200, 401, 200 }, answers.Select(a => a.Item1));
			Assert.Equal(new[] { true, false, true }, answers.Select(a => a.Item2.Contains("\"packId\"")));

			// a gzip answer gives its text unzipped
			var zipped = new FetcherWebRequest(Domain + "/packs/sample/metadata.json");
			zipped.SetRequestHeader("Accept-Encoding", "gzip");
			string text = null;
			zipped.onSuccess.AddListener((u, code, body, data) => text = body);
			Run(zipped.Send());
			Assert.Equal(File.ReadAllText(DefaultModel("metadata.json")), text);

			// a refused connection (nothing listens where the proxy points) is an error, not an empty success
			var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			string proxy = Environment.GetEnvironmentVariable("HTTP_PROXY");
			Environment.SetEnvironmentVariable("HTTP_PROXY", "http://" + listener.LocalEndpoint);
			listener.Stop();
			var failures = new List<long>();
			var unreached = new WebRequest(url);
			unreached.onSuccess.AddListener((u, code, body) => failures.Add(-1));
			unreached.onError.AddListener((u, code, body) => failures.Add(code));
			var unreachedFetcher = new FetcherWebRequest(url);
			unreachedFetcher.onSuccess.AddListener((u, code, body, data) => failures.Add(-1));
			unreachedFetcher.onError.AddListener((u, code, body, data) => failures.Add(code));
			try
			{
				Run(unreached.Send());
				Run(unreachedFetcher.Send());
			}
			finally { Environment.SetEnvironmentVariable("HTTP_PROXY", proxy); }
			// Code 0: the request got no HTTP answer at all.
			Assert.Equal(new long[] { 0, 0 }, failures);

			// The server waits 3 s; a 0.5 s timeout fires first, and no success follows it.
			PortalServer.delayMs = 3000;
			int timeouts = 0, answered = 0;
			var slow = new WebRequest(Domain + "/api/model/sample");
			slow.SetTimeout(true, 0.5f, () => timeouts++);
			slow.onSuccess.AddListener((u, c, b) => answered++);
			var slowFetcher = new FetcherWebRequest(Domain + "/api/model/sample");
			slowFetcher.SetTimeout(true, 0.5f, () => timeouts++);
			slowFetcher.onSuccess.AddListener((u, c, b, d) => answered++);
			var started = DateTime.UtcNow;
			Run(slow.Send(), 2.5);
			Run(slowFetcher.Send(), 2.5);
			Assert.Equal((2, 0), (timeouts, answered));
			Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(2.5));
		}
	}
}
