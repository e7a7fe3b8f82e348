// Stand-in for DOTween's ShortcutExtensions and the RectTransform part of DOTweenModuleUI
// (DG.Tweening): the DO... shortcuts on Transform and RectTransform that the game calls, and DOKill
// on any Component. Each shortcut's target is the component it is called on.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static readonly System.Random s_random = new System.Random();

        private static T Target<T>(T in_tween, Component in_target) where T : Tween
        {
            in_tween.target = in_target;
            return in_tween;
        }

        private static float Snap(float in_value, bool in_snapping)
        {
            return in_snapping ? (float)Math.Round(in_value) : in_value;
        }

        private static Vector3 Snap(Vector3 in_value, bool in_snapping)
        {
            return in_snapping ? new Vector3(Snap(in_value.x, true), Snap(in_value.y, true), Snap(in_value.z, true)) : in_value;
        }

        private static Vector2 Snap(Vector2 in_value, bool in_snapping)
        {
            return in_snapping ? new Vector2(Snap(in_value.x, true), Snap(in_value.y, true)) : in_value;
        }

        private static Tweener Float(Component in_target, Func<float> in_getter, Action<float> in_setter, float in_end, float in_duration)
        {
            return Target(TweenManager.Value(in_getter, in_setter, in_end, in_duration, (a, b, t) => a + (b - a) * t), in_target);
        }

        private static Tweener Vector(Component in_target, Func<Vector3> in_getter, Action<Vector3> in_setter, Vector3 in_end, float in_duration)
        {
            return Target(TweenManager.Value(in_getter, in_setter, in_end, in_duration, TweenManager.Lerp), in_target);
        }

        private static Tweener Vector(Component in_target, Func<Vector2> in_getter, Action<Vector2> in_setter, Vector2 in_end, float in_duration)
        {
            return Target(TweenManager.Value(in_getter, in_setter, in_end, in_duration, TweenManager.Lerp), in_target);
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenManager.KillTarget(target, complete);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector(target, () => target.position, v => target.position = Snap(v, snapping), endValue, duration);
        }

        public static Tweener DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.position.z, z =>
            {
                Vector3 p = target.position;
                p.z = Snap(z, snapping);
                target.position = p;
            }, endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector(target, () => target.localPosition, v => target.localPosition = Snap(v, snapping), endValue, duration);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.localPosition.x, x =>
            {
                Vector3 p = target.localPosition;
                p.x = Snap(x, snapping);
                target.localPosition = p;
            }, endValue, duration);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.localPosition.y, y =>
            {
                Vector3 p = target.localPosition;
                p.y = Snap(y, snapping);
                target.localPosition = p;
            }, endValue, duration);
        }

        /// <summary>Moves by byValue, adding only its own change each frame so other moves blend in.</summary>
        public static Tweener DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
        {
            Vector3 applied = Vector3.zero;
            return Target(new DelegateTweener(duration, () => applied = Vector3.zero, (e, loop) =>
            {
                Vector3 now = TweenManager.Lerp(Vector3.zero, byValue, loop + e);
                Vector3 p = target.localPosition;
                target.localPosition = Snap(new Vector3(p.x + now.x - applied.x, p.y + now.y - applied.y, p.z + now.z - applied.z), snapping);
                applied = now;
            }).Added(), target);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return Float(target, () => target.localScale.y, y =>
            {
                Vector3 s = target.localScale;
                s.y = y;
                target.localScale = s;
            }, endValue, duration);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, () => target.rotation, q => target.rotation = q, endValue, duration, mode);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, () => target.localRotation, q => target.localRotation = q, endValue, duration, mode);
        }

        private static Tweener Rotate(Transform in_target, Func<Quaternion> in_getter, Action<Quaternion> in_setter, Vector3 in_end, float in_duration, RotateMode in_mode)
        {
            Quaternion start = Quaternion.identity;
            Quaternion end = Quaternion.Euler(in_end);
            return Target(new DelegateTweener(in_duration, () => start = in_getter(), (e, loop) =>
            {
                float t = loop + e;
                switch (in_mode)
                {
                    case RotateMode.WorldAxisAdd:
                        in_setter(Quaternion.Euler(in_end * t) * start);
                        break;
                    case RotateMode.LocalAxisAdd:
                        in_setter(start * Quaternion.Euler(in_end * t));
                        break;
                    case RotateMode.FastBeyond360:
                        in_setter(Quaternion.Euler(TweenManager.Lerp(start.eulerAngles, in_end, t)));
                        break;
                    default:
                        in_setter(Slerp(start, end, t));
                        break;
                }
            }).Added(), in_target);
        }

        /// <summary>Shortest-path spherical interpolation; t may leave 0..1 for overshooting eases.</summary>
        private static Quaternion Slerp(Quaternion in_a, Quaternion in_b, float in_t)
        {
            double dot = in_a.x * in_b.x + in_a.y * in_b.y + in_a.z * in_b.z + in_a.w * in_b.w;
            float sign = dot < 0 ? -1f : 1f;
            dot = Math.Abs(dot);
            double wa = 1.0 - in_t;
            double wb = in_t;
            if (dot < 0.9995)
            {
                double angle = Math.Acos(dot);
                double sin = Math.Sin(angle);
                wa = Math.Sin((1.0 - in_t) * angle) / sin;
                wb = Math.Sin(in_t * angle) / sin;
            }
            wb *= sign;
            double x = wa * in_a.x + wb * in_b.x;
            double y = wa * in_a.y + wb * in_b.y;
            double z = wa * in_a.z + wb * in_b.z;
            double w = wa * in_a.w + wb * in_b.w;
            double length = Math.Sqrt(x * x + y * y + z * z + w * w);
            return new Quaternion((float)(x / length), (float)(y / length), (float)(z / length), (float)(w / length));
        }

        /// <summary>A decaying oscillation of in_punch around the start scale, ending at the start.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Offset(target, () => target.localScale, v => target.localScale = v, duration, t => punch * Punch(t, vibrato, elasticity));
        }

        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
        {
            return Offset(target, () => target.localPosition, v => target.localPosition = Snap(v, snapping), duration, t => punch * Punch(t, vibrato, elasticity));
        }

        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            return Offset(target, () => target.localScale, v => target.localScale = v, duration, Shake(new Vector3(strength, strength, strength), duration, vibrato, fadeOut));
        }

        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return target.DOShakePosition(duration, new Vector3(strength, strength, strength), vibrato, randomness, snapping, fadeOut);
        }

        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return Offset(target, () => target.localPosition, v => target.localPosition = Snap(v, snapping), duration, Shake(strength, duration, vibrato, fadeOut));
        }

        /// <summary>A tween that sets start + in_offset(progress), the offset being zero at the end.</summary>
        private static Tweener Offset(Transform in_target, Func<Vector3> in_getter, Action<Vector3> in_setter, float in_duration, Func<float, Vector3> in_offset)
        {
            Vector3 start = Vector3.zero;
            Tweener tweener = new DelegateTweener(in_duration, () => start = in_getter(), (e, loop) =>
            {
                Vector3 offset = in_offset(Math.Max(0f, Math.Min(1f, e)));
                in_setter(new Vector3(start.x + offset.x, start.y + offset.y, start.z + offset.z));
            }).Added();
            tweener.m_ease = Ease.Linear;
            return Target(tweener, in_target);
        }

        private static float Punch(float in_t, int in_vibrato, float in_elasticity)
        {
            if (in_t >= 1f)
            {
                return 0f;
            }
            int halfWaves = Math.Max(1, in_vibrato);
            float firstPeak = 0.5f / halfWaves;
            float envelope = Math.Min(1f, (1f - in_t) / (1f - firstPeak));
            float wave = (float)Math.Sin(Math.PI * halfWaves * in_t);
            return (wave < 0f ? wave * in_elasticity : wave) * envelope;
        }

        private static Func<float, Vector3> Shake(Vector3 in_strength, float in_duration, int in_vibrato, bool in_fadeOut)
        {
            // The randomness argument of the shake shortcuts never reaches this point. In this
            // stub each shake point only flips sign along every axis and gets a random size of 30
            // to 100 percent of the strength. In DOTween, randomness (0 to 180) turns each shake
            // direction at random, and 0 keeps the shake along a single direction.
            int steps = Math.Max(2, (int)(in_vibrato * in_duration));
            Vector3[] points = new Vector3[steps + 1];
            for (int i = 1; i < steps; i++)
            {
                float sign = (i & 1) == 0 ? -1f : 1f;
                float fade = in_fadeOut ? 1f - (float)i / steps : 1f;
                points[i] = new Vector3(in_strength.x * Next(sign), in_strength.y * Next(sign), in_strength.z * Next(sign)) * fade;
            }
            return t =>
            {
                float at = t * steps;
                int i = Math.Min(steps - 1, (int)at);
                return TweenManager.Lerp(points[i], points[i + 1], at - i);
            };
        }

        private static float Next(float in_sign)
        {
            return in_sign * (0.3f + 0.7f * (float)s_random.NextDouble());
        }

        /// <summary>
        /// gizmoColor is ignored in this stub, unlike DOTween, which uses it to draw the path as a
        /// gizmo in the editor's scene view.
        /// </summary>
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
        {
            Vector3[] samples = null;
            float[] lengths = null;
            return Target(new DelegateTweener(duration, () =>
            {
                Vector3[] points = new Vector3[path.Length + 1];
                points[0] = target.position;
                Array.Copy(path, 0, points, 1, path.Length);
                int perSegment = pathType == PathType.CatmullRom ? Math.Max(1, resolution) : 1;
                samples = new Vector3[(points.Length - 1) * perSegment + 1];
                lengths = new float[samples.Length];
                for (int s = 0; s < samples.Length; s++)
                {
                    int segment = Math.Min(points.Length - 2, s / perSegment);
                    float u = (float)(s - segment * perSegment) / perSegment;
                    samples[s] = segment < 0 ? points[0] : CatmullRom(points, segment, u);
                    lengths[s] = s == 0 ? 0f : lengths[s - 1] + Vector3.Distance(samples[s - 1], samples[s]);
                }
            }, (e, loop) =>
            {
                float distance = Math.Max(0f, Math.Min(1f, e)) * lengths[lengths.Length - 1];
                int i = 1;
                while (i < lengths.Length - 1 && lengths[i] < distance)
                {
                    i++;
                }
                if (lengths.Length < 2)
                {
                    target.position = samples[0];
                    return;
                }
                float span = lengths[i] - lengths[i - 1];
                target.position = TweenManager.Lerp(samples[i - 1], samples[i], span > 0f ? (distance - lengths[i - 1]) / span : 1f);
            }).Added(), target);
        }

        /// <summary>Catmull-Rom point between in_points[in_segment] and the next one, ends repeated.</summary>
        private static Vector3 CatmullRom(Vector3[] in_points, int in_segment, float in_u)
        {
            Vector3 p0 = in_points[Math.Max(0, in_segment - 1)];
            Vector3 p1 = in_points[in_segment];
            Vector3 p2 = in_points[in_segment + 1];
            Vector3 p3 = in_points[Math.Min(in_points.Length - 1, in_segment + 2)];
            float u2 = in_u * in_u;
            float u3 = u2 * in_u;
            return 0.5f * (2f * p1 + (p2 - p0) * in_u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Vector(target, () => target.anchoredPosition, v => target.anchoredPosition = Snap(v, snapping), endValue, duration);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.anchoredPosition.x, x =>
            {
                Vector2 p = target.anchoredPosition;
                p.x = Snap(x, snapping);
                target.anchoredPosition = p;
            }, endValue, duration);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.anchoredPosition.y, y =>
            {
                Vector2 p = target.anchoredPosition;
                p.y = Snap(y, snapping);
                target.anchoredPosition = p;
            }, endValue, duration);
        }

        public static Tweener DOAnchorMin(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Vector(target, () => target.anchorMin, v => target.anchorMin = Snap(v, snapping), endValue, duration);
        }

        public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Vector(target, () => target.anchorMax, v => target.anchorMax = Snap(v, snapping), endValue, duration);
        }

        /// <summary>Jumps in_numJumps times (arcs of in_jumpPower) while moving to endValue, as a Sequence.</summary>
        public static Sequence DOJumpAnchorPos(this RectTransform target, Vector2 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            Vector2 start = Vector2.zero;
            int jumps = Math.Max(1, numJumps);
            Tweener jump = new DelegateTweener(duration, () => start = target.anchoredPosition, (e, loop) =>
            {
                Vector2 p = TweenManager.Lerp(start, endValue, e);
                p.y += jumpPower * Math.Abs((float)Math.Sin(Math.PI * jumps * e));
                target.anchoredPosition = Snap(p, snapping);
            }).Added();
            jump.m_ease = Ease.Linear;
            jump.target = target;
            return Target(DOTween.Sequence().Append(jump), target);
        }
    }

    internal static class DelegateTweenerExtensions
    {
        internal static Tweener Added(this DelegateTweener in_tweener)
        {
            TweenManager.Add(in_tweener);
            return in_tweener;
        }
    }
}
