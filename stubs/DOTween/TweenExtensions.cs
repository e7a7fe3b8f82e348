// Stand-in for DOTween's TweenSettingsExtensions (chained settings, callbacks and Sequence building)
// and TweenExtensions (control and queries) in DG.Tweening. Like DOTween they tolerate a null or
// killed tween, and settings on a tween nested in a Sequence are left to the Sequence.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null)
            {
                t.m_ease = ease;
            }
            return t;
        }

        /// <summary>overshoot is the Back eases' overshoot or the Elastic eases' amplitude.</summary>
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            if (t != null)
            {
                t.m_ease = ease;
                t.m_overshoot = overshoot;
            }
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && t.m_parent == null)
            {
                t.m_delay = delay;
            }
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            return t.SetLoops(loops, t == null ? LoopType.Restart : t.m_loopType);
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null && t.m_parent == null)
            {
                t.m_loops = loops < 0 ? -1 : (loops == 0 ? 1 : loops);
                t.m_loopType = loopType;
            }
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            return t.SetUpdate(UpdateType.Normal, isIndependentUpdate);
        }

        /// <summary>
        /// updateType is ignored in this stub, and only the independent-update flag is stored.
        /// DOTween instead runs the tween in the Update, LateUpdate or FixedUpdate loop that
        /// updateType names.
        /// </summary>
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
        {
            if (t != null)
            {
                t.m_independentUpdate = isIndependentUpdate;
            }
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
            {
                t.m_onStart = action;
            }
            return t;
        }

        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
            {
                t.m_onPlay = action;
            }
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
            {
                t.m_onUpdate = action;
            }
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
            {
                t.m_onComplete = action;
            }
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
            {
                t.m_onKill = action;
            }
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            return s == null ? null : s.DoInsert(s.m_duration, t);
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            return s == null ? null : s.DoInsert(atPosition, t);
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            return s == null ? null : s.DoAppendInterval(interval);
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            return s == null ? null : s.DoInsertCallback(s.m_duration, callback);
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            return s == null ? null : s.DoInsertCallback(atPosition, callback);
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.m_active || t.m_parent != null)
            {
                return;
            }
            if (complete)
            {
                t.Complete();
            }
            TweenManager.Kill(t);
        }

        /// <summary>Sends the tween to its end and calls OnComplete; no effect with infinite loops.</summary>
        public static void Complete(this Tween t)
        {
            if (t == null || !t.m_active || t.m_parent != null || t.m_loops < 0 || t.m_complete)
            {
                return;
            }
            t.m_elapsedDelay = t.m_delay;
            t.StartIfNeeded();
            if (t.m_active)
            {
                t.Goto(t.FullDuration);
                Tween.Fire(t.m_onUpdate);
            }
            if (t.m_active)
            {
                t.ReachEnd();
            }
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.m_active && t.m_parent == null && !t.m_playing && !t.m_complete)
            {
                t.m_playing = true;
                if (t.m_started)
                {
                    Tween.Fire(t.m_onPlay);
                }
            }
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && t.m_active && t.m_parent == null)
            {
                t.m_playing = false;
            }
            return t;
        }

        public static bool IsActive(this Tween t)
        {
            return t != null && t.m_active;
        }

        public static bool IsPlaying(this Tween t)
        {
            return t != null && t.m_active && t.m_playing && !t.m_complete;
        }
    }
}
