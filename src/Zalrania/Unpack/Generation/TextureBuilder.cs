/*
 * Declares two UnityEvent types, one without arguments and one carrying a float.
 */
using UnityEngine.Events;

namespace Zalrania.Unpack.Generation {

public class PostTexParseEvent : UnityEvent { }
public class TextureProgressEvent : UnityEvent<float> { }


}
