// Stand-in for DOTween's Tween, Tweener and Sequence (DG.Tweening): a tween moves its value from the
// value it finds when it starts (after its delay) to its end value over its duration, with eases,
// loops (Restart, Yoyo, Incremental) and callbacks; a Sequence plays nested tweens and callbacks on
// one timeline. Tweens are advanced by DOTween's manager on the engine's frame loop.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal object target;

        internal float m_duration;
        internal int m_loops = 1;
        internal LoopType m_loopType = LoopType.Restart;
        internal float m_delay;
        internal float m_elapsedDelay;
        internal Ease m_ease = Ease.OutQuad;
        internal float m_overshoot = 1.70158f;
        internal float m_period;
        internal bool m_independentUpdate;
        internal bool m_autoKill = true;

        internal bool m_active = true;
        internal bool m_playing = true;
        internal bool m_started;
        internal bool m_complete;
        internal float m_elapsed;
        internal int m_loop;
        internal Sequence m_parent;

        internal TweenCallback m_onStart;
        internal TweenCallback m_onPlay;
        internal TweenCallback m_onUpdate;
        internal TweenCallback m_onComplete;
        internal TweenCallback m_onKill;

        /// <summary>Duration of all loops (infinite loops give infinity).</summary>
        internal float FullDuration
        {
            get
            {
                return m_loops < 0 ? float.PositiveInfinity : m_duration * m_loops;
            }
        }

        /// <summary>Captures the start values, once, when the tween first plays.</summary>
        internal virtual void Startup()
        {
        }

        /// <summary>Sets the tweened value for the eased progress of the given loop.</summary>
        internal abstract void Apply(float in_eased, int in_loop);

        internal virtual void OnLoopStart(int in_loop)
        {
        }

        internal bool TargetDestroyed()
        {
            UnityEngine.Object unityTarget = target as UnityEngine.Object;
            return (target is UnityEngine.Object) && unityTarget == null;
        }

        internal static void Fire(TweenCallback in_callback)
        {
            if (in_callback == null)
            {
                return;
            }
            try
            {
                in_callback();
            }
            catch (Exception e)
            {
                // As DOTween's safe mode: an error in a callback is reported and the tweens go on.
                UnityEngine.Debug.LogWarning("DOTween: error in a tween callback: " + e);
            }
        }

        internal void StartIfNeeded()
        {
            if (!m_started)
            {
                m_started = true;
                Startup();
                Fire(m_onStart);
                Fire(m_onPlay);
            }
        }

        /// <summary>Renders the tween at in_elapsed seconds past its delay (all loops).</summary>
        internal void Goto(float in_elapsed)
        {
            float elapsed = Math.Max(0f, Math.Min(in_elapsed, FullDuration));
            int loop;
            float position;
            if (m_duration <= 0f)
            {
                loop = m_loops < 0 ? 0 : m_loops - 1;
                position = 1f;
            }
            else
            {
                loop = (int)Math.Min(elapsed / m_duration, int.MaxValue - 1);
                position = (elapsed - loop * m_duration) / m_duration;
                if (m_loops >= 0 && loop >= m_loops)
                {
                    loop = m_loops - 1;
                    position = 1f;
                }
            }
            if (loop != m_loop)
            {
                if (loop > m_loop)
                {
                    Render(m_loop, 1f);
                }
                m_loop = loop;
                OnLoopStart(loop);
            }
            Render(loop, position);
            m_elapsed = elapsed;
        }

        private void Render(int in_loop, float in_position)
        {
            float position = (m_loopType == LoopType.Yoyo && (in_loop & 1) == 1) ? 1f - in_position : in_position;
            Apply(EaseManager.Evaluate(m_ease, position, m_overshoot, m_period), m_loopType == LoopType.Incremental ? in_loop : 0);
        }

        /// <summary>One frame of a tween that is not nested in a Sequence.</summary>
        internal void Step(float in_deltaTime)
        {
            if (!m_active || !m_playing || m_complete)
            {
                return;
            }
            if (TargetDestroyed())
            {
                TweenManager.Kill(this);
                return;
            }
            float dt = in_deltaTime;
            if (m_elapsedDelay < m_delay)
            {
                m_elapsedDelay += dt;
                if (m_elapsedDelay < m_delay)
                {
                    return;
                }
                dt = m_elapsedDelay - m_delay;
                m_elapsedDelay = m_delay;
            }
            StartIfNeeded();
            if (!m_active)
            {
                return;
            }
            Goto(m_elapsed + dt);
            Fire(m_onUpdate);
            if (m_active && m_loops >= 0 && m_elapsed >= FullDuration)
            {
                ReachEnd();
            }
        }

        /// <summary>Renders a tween nested in a Sequence at its local time.</summary>
        internal void RenderNested(float in_elapsed)
        {
            if (!m_active || TargetDestroyed() || (m_started && in_elapsed == m_elapsed))
            {
                return;
            }
            StartIfNeeded();
            Goto(in_elapsed);
            Fire(m_onUpdate);
            bool atEnd = m_elapsed >= FullDuration;
            if (atEnd && !m_complete)
            {
                m_complete = true;
                Fire(m_onComplete);
            }
            else if (!atEnd)
            {
                m_complete = false;
            }
        }

        internal void ReachEnd()
        {
            m_complete = true;
            m_playing = false;
            Fire(m_onComplete);
            if (m_autoKill && m_active)
            {
                TweenManager.Kill(this);
            }
        }

        internal void Deactivate()
        {
            m_active = false;
            m_playing = false;
        }
    }

    /// <summary>
    /// Tweener adds no members in this stub, unlike DOTween's Tweener, which offers
    /// ChangeStartValue, ChangeEndValue and ChangeValues.
    /// </summary>
    public abstract class Tweener : Tween
    {
    }

    /// <summary>A Tweener whose start capture and value setting are given as delegates.</summary>
    internal sealed class DelegateTweener : Tweener
    {
        private readonly Action m_startup;
        private readonly Action<float, int> m_apply;

        internal DelegateTweener(float in_duration, Action in_startup, Action<float, int> in_apply)
        {
            m_duration = in_duration;
            m_startup = in_startup;
            m_apply = in_apply;
        }

        internal override void Startup()
        {
            if (m_startup != null)
            {
                m_startup();
            }
        }

        internal override void Apply(float in_eased, int in_loop)
        {
            m_apply(in_eased, in_loop);
        }
    }

    public sealed class Sequence : Tween
    {
        private struct Item
        {
            public float m_time;
            public Tween m_tween;
            public TweenCallback m_callback;
        }

        private readonly List<Item> m_items = new List<Item>();
        private float m_lastTime = -1f;

        internal Sequence()
        {
            m_ease = Ease.Linear;
        }

        internal Sequence DoInsert(float in_time, Tween in_tween)
        {
            if (in_tween == null || !in_tween.m_active || in_tween.m_parent != null)
            {
                return this;
            }
            TweenManager.Detach(in_tween);
            in_tween.m_parent = this;
            float time = in_time + in_tween.m_delay;
            in_tween.m_delay = 0f;
            in_tween.m_elapsedDelay = 0f;
            in_tween.m_autoKill = false;
            if (in_tween.m_loops < 0)
            {
                in_tween.m_loops = 1;
            }
            m_items.Add(new Item { m_time = time, m_tween = in_tween });
            m_duration = Math.Max(m_duration, time + in_tween.FullDuration);
            return this;
        }

        internal Sequence DoInsertCallback(float in_time, TweenCallback in_callback)
        {
            m_items.Add(new Item { m_time = in_time, m_callback = in_callback });
            m_duration = Math.Max(m_duration, in_time);
            return this;
        }

        internal Sequence DoAppendInterval(float in_interval)
        {
            m_duration += in_interval;
            return this;
        }

        internal override void OnLoopStart(int in_loop)
        {
            if (m_loopType == LoopType.Yoyo)
            {
                return;
            }
            for (int i = m_items.Count - 1; i >= 0; i--)
            {
                Tween tween = m_items[i].m_tween;
                if (tween != null && tween.m_started)
                {
                    tween.RenderNested(0f);
                }
            }
            m_lastTime = -1f;
        }

        internal override void Apply(float in_eased, int in_loop)
        {
            float time = in_eased * m_duration;
            bool forward = time >= m_lastTime;
            int count = m_items.Count;
            for (int n = 0; n < count && m_active; n++)
            {
                Item item = m_items[forward ? n : count - 1 - n];
                if (item.m_tween != null)
                {
                    float local = time - item.m_time;
                    if (local >= 0f || item.m_tween.m_started)
                    {
                        item.m_tween.RenderNested(Math.Max(0f, Math.Min(local, item.m_tween.FullDuration)));
                    }
                }
                else if (forward && m_lastTime < item.m_time && item.m_time <= time)
                {
                    Fire(item.m_callback);
                }
            }
            m_lastTime = time;
        }

        internal void KillNested()
        {
            foreach (Item item in m_items)
            {
                if (item.m_tween != null)
                {
                    item.m_tween.Deactivate();
                    Sequence nested = item.m_tween as Sequence;
                    if (nested != null)
                    {
                        nested.KillNested();
                    }
                }
            }
        }
    }
}
