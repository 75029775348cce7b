using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Zalrania.App;

namespace Zalrania.Tests
{
	public class UnpackTests : TestHost
	{
		static readonly string sample = Application.streamingAssetsPath + "/DefaultModel";
		UnpackerManager um;
		readonly List<float> progress = new List<float>();
		Bounds? completed;

		void Engage(string packPath)
		{
			um = new GameObject("UnpackerManager").AddComponent<UnpackerManager>();
			um.onUnpackProgress.AddListener(progress.Add);
			um.onUnpackComplete.AddListener(b => completed = b);
			um.Engage(packPath, "sample");
		}

		void Unpack(string packPath)
		{
			Engage(packPath);
			Assert.True(EngineHost.RunUntil(() => completed != null, 10));
		}

		Mesh MeshOf(string name) => um.modelRoot.Find(name).GetComponent<MeshFilter>().sharedMesh;
		Material MaterialOf(string name) => um.modelRoot.Find(name).GetComponent<MeshRenderer>().sharedMaterial;
		static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-4f, "expected " + expected + ", got " + actual);

		static void Box(Vector3 min, Vector3 max, IEnumerable<Vector3> points)
		{
			// Aggregate throws on an empty sequence, so every group must have vertices.
			Near(min, points.Aggregate(Vector3.Min));
			Near(max, points.Aggregate(Vector3.Max));
		}

		public override void Dispose()
		{
			// isUsingClay is static and the environment variable belongs to the process, so values
			// left set here would leak into later tests.
			UnpackerManager.isUsingClay = false;
			Environment.SetEnvironmentVariable("HTTP_PROXY", null);
			base.Dispose();
		}

