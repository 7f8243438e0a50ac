/*
 * Option sets for how interpolation timers loop, finish a pass, and step frame animations.
 */
namespace BelviLin.Animation
{
    public enum AnimationLoop
    { 
        Forever,
        Counter
    }

    public enum AnimationEnd
    {
        Frozen,
        Reset,
        Reverse
    }

    public enum AnimationDirection
    {
        Forward,
        Backward,
        None
    }
}
