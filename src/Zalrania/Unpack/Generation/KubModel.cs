/*
 * Reads one model's vertex attributes on demand from a shared byte buffer, in which each attribute
 * section stores little-endian indices one to four bytes wide that point into shared Vector3 or
 * Color32 tables. The constructor takes the buffer, the tables and the two index widths. The
 * Create methods then record each section's start offset. CreateNormals and CreateColors also read
 * bits 4 and 3 of flag (values 16 and 8), so flag must be set before they are called. Getters turn
 * a vertex number into a buffer position, read the table index stored there and return that table
 * entry.
 */
using UnityEngine;
using System.Collections;
using Debug = UnityEngine.Debug;

namespace Zalrania.Unpack.Generation{

public sealed class KubModel {

	private byte[] kubData;
	private Vector3[] vector3Data;
	private byte vector3Encoding;
	private Color32[] color32Data;
	private byte color32Encoding;

	private int vertCount;

	public bool hasOneNormal;
	public bool hasOneColor;
	public bool hasReversedTriangles;

	/* kubData offsets */
	public int     offsetVertices = -1;
	public int     offsetNormals  = -1;
	public int     offsetUV       = -1; // vec3 : uv + enum
	public int     offsetColors   = -1;

	public byte flag;
	public byte sameFlag;
	public float normalCoefficient = 1;

	public ushort[] triangleVertexIndices;

	public int sameModel = -1;

	public KubModel(byte[] kubData, Vector3[] vector3Data, byte vector3Encoding, Color32[] color32Data, byte color32Encoding){
		this.kubData = kubData;
		this.vector3Data = vector3Data;
		this.vector3Encoding = vector3Encoding;
		this.color32Data = color32Data;
		this.color32Encoding = color32Encoding;
	}

	public void CreateVertices(int vertCount, int offsetVertices){
		this.vertCount = vertCount;
		this.offsetVertices = offsetVertices;
	}
	public void CreateNormals(int offsetNormals){
		this.offsetNormals = offsetNormals;
		var bits = new BitArray(new byte [] { flag });

		hasOneNormal = bits [4];		
	}
	public void CreateUV(int offsetUV){
		this.offsetUV = offsetUV;
	}
	public void CreateColors(int offsetColors){
		this.offsetColors = offsetColors;
		var bits = new BitArray(new byte [] { flag });

		hasOneColor   = bits [3];
	}

	/// <summary>
	/// Reads an encoding-byte little-endian integer at offset + index * encoding; for example,
	/// encoding 2, offset 10 and index 3 read bytes 16 and 17 as byte16 + byte17 * 256. A negative
	/// offset logs an error and returns 0, and an encoding outside 1 to 4 returns -1.
	/// </summary>
	int ReadIndex(int offset, int index, int encoding){
		if (offset < 0) {
			Debug.LogError ("Ignoring call to ReadIndex with invalid offset "+offset);
			return 0;
		}

		int kubIndex = -1;
		int position = index * encoding + offset;

		switch(encoding){
			case 1:
				kubIndex = kubData[position];
				break;
			case 2:
				kubIndex = kubData[position];
				kubIndex += (kubData[position+1]<<8);
				break;
			case 3:
				kubIndex = kubData[position];
				kubIndex += (kubData[position+1]<<8);
				kubIndex += (kubData[position+2]<<16);
				break;
			case 4:
				kubIndex = kubData[position];
				kubIndex += (kubData[position+1]<<8);
				kubIndex += (kubData[position+2]<<16);
				kubIndex += (kubData[position+3]<<24);
				break;
		}


		return kubIndex;
	}


	Vector3 GetVector3(int offset, int index){
		int kubIndex = ReadIndex (offset, index, vector3Encoding);

		return vector3Data [kubIndex];
	}
	Color32 GetColor32(int offset, int index){
		int kubIndex = ReadIndex (offset, index, color32Encoding);

		return color32Data [kubIndex];
	}


	public int GetVertCount(){
		return vertCount;
	}
	public int GetTriVertCount(){
		return triangleVertexIndices.Length;
	}

	public Vector3 GetVertex(int index){
		return GetVector3 (offsetVertices, index);
	}
	/// <summary>
	/// With hasOneNormal set, every vertex reads entry 0 of the normal section, and the result is
	/// scaled by normalCoefficient.
	/// </summary>
	public Vector3 GetNormal(int index){
		int localIndex = index;
		if (hasOneNormal)
			localIndex = 0;

		return normalCoefficient * GetVector3 (offsetNormals, localIndex);
	}
	public Vector2 GetUV(int index){
		Vector3 uv_enum = GetVector3 (offsetUV, index);
		return new Vector2(uv_enum.x, uv_enum.y);
	}
	/// <summary>
	/// The third component of the stored UV entry becomes the x of a second UV set.
	/// </summary>
	public Vector2 GetUV2(int index){
		return new Vector2(GetVector3 (offsetUV, index).z, 0f);
	}

	/// <summary>
	/// Colors count as present only once CreateColors has stored a non-negative offset.
	/// </summary>
	public bool HasColors(){
		return (offsetColors >= 0);
	}
	public Color32 GetColor(int index){
		if(hasOneColor)
			return GetColor32 (offsetColors, 0);
		else
			return GetColor32 (offsetColors, index);
	}


	public ushort GetTriangleVertexIndex(int i){
		var index=triangleVertexIndices[i];

		return index;
	}


}


}