		[Fact]
		public void SamplePackBecomesGroupsEdgesBoundsAndScenes()
		{
			Unpack(sample);

			Assert.Equal(new[] { "Edges", "Group0", "Group1", "Group2" }, Enumerable.Range(0, um.modelRoot.childCount).Select(i => um.modelRoot.GetChild(i).name).OrderBy(n => n));
			Mesh floor = MeshOf("Group0"), boxes = MeshOf("Group1"), pane = MeshOf("Group2");
			Assert.Equal(new[] { 4, 48, 4 }, new[] { floor, boxes, pane }.Select(m => m.vertexCount));
			Assert.Equal(new[] { 6, 72, 6 }, new[] { floor, boxes, pane }.Select(m => m.triangles.Length));
			Assert.Equal(new[] { 4, 48, 4 }, new[] { floor, boxes, pane }.Select(m => m.normals.Length));

			// positions through the nodes: the box as is, and mirrored on X and stretched 1.5 on Y
			Box(new Vector3(-10, 0, -10), new Vector3(10, 0, 10), floor.vertices);
			Box(new Vector3(-2.5f, 0, -0.5f), new Vector3(-1.5f, 1, 0.5f), boxes.vertices.Take(24));
			Box(new Vector3(1.5f, 0, -0.5f), new Vector3(2.5f, 1.5f, 0.5f), boxes.vertices.Skip(24));
			Box(new Vector3(-1, 0, -3), new Vector3(1, 2, -3), pane.vertices);
			// every face (clockwise from the front) and its normals face out of the box, also under the mirroring node
			foreach (Mesh mesh in new[] { floor, boxes, pane })
			{
				Vector3[] v = mesh.vertices, n = mesh.normals; int[] t = mesh.triangles;
				// A positive dot means the winding agrees with the normal. A mirroring node
				// reverses winding, so triangles it leaves unflipped fail here.
				for (int i = 0; i < t.Length; i += 3)
					Assert.True(Vector3.Dot(Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]), n[t[i]]) > 0, mesh == boxes ? "box triangle " + i / 3 : "triangle " + i / 3);
			}
			for (int i = 0; i < 48; i++)
				Assert.True(Vector3.Dot(boxes.normals[i], boxes.vertices[i] - new Vector3(i < 24 ? -2 : 2, i < 24 ? 0.5f : 0.75f, 0)) > 0, "box normal " + i);

			// UVs and colours where the model flags say
			Assert.Equal(new Color32[] { new Color32(128, 170, 96, 255) }, floor.colors32.Distinct());
			Assert.Empty(floor.uv);
			Assert.Empty(boxes.colors32);
			var quad = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
			// Every box face repeats the same four UVs, so 48 vertices make 12 quads.
			Assert.Equal(Enumerable.Range(0, 48).Select(i => quad[i % 4]), boxes.uv);

			// materials: shader and colour from the KubMaterial, texture from etc1.bin
			Assert.Equal(new[] { "Zalrania/Color/Diffuse", "Zalrania/Diffuse", "Zalrania/Transparent" }, new[] { "Group0", "Group1", "Group2" }.Select(g => MaterialOf(g).shader.name));
			Assert.Equal(new Color(150, 200, 255, 96) / 255f, MaterialOf("Group2").color);
			// 3000 is Unity's Transparent queue.
			Assert.Equal(3000, MaterialOf("Group2").renderQueue);
			var texture = (Texture2D)MaterialOf("Group1").mainTexture;
			Assert.Equal((16, 16), (texture.width, texture.height));
			Assert.Equal(File.ReadAllBytes(sample + "/etc1.bin").Skip(15), texture.GetRawTextureData());
			Assert.Null(MaterialOf("Group0").mainTexture);

			// the edges: a line mesh on the model's edges
			Mesh edges = MeshOf("Edges");
			// Lines topology takes two vertices per segment, so 56 vertices make 28 edges. They
			// lie only on box and pane corners, never on the floor.
			Assert.Equal(56, edges.vertexCount);
			Assert.Equal(MeshTopology.Lines, edges.GetTopology(0));
			Assert.Equal("Zalrania/Edges", MaterialOf("Edges").shader.name);
			Vector3[] corners = boxes.vertices.Concat(pane.vertices).ToArray();
			Assert.All(edges.vertices, p => Assert.Contains(corners, c => (c - p).magnitude < 1e-4f));

			// the groups collide (the walk finds them): down onto the stretched box
			Assert.True(Physics.Raycast(new Vector3(2, 5, 0), Vector3.down, out RaycastHit hit, 10));
			// The cast starts above x = 2 and must stop on the stretched box's top at 1.5.
			Near(new Vector3(2, 1.5f, 0), hit.point);

			Assert.Equal(1f, progress.Last());
			// Progress never decreases and ends at exactly 1.
			Assert.Equal(progress.OrderBy(p => p), progress);
			// Bounds cover the whole model: the floor spans ±10 on X and Z, and Y runs from 0 to
			// the pane top at 2, giving centre Y 1 and extent 1.
			Near(new Vector3(0, 1, 0), completed.Value.center);
			Near(new Vector3(10, 1, 10), completed.Value.extents);
			Assert.Equal(new[] { "Front", "Side" }, um.modelData.dataSkp.scenes.Select(s => s.name));
		}

		[Fact]
		public void ClayModeOnAndOff()
		{
			Unpack(sample);
			string[] groups = { "Group0", "Group1", "Group2" };
			Material[] originals = groups.Select(MaterialOf).ToArray();

			um.SetClayMode(true);
			Assert.True(UnpackerManager.isUsingClay);
			Assert.Equal(new[] { "clay", "clay", "alpha" }, groups.Select(g => MaterialOf(g).name));
			Assert.Equal(new[] { "Zalrania/Diffuse", "Zalrania/Diffuse", "Zalrania/Transparent" }, groups.Select(g => MaterialOf(g).shader.name));
			Assert.Equal(um.clayColor, MaterialOf("Group0").color);
			// The transparent group gets a new material, and switching back off must restore the
			// original instances.
			Assert.DoesNotContain(MaterialOf("Group2"), originals);

			um.SetClayMode(false);
			Assert.False(UnpackerManager.isUsingClay);
			Assert.Equal(originals, groups.Select(MaterialOf));
		}

		[Theory]
		[InlineData("file://")]
		[InlineData("http://www.zalrania.com/packs/sample")]
		public void UrlPackReadThroughLoadFromUrl(string url)
		{
			PortalFixture.Use();
			Unpack(url == "file://" ? url + sample : url);

			Assert.Equal(new[] { 4, 48, 4, 56 }, new[] { "Group0", "Group1", "Group2", "Edges" }.Select(g => MeshOf(g).vertexCount));
			Assert.Equal(File.ReadAllBytes(sample + "/etc1.bin").Skip(15), ((Texture2D)MaterialOf("Group1").mainTexture).GetRawTextureData());
			Assert.Equal(2, um.modelData.dataSkp.scenes.Length);
			Near(new Vector3(10, 1, 10), completed.Value.extents);
		}

		[Theory]
		[InlineData(12, 30, 3, "Header size mismatch (is 12, should be 11)")]
		[InlineData(11, 31, 3, "Unknown firmware version 31")]
		[InlineData(11, 30, 2, "Kub.bin version mismatch : is 2, should be 3")]
		public void BadHeaderStopsTheParse(ushort headerSize, uint firmware, byte version, string message)
		{
			string dir = Path.Combine(Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH"), "bad");
			PackWriter.WritePack(dir, new PackWriter.Kub { headerSize = headerSize, firmware = firmware, version = version });
			Engage(dir);

			Assert.True(EngineHost.RunUntil(() => Logged(message), 5));
			// Keep running after the error is logged so that a late completion or late children
			// would still be caught.
			EngineHost.RunFor(0.3);
			Assert.Null(completed);
			Assert.Equal(0, um.modelRoot.childCount);
		}
	}
}
