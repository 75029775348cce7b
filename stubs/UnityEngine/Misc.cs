// Stand-in for Unity's Resources, TextAsset, Motion and HideFlags (engine not rebuilt): no asset database; TextAssets are made by the host.
using System;
using System.Text;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	public static partial class Resources
	{
		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			op.InvokeCompleted();
			return op;
		}
	}

	public partial class TextAsset : Object
	{
		readonly byte[] m_Bytes;
		public TextAsset(byte[] bytes) { m_Bytes = bytes ?? new byte[0]; }
		public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
		public byte[] bytes { get { return m_Bytes; } }
		public override string ToString() { return text; }
	}

	public partial class Motion : Object { }
}
