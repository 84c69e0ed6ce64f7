/*
 * Two skew span modes: Default is 0, AsMaxSkewFactor is 1.
 */
namespace DG.Tweening
{
    public enum TMPSkewSpanMode
    {
        Default,
        AsMaxSkewFactor
    }
}
