// Stand-in for Unity's UnityEngine.Material and Shader (engine not rebuilt): named shaders and property values kept, nothing drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_ByName = new Dictionary<string, Shader>();
		Shader() { }

		// the project's shaders are not shipped: any name answers one shared named Shader
		public static Shader Find(string name)
		{
			if (name == null) return null;
			lock (s_ByName)
			{
				if (!s_ByName.TryGetValue(name, out var s) || s == null) s_ByName[name] = s = new Shader { name = name };
				return s;
			}
		}
		/// <summary>
		/// Fixed at 2000 in this stub, unlike Unity, where a shader's render queue comes from its
		/// Queue tag.
		/// </summary>
		public int renderQueue => 2000;
	}

	public partial class Material : Object
	{
		readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		readonly HashSet<string> m_Keywords = new HashSet<string>();
		int m_RenderQueue = -1;

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			CopyPropertiesFromMaterial(source);
		}

		public Shader shader { get; set; }
		public int renderQueue
		{
			get { return m_RenderQueue >= 0 ? m_RenderQueue : shader != null ? shader.renderQueue : 2000; }
			set { m_RenderQueue = value; }
		}
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetColor(string name, Color value) { m_Colors[name] = value; }
		public Color GetColor(string name) { return m_Colors.TryGetValue(name, out var c) ? c : name == "_Color" ? Color.white : default; }
		public void SetFloat(string name, float value) { m_Floats[name] = value; }
		public void SetInt(string name, int value) { m_Floats[name] = value; }
		public void SetTexture(string name, Texture value) { m_Textures[name] = value; }
		public Texture GetTexture(string name) { return m_Textures.TryGetValue(name, out var t) ? t : null; }
		public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }

		public void CopyPropertiesFromMaterial(Material mat)
		{
			foreach (var p in mat.m_Colors) m_Colors[p.Key] = p.Value;
			foreach (var p in mat.m_Floats) m_Floats[p.Key] = p.Value;
			foreach (var p in mat.m_Textures) m_Textures[p.Key] = p.Value;
			m_Keywords.Clear();
			m_Keywords.UnionWith(mat.m_Keywords);
			m_RenderQueue = mat.m_RenderQueue;
		}
	}
}
