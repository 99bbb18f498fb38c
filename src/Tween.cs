/*
 * Maps a linear progress factor to an eased one by the chosen curve; factors outside 0..1 are not
 * clamped.
 */
using System;

namespace Telnefen.Core.Framework.Tween
{
    public enum TweenType
    {
        Linear,
        Cubic_EaseOut,
        Expo_EaseOut,
    }

    public static class Tween
    {
        //--|进度 0..1 换算成缓动后的进度，0 时为 0，1 时为 1|-------------------
        public static float tweenTo(float factor, TweenType type)
        {
            switch (type)
            {
                case TweenType.Cubic_EaseOut:
                    return 1f - (1f - factor) * (1f - factor) * (1f - factor);
                case TweenType.Expo_EaseOut:
                    // The check forces exactly 1 at the end, since 1 - 2^-10 is about 0.999;
                    // factor 0.5 gives 1 - 2^-5 = 0.96875.
                    return factor >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * factor);
                default:
                    return factor;
            }
        }
    }
}
