// Stand-in for DOTween's easing (DG.Tweening.Core.Easing.EaseManager): the usual Penner equations,
// with DOTween's overshoot (Back) / amplitude and period (Elastic) parameters.
using System;

namespace DG.Tweening
{
    internal static class EaseManager
    {
        private const float k_halfPi = (float)(Math.PI / 2.0);
        private const float k_twoPi = (float)(Math.PI * 2.0);

        /// <summary>Eased value of the normalised time in_t (0..1); Unset uses DOTween's default, OutQuad.</summary>
        internal static float Evaluate(Ease in_ease, float in_t, float in_overshoot, float in_period)
        {
            float t = in_t;
            switch (in_ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * k_halfPi);
                case Ease.OutSine: return (float)Math.Sin(t * k_halfPi);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad: return In(t, 2);
                case Ease.InOutQuad: return InOut(t, 2);
                case Ease.InCubic: return In(t, 3);
                case Ease.OutCubic: return Out(t, 3);
                case Ease.InOutCubic: return InOut(t, 3);
                case Ease.InQuart: return In(t, 4);
                case Ease.OutQuart: return Out(t, 4);
                case Ease.InOutQuart: return InOut(t, 4);
                case Ease.InQuint: return In(t, 5);
                case Ease.OutQuint: return Out(t, 5);
                case Ease.InOutQuint: return InOut(t, 5);
                case Ease.InExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    if (t <= 0f || t >= 1f)
                    {
                        return t <= 0f ? 0f : 1f;
                    }
                    return t < 0.5f ? 0.5f * (float)Math.Pow(2, 20 * t - 10) : 0.5f * (2f - (float)Math.Pow(2, -20 * t + 10));
                case Ease.InCirc: return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
                case Ease.OutCirc: return (float)Math.Sqrt(Math.Max(0f, 1f - (t - 1f) * (t - 1f)));
                case Ease.InOutCirc:
                    return t < 0.5f ? (1f - (float)Math.Sqrt(Math.Max(0f, 1f - 4f * t * t))) * 0.5f
                                    : ((float)Math.Sqrt(Math.Max(0f, 1f - (2f * t - 2f) * (2f * t - 2f))) + 1f) * 0.5f;
                case Ease.InBack: return t * t * ((in_overshoot + 1f) * t - in_overshoot);
                case Ease.OutBack:
                {
                    float u = t - 1f;
                    return u * u * ((in_overshoot + 1f) * u + in_overshoot) + 1f;
                }
                case Ease.InOutBack:
                {
                    float s = in_overshoot * 1.525f;
                    float u = 2f * t;
                    if (u < 1f)
                    {
                        return 0.5f * (u * u * ((s + 1f) * u - s));
                    }
                    u -= 2f;
                    return 0.5f * (u * u * ((s + 1f) * u + s) + 2f);
                }
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) * 0.5f : (1f + OutBounce(2f * t - 1f)) * 0.5f;
                case Ease.InElastic:
                case Ease.OutElastic:
                case Ease.InOutElastic:
                    return Elastic(in_ease, t, in_overshoot, in_period);
                default: return Out(t, 2);
            }
        }

        private static float In(float in_t, int in_power)
        {
            return (float)Math.Pow(in_t, in_power);
        }

        private static float Out(float in_t, int in_power)
        {
            return 1f - (float)Math.Pow(1f - in_t, in_power);
        }

        private static float InOut(float in_t, int in_power)
        {
            return in_t < 0.5f ? (float)(Math.Pow(2, in_power - 1) * Math.Pow(in_t, in_power))
                               : 1f - (float)Math.Pow(-2f * in_t + 2f, in_power) * 0.5f;
        }

        private static float OutBounce(float in_t)
        {
            const float n = 7.5625f;
            const float d = 2.75f;
            float t = in_t;
            if (t < 1f / d)
            {
                return n * t * t;
            }
            if (t < 2f / d)
            {
                t -= 1.5f / d;
                return n * t * t + 0.75f;
            }
            if (t < 2.5f / d)
            {
                t -= 2.25f / d;
                return n * t * t + 0.9375f;
            }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }

        private static float Elastic(Ease in_ease, float in_t, float in_amplitude, float in_period)
        {
            if (in_t <= 0f || in_t >= 1f)
            {
                return in_t <= 0f ? 0f : 1f;
            }
            float period = in_period > 0f ? in_period : (in_ease == Ease.InOutElastic ? 0.45f : 0.3f);
            float amplitude = in_amplitude;
            float s;
            if (amplitude < 1f)
            {
                amplitude = 1f;
                s = period / 4f;
            }
            else
            {
                s = period / k_twoPi * (float)Math.Asin(1f / amplitude);
            }
            if (in_ease == Ease.OutElastic)
            {
                return amplitude * (float)Math.Pow(2, -10 * in_t) * (float)Math.Sin((in_t - s) * k_twoPi / period) + 1f;
            }
            if (in_ease == Ease.InElastic)
            {
                float u = in_t - 1f;
                return -(amplitude * (float)Math.Pow(2, 10 * u) * (float)Math.Sin((u - s) * k_twoPi / period));
            }
            float v = 2f * in_t - 1f;
            if (v < 0f)
            {
                return -0.5f * amplitude * (float)Math.Pow(2, 10 * v) * (float)Math.Sin((v - s) * k_twoPi / period);
            }
            return amplitude * (float)Math.Pow(2, -10 * v) * (float)Math.Sin((v - s) * k_twoPi / period) * 0.5f + 1f;
        }
    }
}
