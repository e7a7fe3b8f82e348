// Stand-in for DOTween's static entry point (DG.Tweening.DOTween) and its tween manager: creates
// generic tweens and sequences, kills and queries them, and advances every playing tween once per
// frame from the engine loop (UnityEngine.EngineLoop.OnUpdate), on scaled or unscaled time.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        /// <summary>
        /// This stub ignores all three arguments and returns nothing. DOTween applies them as its
        /// recycling, safe-mode and logging settings and returns an object for further setup. Here
        /// Init only hooks the per-frame update.
        /// </summary>
        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            TweenManager.EnsureHooked();
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return TweenManager.Value(() => getter(), x => setter(x), endValue, duration, (a, b, t) => a + (b - a) * t);
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return TweenManager.Value(() => getter(), x => setter(x), endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * t));
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return TweenManager.Value(() => getter(), x => setter(x), endValue, duration, TweenManager.Lerp);
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return TweenManager.Value(() => getter(), x => setter(x), endValue, duration, TweenManager.Lerp);
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return TweenManager.Value(() => getter(), x => setter(x), endValue, duration, TweenManager.Lerp);
        }

        /// <summary>A virtual tween: calls the setter with a float going from startValue to endValue.</summary>
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return TweenManager.Value(() => startValue, x => setter(x), endValue, duration, (a, b, t) => a + (b - a) * t);
        }

        public static Sequence Sequence()
        {
            Sequence sequence = new Sequence();
            TweenManager.Add(sequence);
            return sequence;
        }

        public static int KillAll(bool complete = false)
        {
            List<Tween> tweens = new List<Tween>(TweenManager.s_tweens);
            foreach (Tween tween in tweens)
            {
                tween.Kill(complete);
            }
            return tweens.Count;
        }

        /// <summary>
        /// A tween counts here only when its target equals targetOrId, through
        /// TweenManager.Matches. DOTween also matches a tween by the id set on it, so a lookup by
        /// id alone finds nothing in this stub.
        /// </summary>
        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
        {
            foreach (Tween tween in TweenManager.s_tweens)
            {
                if (tween.m_active && TweenManager.Matches(tween, targetOrId) && (!alsoCheckIfIsPlaying || tween.IsPlaying()))
                {
                    return true;
                }
            }
            return false;
        }
    }

    internal static class TweenManager
    {
        /// <summary>Active tweens that are not nested in a Sequence.</summary>
        internal static readonly List<Tween> s_tweens = new List<Tween>();
        private static bool s_hooked;

        internal static void EnsureHooked()
        {
            if (!s_hooked)
            {
                s_hooked = true;
                EngineLoop.OnUpdate += Update;
            }
        }

        internal static void Add(Tween in_tween)
        {
            EnsureHooked();
            s_tweens.Add(in_tween);
        }

        internal static void Detach(Tween in_tween)
        {
            s_tweens.Remove(in_tween);
        }

        internal static bool Matches(Tween in_tween, object in_targetOrId)
        {
            return in_targetOrId != null && Equals(in_tween.target, in_targetOrId);
        }

        internal static void Kill(Tween in_tween)
        {
            if (!in_tween.m_active)
            {
                return;
            }
            in_tween.Deactivate();
            s_tweens.Remove(in_tween);
            Sequence sequence = in_tween as Sequence;
            if (sequence != null)
            {
                sequence.KillNested();
            }
            Tween.Fire(in_tween.m_onKill);
        }

        internal static int KillTarget(object in_target, bool in_complete)
        {
            int killed = 0;
            foreach (Tween tween in new List<Tween>(s_tweens))
            {
                if (tween.m_active && Matches(tween, in_target))
                {
                    tween.Kill(in_complete);
                    killed++;
                }
            }
            return killed;
        }

        private static void Update()
        {
            float scaled = UnityEngine.Time.deltaTime;
            float unscaled = UnityEngine.Time.unscaledDeltaTime;
            foreach (Tween tween in s_tweens.ToArray())
            {
                try
                {
                    tween.Step(tween.m_independentUpdate ? unscaled : scaled);
                }
                catch (Exception e)
                {
                    // As DOTween's safe mode: a tween whose target or setter fails is killed.
                    UnityEngine.Debug.LogWarning("DOTween: tween killed after an error: " + e);
                    Kill(tween);
                }
            }
        }

        internal static Tweener Value<T>(Func<T> in_getter, Action<T> in_setter, T in_end, float in_duration, Func<T, T, float, T> in_lerp)
        {
            T start = default(T);
            DelegateTweener tweener = new DelegateTweener(in_duration,
                () => start = in_getter(),
                (e, loop) => in_setter(in_lerp(start, in_end, loop + e)));
            Add(tweener);
            return tweener;
        }

        internal static Vector2 Lerp(Vector2 in_a, Vector2 in_b, float in_t)
        {
            return new Vector2(in_a.x + (in_b.x - in_a.x) * in_t, in_a.y + (in_b.y - in_a.y) * in_t);
        }

        internal static Vector3 Lerp(Vector3 in_a, Vector3 in_b, float in_t)
        {
            return new Vector3(in_a.x + (in_b.x - in_a.x) * in_t, in_a.y + (in_b.y - in_a.y) * in_t, in_a.z + (in_b.z - in_a.z) * in_t);
        }

        internal static Color Lerp(Color in_a, Color in_b, float in_t)
        {
            return new Color(in_a.r + (in_b.r - in_a.r) * in_t, in_a.g + (in_b.g - in_a.g) * in_t,
                             in_a.b + (in_b.b - in_a.b) * in_t, in_a.a + (in_b.a - in_a.a) * in_t);
        }
    }
}
