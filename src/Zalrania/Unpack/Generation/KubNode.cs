/*
 * Pairs a model number with the matrix that places that model.
 */
using UnityEngine;

namespace Zalrania.Unpack.Generation {

public sealed class KubNode {
	public uint model;
	public Matrix4x4 transformMatrix;
}


}
