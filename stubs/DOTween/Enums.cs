// Stand-in for DOTween's (DG.Tweening) enums and callback delegates: Ease, LoopType, UpdateType,
// RotateMode, PathType, PathMode, LogBehaviour, TweenCallback, and the Core getter/setter delegates.
namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Unset, Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart,
        InQuint, OutQuint, InOutQuint,
        InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic,
        InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }

    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental
    }

    /// <summary>All update types run on the engine loop's per-frame update.</summary>
    public enum UpdateType
    {
        Normal,
        Late,
        Fixed,
        Manual
    }

    public enum RotateMode
    {
        Fast,
        FastBeyond360,
        WorldAxisAdd,
        LocalAxisAdd
    }

    public enum PathType
    {
        Linear,
        CatmullRom
    }

    public enum PathMode
    {
        Ignore,
        Full3D,
        TopDown2D,
        Sideways2D
    }

    public enum LogBehaviour
    {
        Default,
        Verbose,
        ErrorsOnly
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}
