using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Zalrania.App;

namespace Zalrania.Tests
{
	public class UnpackTests : TestHost
	{
		readonly ITestOutputHelper o;
		public UnpackTests(ITestOutputHelper o) { this.o = o; }
		[Fact]
		public void Dump()
		{
			var um = new GameObject("UnpackerManager").AddComponent<UnpackerManager>();
			bool done = false; Bounds b = default; var prog = new System.Collections.Generic.List<float>();
			um.onUnpackProgress.AddListener(p => prog.Add(p));
			um.onUnpackComplete.AddListener(x => { b = x; done = true; });
			um.Engage(Application.streamingAssetsPath + "/DefaultModel", "sample");
			Assert.True(EngineHost.RunUntil(() => done, 10));
			o.WriteLine("bounds " + b + " prog " + string.Join(",", prog));
			for (int i = 0; i < um.modelRoot.childCount; i++)
			{
				var t = um.modelRoot.GetChild(i); var m = t.GetComponent<MeshFilter>().sharedMesh; var r = t.GetComponent<MeshRenderer>();
				o.WriteLine(t.name + " v" + m.vertexCount + " n" + m.normals.Length + " uv" + m.uv.Length + " uv2 " + m.uv2.Length + " c" + m.colors32.Length + " topo " + m.GetTopology(0) + " idx " + string.Join(",", m.GetIndices(0)));
				o.WriteLine("  mat " + r.sharedMaterial.name + " " + r.sharedMaterial.shader?.name + " col " + r.sharedMaterial.color + " tex " + r.sharedMaterial.mainTexture?.name + " " + r.sharedMaterial.mainTexture?.width + " layer " + t.gameObject.layer);
				o.WriteLine("  verts " + string.Join(" ", m.vertices.Select(v => v.ToString())));
				o.WriteLine("  norms " + string.Join(" ", m.normals.Select(v => v.ToString())));
				o.WriteLine("  uvs " + string.Join(" ", m.uv.Select(v => v.ToString())));
				o.WriteLine("  cols " + string.Join(" ", m.colors32.Select(v => v.ToString())));
			}
			o.WriteLine(string.Join(",", um.modelData.dataSkp.scenes.Select(s => s.name)));
		}
	}
}
