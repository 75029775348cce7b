/*
 * Holds a node range given by a start and a count, a material number and a billboard flag.
 */
namespace Zalrania.Unpack.Generation {

public sealed class KubGroup {
	public uint firstNode;
	public uint nodeCount;
	public uint material;
	public bool isBillboard;
}


}
