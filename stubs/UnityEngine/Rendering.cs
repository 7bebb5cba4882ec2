// Stand-in for UnityEngine.Rendering (not Unity's code): the shadow casting mode enum renderers carry.
namespace UnityEngine.Rendering;

public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
