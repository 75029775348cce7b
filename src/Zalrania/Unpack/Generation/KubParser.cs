// kub.bin layout (little-endian), as Parse reads it:
//  header  u16 headerSize (11) | u32 firmware (multiple of 30) | u8 version (3) | u16 metaCount, metaCount*4 bytes skipped
//          u32 n + n bytes textureName | u32 groupCount | u8 1 | groupCount*f32 group transparency (unused)
//          9*f32 axis matrix mAabox (rows) | f32 scale s (kub units per metre; kub.scale = 1/s) | 3 bytes 0
//          u8 vector3Encoding (index size 1-4) | u8 color32Encoding | u8 colorType | u8 0 | u32 blockCount (1)
//          u32 vector3Count | u32 color32Count | u32 modelCount | u32 nodeCount
//          u32 materialCount, each: u8 shader (KubShaderEnum 0-5), i32 texture (etc1.bin index, -1 none), u8 r,g,b,a
//          i32 opaqueColorMaterial | i32 alphaColorMaterial (material indices drawn with vertex colours, -1 none)
//  data    vector3Count * 3 kfloat (4-byte float with low bit of first byte 0, or 2 bytes with it 1: (int16-10000)/10000)
//          color32Count * u8 r,g,b,a
//  models  u8 flag (bit0 colours, bit1 uvs, bit2 uv2 in uv.z, bit3 one colour, bit4 one normal)
//          u8 sameFlag (bits: vertices, normals, uvs, colours, triangles taken from model sameModel), if != 0 i32 sameModel
//          u16 vertCount, vertCount vector3 indices | normals: 1 or vertCount indices | uvs: vertCount indices (x,y,uv2)
//          colours: 1 or vertCount color32 indices | u32 strips (u16 runLength + indices), u32 fans (0), u32 triangles,
//          3 indices each (u8 when vertCount <= 256, else u16); clockwise seen from the front, as Unity
//  nodes   u32 model | 4 vector3 indices: X, Y, Z axes and translation (kub units); matrix = mAabox * [axes | t*scale]
//  groups  u32 firstNode | u32 nodeCount | u32 material | u8 isBillboard  (one GameObject each)
// Bounds = box of all node-transformed vertices * scale (metres); offset = its center; edges.bin holds f32 x,y,z
// line end points in kub units relative to that center.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics; // for Stopwatch
using System.IO;
using System.Linq; // for Contains
using UnityEngine;
using UnityEngine.Events; // For events

using Debug = UnityEngine.Debug;

namespace Zalrania.Unpack.Generation {

public class PreKubParseEvent: UnityEvent<KubFormat> { }
public class KubParseGroupEvent: UnityEvent<KubFormat, int> { }
public class PostKubParseEvent: UnityEvent { }
public class BoundsChangeEvent: UnityEvent<Bounds, float, Vector3> { }

/// <summary>
/// Reads kub.bin in one pass and raises events in this order: bounds, pre-parse, one per group,
/// then post. All groups are generated in the same frame.
/// </summary>
public class KubParser : ScriptableObject {

	public uint offset = 0;

	private uint groupCount;

	private const ushort HeaderSize = 11; // kub.bin header size
	private const int KubBinVersion = 3;

	/* Events */
	public PreKubParseEvent     onPreKubParse     = new PreKubParseEvent();
	public KubParseGroupEvent   onKubParseGroup   = new KubParseGroupEvent();
	public PostKubParseEvent    onPostKubParse    = new PostKubParseEvent();
	public BoundsChangeEvent    onBoundsChange    = new BoundsChangeEvent();

  public float bespoke = -1f;

	public uint GroupCount{
		get { return groupCount; }
	}

