// Stand-in for Amplify Occlusion's AmplifyOcclusionEffect (SSAO camera effect, not rebuilt): a component that can be enabled.
using UnityEngine;

/// <summary>
/// Nothing is drawn here, unlike Amplify Occlusion.
/// </summary>
public class AmplifyOcclusionEffect : MonoBehaviour
{
}
