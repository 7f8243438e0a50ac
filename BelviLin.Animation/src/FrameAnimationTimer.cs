/*
 * Steps a frame index between 0 and totalFrames minus 1 on a Windows Forms timer, forward or
 * backward as Direction says, and raises Tick for each frame reached. Frequencey must run first to
 * set the frame count and the interval. Changing Direction starts the timer, setting the current
 * direction again does nothing, and reaching either end stops the timer without a Tick for that
 * step.
 */
using System;

namespace BelviLin.Animation
{
    public class FrameAnimationTimer : System.Windows.Forms.Timer
    {
        public FrameAnimationTimer() { }

        public FrameAnimationTimer(System.ComponentModel.IContainer container)
            : base(container) { }

        private int totalFrames = 0;
        private int currentFrame = 0;
        private int direction = 0;
        public void Frequencey(int totalFrames, TimeSpan duration)
        {
            this.totalFrames = totalFrames;
            // The cast applies before the division, so this is whole milliseconds per frame: 1000
            // ms over 30 frames gives 33. Zero frames throws, and a result under 1 is refused by
            // Interval.
            Interval = (int)duration.TotalMilliseconds / totalFrames;
        }

        public int CurrentFrame
        {
            get { return currentFrame; }
        }

        public float Convergence
        {
            // The last frame is totalFrames - 1, so with 10 frames this tops out at 0.9.
            get { return (float)currentFrame / totalFrames; }
        }

        public AnimationDirection Direction
        {
            set 
            {
                if (value == AnimationDirection.Forward)
                {
                    if (direction == 1)
                        return;
                    direction = 1;
                }
                else
                    if (value == AnimationDirection.Backward)
                    {
                        if (direction == -1)
                            return;
                        direction = -1;
                    }
                    else
                    {
                        if (direction == 0)
                            return;
                        direction = 0;
                    }
                Start();
            }
        }

        public bool IsAnimating
        {
            get { return direction != 0; }
        }

        protected override void OnTick(EventArgs e)
        {
            currentFrame += direction;
            if (currentFrame == -1)
            {
                currentFrame = 0;
                direction = 0;
                this.Stop();
            }
            else
                if (currentFrame == totalFrames)
                {
                    currentFrame = totalFrames - 1;
                    this.Stop();
                    direction = 0;
                }
                else
                    base.OnTick(e);
        }        
    }
}
