// Stand-in for DOTween's DOTweenModuleUI (DG.Tweening): DOFade on the UI types the game fades
// (Graphic, so Image, Text and TextMeshPro texts, and CanvasGroup).
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            Tweener tweener = TweenManager.Value(() => target.color.a, a =>
            {
                Color c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration, (a, b, t) => a + (b - a) * t);
            tweener.target = target;
            return tweener;
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            Tweener tweener = TweenManager.Value(() => target.alpha, a => target.alpha = a, endValue, duration, (a, b, t) => a + (b - a) * t);
            tweener.target = target;
            return tweener;
        }
    }
}