	public IEnumerator Parse(
		byte[] kubData
	) {
		Stopwatch sw = new Stopwatch();
		sw.Start();

		KubFormat kub = new KubFormat();

		using (MemoryStream ms = new MemoryStream(kubData)) {
		using (BinaryReader br = new BinaryReader(ms)) {

		// Basic read functions
		DelegateReadUInt16 ReadUInt16 = delegate(){
			// BitConverter follows host byte order, so these readers match the file's
			// little-endian layout only on little-endian hosts.
			return BitConverter.ToUInt16(br.ReadBytes(2), 0);
		};
		DelegateReadByte ReadByte = delegate(){
			return br.ReadByte();
		};
		DelegateReadBool ReadBool = delegate(){
			return (br.ReadByte() == 0) ? false : true;
		};
		DelegateReadFloat ReadFloat = delegate(){ 
			return BitConverter.ToSingle(br.ReadBytes(4),0); 
		};
		DelegateReadInt32 ReadInt32 = delegate(){
			return BitConverter.ToInt32(br.ReadBytes(4), 0);
		};
		DelegateReadUInt32 ReadUInt32 = delegate(){
			return BitConverter.ToUInt32(br.ReadBytes(4), 0);
		};

		DelegateReadKFloat ReadKFloat = delegate(){
			byte firstByte = ReadByte();

			float val = 0f;
			// Bit 0 of the first byte selects the form, so a 4-byte float must have that bit
			// clear.
			if( (firstByte & 1) != 1){
				byte[] buf = new byte[4];
				buf[0] = firstByte;
				buf[1] = ReadByte();
				buf[2] = ReadByte();
				buf[3] = ReadByte();
				val = BitConverter.ToSingle(buf, 0);
			}else{
				byte[] buf = new byte[2];
				buf[0] = firstByte;
				buf[1] = ReadByte();

				// The short form is a 15-bit value: bits 0-6 from byte0>>1, bit 7 from byte1's low
				// bit, and bits 8-14 from byte1>>1. For example, bytes 21 4E give 10000, i.e. 0.0.
				// The range is -1.0 to 2.2767 in steps of 0.0001.
				int int16x = buf[1]>>1;
				int16x <<= 8;
				int16x |= buf[0]>>1;
				int16x |= (buf[1]&1)==1?128:0;

				int16x -= 10000;

				val = int16x/10000.0f;
			}

			return val;
		};

		// Reads a little-endian index of 1-4 bytes. Any other mode returns -1, which then fails
		// the array lookup.
		DelegateReadIndex ReadIndex = delegate(int mode){
			int index = -1;
			switch( mode ){
				case 1 :
					index = ReadByte();
					break;
				case 2 :
					index = ReadByte();
					index += (ReadByte() << 8);
					break;
				case 3 :
					index = ReadByte();
					index += (ReadByte() << 8);
					index += (ReadByte() << 16);
					break;
				case 4 :
					index = ReadByte();
					index += (ReadByte() << 8);
					index += (ReadByte() << 16);
					index += (ReadByte() << 24);
					break;
			}
			return index;
		};

		DelegateReadIndexedVector3 ReadIndexedVector3 = delegate(){
			int index = ReadIndex(kub.vector3Encoding);
			return kub.vector3Data[index];
		};
		DelegateReadVector3 ReadVector3 = delegate(){
			return new Vector3(ReadKFloat(), ReadKFloat(), ReadKFloat());
		};

		DelegateReadColor32 ReadColor32 = delegate(){
			return new Color32(ReadByte(), ReadByte(), ReadByte(), ReadByte());
		};

		DelegateGetCursor GetCursor = delegate(){
			return (int)br.BaseStream.Position;
		};
		DelegateFastForward FastForward = delegate(long count, byte encoding){
			long bytesCount = count * encoding;
			br.BaseStream.Seek(bytesCount, SeekOrigin.Current);
		};

		DelegateReadModel ReadModel = delegate(){
			// The model keeps kubData and cursor positions, and reads its vertex data later from
			// those offsets. That is why sections are skipped here rather than decoded.
			KubModel model = new KubModel(kubData, kub.vector3Data, kub.vector3Encoding, kub.color32Data, kub.color32Encoding);

			/*SAME vertices*/
			model.flag = ReadByte();

			var bits = new BitArray(new byte [] { model.flag });

			var hasColors         = bits [0];
			var hasUV             = bits [1];
			var hasUV2           = bits [2];
			var hasOneColor       = bits [3];
			var hasOneNormal      = bits [4];

			model.sameFlag        = ReadByte();
			var bits2 = new BitArray(new byte [] { model.sameFlag });

			var sameVertices     = bits2 [0];
			var sameNormals      = bits2 [1];
			var sameUVs          = bits2 [2];
			var sameColors       = bits2 [3];
			var sameTriangles    = bits2 [4];

			if (model.sameFlag != 0) {
				model.sameModel = ReadInt32();
			}

			KubModel sameMesh = null;
			if(model.sameModel != -1){			
				// sameModel must point to an earlier model, because kub.models is filled in order
				// and later entries are still null.
				sameMesh = kub.models[model.sameModel];
			}

			ushort vertCount = 0;
			if (sameVertices) { // reference sameModel
				vertCount   = (ushort)sameMesh.GetVertCount();

				model.CreateVertices ( vertCount, sameMesh.offsetVertices);
			} else {
				vertCount = ReadUInt16();

				model.CreateVertices ( vertCount, GetCursor());
				FastForward(vertCount, kub.vector3Encoding);
			}

			if (sameNormals) { // reference sameModel
				model.CreateNormals ( sameMesh.offsetNormals);

				model.hasOneNormal       = sameMesh.hasOneNormal;
				model.normalCoefficient  = -1f;
			} else {
				model.CreateNormals ( GetCursor ());

				if (hasOneNormal) {
					FastForward(1, kub.vector3Encoding);
				} else {
					FastForward(vertCount, kub.vector3Encoding);
				}
			}

			if (hasUV) {
				if (sameUVs) { // reference sameModel
					model.CreateUV ( sameMesh.offsetUV);

					// Corrupt data is only logged; parsing carries on.
					if (sameMesh.offsetUV == -1)
					{
						Debug.LogError("Inconsistent sameUVs flag :(");
						Debug.LogError("This kub.bin is corrupt, trying to parse anyway.");
					}
				} else {
					model.CreateUV ( GetCursor ());
					FastForward(vertCount, kub.vector3Encoding);
				}
			}

			if (hasColors) {
				if (sameColors) { // reference sameModel
					// Shared colours are taken only if sameModel has them. Otherwise this model
					// ends up without colours even though its flag is set.
					if (sameMesh.HasColors()) {
						model.CreateColors ( sameMesh.offsetColors);
						model.hasOneColor       = sameMesh.hasOneColor;
					}
				} else {
					model.CreateColors ( GetCursor ());

					if (hasOneColor) {
						FastForward(1, kub.color32Encoding);
					} else {
						FastForward(vertCount, kub.color32Encoding);
					}
				}
			}


			if (sameTriangles) {
				model.triangleVertexIndices = sameMesh.triangleVertexIndices;
				// Shared triangles are marked as reversed, so GenerateGroup swaps their second and
				// third corners.
				model.hasReversedTriangles = true;
			} else {

				uint stripCount = ReadUInt32();

				ushort[] indices = new ushort[3];
				List<ushort> allIndices = new List<ushort>();
				uint runLength;

				bool orderFlag = false;

				// Each strip opens with three indices. A new index slides the window and emits a
				// triangle, alternating winding. An index already in the window starts over with
				// it plus two more, and j counts all of them. For example, strip 0,1,2,3,4 gives
				// (0,1,2), (2,1,3) and (2,3,4).
				for (int i = 0; i < stripCount; i++) {
					runLength = ReadUInt16();

					// Index width follows vertCount: u8 up to 256 vertices, u16 above that.
					if (vertCount <= 256) {
						indices[0] = ReadByte();
						indices[1] = ReadByte();
						indices[2] = ReadByte();
					} else {
						indices[0] = ReadUInt16();
						indices[1] = ReadUInt16();
						indices[2] = ReadUInt16();
					}

					allIndices.Add(indices[0]);
					allIndices.Add(indices[1]);
					allIndices.Add(indices[2]);

					// force order flag
					orderFlag = false;

					int j = 3;
					while (j < runLength) {
						ushort index = 0;

						if (vertCount <= 256) {
							index = ReadByte();
						} else {
							index = ReadUInt16();
						}

						if(!indices.Contains(index)){
							indices[0] = indices[1];
							indices[1] = indices[2];
							indices[2] = index;

							if(orderFlag){
								allIndices.Add(indices[0]);
								allIndices.Add(indices[1]);
								allIndices.Add(indices[2]);

								orderFlag = false;
							}else{
								allIndices.Add(indices[1]);
								allIndices.Add(indices[0]);
								allIndices.Add(indices[2]);

								orderFlag = true;
							}
							j++;
						}else{
							if (vertCount <= 256) {
								indices[0] = index;
								indices[1] = ReadByte();
								indices[2] = ReadByte();
							} else {
								indices[0] = index;
								indices[1] = ReadUInt16();
								indices[2] = ReadUInt16();
							}
							allIndices.Add(indices[0]);
							allIndices.Add(indices[1]);
							allIndices.Add(indices[2]);

							orderFlag = false;
							j += 3;
						}
					}
				}


				var fanCount = ReadUInt32();
				if(fanCount != 0){
					Debug.LogError("Cannot decode list of "+fanCount+" fans. Fan decoding not implemented.");
				}

				var triangleCount = ReadUInt32();

				for (int i = 0; i < triangleCount; i++) {

					if (vertCount <= 256) {
						indices[0] = ReadByte();
						indices[1] = ReadByte();
						indices[2] = ReadByte();
					} else {
						indices[0] = ReadUInt16();
						indices[1] = ReadUInt16();
						indices[2] = ReadUInt16();
					}

					allIndices.Add(indices[0]);
					allIndices.Add(indices[1]);
					allIndices.Add(indices[2]);
				}
				model.triangleVertexIndices = allIndices.ToArray();
			}

			return model;
		};

		DelegateReadNode ReadNode = delegate(){
			KubNode node = new KubNode();
			node.model = ReadUInt32();

			Matrix4x4 mat = new Matrix4x4();
			for (int j = 0; j < 4; j++) {
				Vector3 v = ReadIndexedVector3();

				for (int i = 0; i < 3; i++)
					mat[j, i] = v[i];

				mat[j, 3] = 0;
			}
			mat[3, 3] = 1;

			// Translation is stored in kub units. For example, t=250 with a stored scale of 100
			// (kub.scale 0.01) gives 2.5 m.
			mat[3, 0] *= kub.scale;
			mat[3, 1] *= kub.scale;
			mat[3, 2] *= kub.scale;

			// Rows were read as axes, so the transpose turns them into columns before mAabox is
			// applied.
			node.transformMatrix = kub.mAabox * mat.transpose;

			return node;
		};

		uint offsetVector3Data = 0;
		// These running offsets would let each Fill run in several blocks. Parse calls each one
		// once.
		DelegateFillVector3Data FillVector3Data = delegate(uint count){
			for(uint i=0; i<count; i++){
				kub.vector3Data[offsetVector3Data+i] = ReadVector3();
			}
			offsetVector3Data+=count;
		};
		uint offsetColor32Data = 0;
		DelegateFillColor32Data FillColor32Data = delegate(uint count){
			for(uint i=0; i<count; i++){
				kub.color32Data[offsetColor32Data+i] = ReadColor32();
			}
			offsetColor32Data+=count;
		};
		uint offsetModels = 0;
		DelegateFillModels FillModels = delegate(uint count){
			for(uint i=0; i<count; i++){
				kub.models[offsetModels+i] = ReadModel();
			}
			offsetModels+=count;
		};
		uint offsetNodes = 0;
		DelegateFillNodes FillNodes = delegate(uint count){
			for(uint i=0; i<count; i++){
				kub.nodes[offsetNodes+i] = ReadNode();
			}
			offsetNodes+=count;
		};

		/* header */
		ushort headerSize = ReadUInt16();
		uint firmware = ReadUInt32();
		byte version = ReadByte();

		// These exceptions end the coroutine before any event fires, so onPostKubParse is not
		// raised.
		if(headerSize != HeaderSize)
			throw new Exception("Header size mismatch (is " + headerSize + ", should be " + HeaderSize.ToString() + ")");
		// For example, 60 passes and 45 throws.
		if(firmware % 30 != 0)
			throw new Exception("Unknown firmware version " + firmware);
		if(version != KubBinVersion)
			throw new Exception("Kub.bin version mismatch : is " + version + ", should be " + KubBinVersion.ToString() );


		/* meta (unknown start section, always 0) */
		long metaSize = ReadUInt16() * 4;
		br.BaseStream.Seek(metaSize, SeekOrigin.Current);


		// Read KubBin

		/* texture file name */
		int textureNameLength = (int)ReadUInt32();
		// Each byte becomes one char; there is no UTF-8 decoding.
		kub.textureName = string.Join("", from b in br.ReadBytes(textureNameLength) select ((char)b).ToString() );


		/* Lod's colors */
		groupCount = ReadUInt32();
		var transparencies = new Color[groupCount];
		br.BaseStream.Seek(1, SeekOrigin.Current); // unknown : should be one
		for (int i = 0; i < groupCount; i++)
			transparencies[i] = new Color(0f, 0f, 0f, ReadFloat());

		/* Transformation axis aligned bounding box */
		kub.mAabox = new Matrix4x4();
		for (int i = 0; i < 3; i++) {
			Vector3 v = new Vector3(ReadFloat(), ReadFloat(), ReadFloat());

			for (int j = 0; j < 3; j++)
				kub.mAabox[i, j] = v[j];

			kub.mAabox[i, 3] = 0;
		}
		kub.mAabox[3, 3] = 1;

		kub.scale = 1.0f; // no scaling by default, see case FIR_0.19
		kub.scale = ReadFloat();
		// -1 is kept as it is. Any other value is inverted, so 100 kub units per metre gives 0.01.
		if (kub.scale != -1.0f)
			kub.scale = 1.0f / kub.scale;

		/*unknown*/
		br.BaseStream.Seek(3, SeekOrigin.Current);


		kub.vector3Encoding = ReadByte(); // enum_vector3Bytes
		kub.color32Encoding = ReadByte(); // enum  colorBytes
		kub.colorType    = ReadByte();// enum  colorType
		br.BaseStream.Seek(1, SeekOrigin.Current); // unknown
		int blockCount   = (int)ReadUInt32();
		kub.vector3Count = ReadUInt32();
		kub.color32Count = ReadUInt32();
		kub.modelCount   = ReadUInt32();
		kub.nodeCount    = ReadUInt32();

		/* materials */
		kub.materials = new KubMaterial[ReadUInt32()];
		for (int i = 0; i < kub.materials.Length; i++)
			kub.materials[i] = new KubMaterial { shader = ReadByte(), texture = ReadInt32(), colorR = ReadByte(), colorG = ReadByte(), colorB = ReadByte(), colorA = ReadByte() };
		kub.opaqueColorMaterial = ReadInt32();
		kub.alphaColorMaterial  = ReadInt32();

		/* fill vector3 data */
		kub.vector3Data = new Vector3[kub.vector3Count];
		// Vector data must come before models and nodes, because nodes look up indexed vectors and
		// the bounds loop needs the models.
		FillVector3Data(kub.vector3Count);

		/* fill color32 data */
		kub.color32Data = new Color32[kub.color32Count];
		FillColor32Data(kub.color32Count);

		/* fill models */
		kub.models = new KubModel[kub.modelCount];
		FillModels(kub.modelCount);

		/* fill nodes */
		kub.nodes = new KubNode[kub.nodeCount];
		FillNodes(kub.nodeCount);

		/* bounds of the transformed vertices; edges.bin is relative to their center */
		Vector3 min = Vector3.one * float.MaxValue, max = Vector3.one * float.MinValue;
		// With no vertices, min stays at float.MaxValue and max at float.MinValue, so the bounds
		// have no meaning. This loop applies node matrices to billboard groups too.
		foreach (KubNode node in kub.nodes)
			for (int v = 0; v < kub.models[node.model].GetVertCount(); v++) {
				Vector3 p = node.transformMatrix.MultiplyPoint(kub.models[node.model].GetVertex(v) * kub.scale);
				min = Vector3.Min(min, p);
				max = Vector3.Max(max, p);
			}
		kub.bounds = new Bounds((min + max) / 2f, max - min);
		kub.offset = kub.bounds.center;
		// Fired before onPreKubParse. The third argument is the centre that edges.bin is relative
		// to.
		onBoundsChange.Invoke(kub.bounds, kub.scale, kub.offset);

		/* 1 Pre Process */
		try{
			// A listener exception is logged and parsing continues.
			onPreKubParse.Invoke( kub );
		}catch(Exception e){
			Debug.LogError("Error while invoking onPreKubParse");
			Debug.LogError(e);
		}
		yield return null;

		/* fill groups */
		kub.groups = new KubGroup[groupCount];
		// Groups (13 bytes each) are read only here, and each one is generated as soon as it is
		// read.
		for (int groupId = 0; groupId < groupCount; groupId++) {
			KubGroup group = new KubGroup();

			group.firstNode  = ReadUInt32();
			group.nodeCount  = ReadUInt32();
			group.material   = ReadUInt32();
			group.isBillboard= ReadBool();
			kub.groups[groupId] = group;

			// If several groups are billboards, the last one read is kept.
			if (group.isBillboard)
				kub.billboardGroup = group;

			try{
				onKubParseGroup.Invoke( kub, groupId);
			}catch(Exception e){
				Debug.LogError("Error while invoking onKubParseGroup");
				Debug.LogError(e);
			}
		}

		}
		}
		/* end build kub */

		try{
			// Fires after the stream has been disposed.
			onPostKubParse.Invoke( );
		}catch(Exception e){
			Debug.LogError("Error while invoking onPostKubParse");
			Debug.LogError(e);
		}

		yield return null;
	}

	private delegate void DelegateFastForward(long count, byte encoding);
	private delegate void DelegateFillColor32Data(uint count);
	private delegate void DelegateFillModels(uint count);
	private delegate void DelegateFillNodes(uint count);
	private delegate void DelegateFillVector3Data(uint count);
	private delegate int DelegateGetCursor();
	private delegate bool DelegateReadBool();
	private delegate byte DelegateReadByte();
	private delegate Color32 DelegateReadColor32();
	private delegate float DelegateReadFloat();
	private delegate int DelegateReadIndex(int mode);
	private delegate Color32 DelegateReadIndexedColor32();
	private delegate Vector3 DelegateReadIndexedVector3();
	private delegate int DelegateReadInt32();
	private delegate float DelegateReadKFloat();
	private delegate KubModel DelegateReadModel();
	private delegate KubNode DelegateReadNode();
	private delegate ushort DelegateReadUInt16();
	private delegate uint DelegateReadUInt32();
	private delegate Vector3 DelegateReadVector3();

}

}
