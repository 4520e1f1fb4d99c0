/*
 * Easing curves a tween can use, from linear to the overshooting OutBack.
 */
namespace RAID.Ralvelia.Tweening
{
    public enum Ease
    {
        Linear,
        InOutSine,
        InOutQuad,
        OutCubic,
        OutBack
    }
}
