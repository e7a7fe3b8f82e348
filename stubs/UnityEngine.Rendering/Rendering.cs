// Stand-in for UnityEngine.Rendering's ShadowCastingMode (Renderer.shadowCastingMode keeps the value set).
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }
}
