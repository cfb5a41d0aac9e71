// Stand-in for the DOTween library (namespace DG.Tweening): the Ease names and DOKill; the stand-in
// runs no tweens, so there is never anything to kill.
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset,
        Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart,
        InQuint, OutQuint, InOutQuint,
        InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic,
        InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce,
        Flash, InFlash, OutFlash, InOutFlash,
    }

    public static class ShortcutExtensions
    {
        // Returns how many tweens were killed: always 0 here.
        public static int DOKill(this Component target, bool complete = false) => 0;
    }
}
