/*
 * Holds the state shared by the interpolation timers: the bound owner object and property, the run
 * Duration, and the rules for ending and repeating a run. Subclasses call Stop when a pass ends.
 * In Counter mode Stop counts the pass and halts the underlying timer only once LoopCount passes
 * are done, or at once when AnimationEnd is Frozen; in Forever mode it never halts the timer.
 * AnimationStarted and AnimationStopped are raised around the real start and stop of the timer.
 */
using System;
using System.Reflection;

namespace BelviLin.Animation
{
    public class LinearInterpolationTimerBase : System.Windows.Forms.Timer
    {
        public event EventHandler<EventArgs> AnimationStarted;
        protected void OnAnimationStarted()
        {
            if (AnimationStarted != null)
                AnimationStarted(this, new EventArgs());
        }
        public event EventHandler<EventArgs> AnimationStopped;
        protected void OnAnimationStopped()
        {
            if (AnimationStopped != null)
                AnimationStopped(this, new EventArgs());
        }      

        private object owner = null;
        private PropertyInfo propertyInfo = null;

        private TimeSpan duration;
        private AnimationEnd animationEnd = AnimationEnd.Frozen;
        private AnimationLoop animationLoop = AnimationLoop.Counter;
        private int currentLoopCount = 0;
        private int loopCount = 1;

        /// <summary>
        /// The 10 ms interval is the tick rate and also feeds the step size computed at Start.
        /// </summary>
        public LinearInterpolationTimerBase()
        {
            this.Interval = 10;
        }

        public LinearInterpolationTimerBase(System.ComponentModel.IContainer container)
            : base(container)
        {
            this.Interval = 10;
        }

        public int LoopCount
        {
            get { return loopCount; }
            set { loopCount = value; }
        }

        public AnimationLoop AnimationLoop
        {
            get { return animationLoop; }
            set { animationLoop = value; }
        }

        public AnimationEnd AnimationEnd
        {
            get { return animationEnd; }
            set { animationEnd = value; }
        }

        /// <summary>
        /// These declarations hide Timer's non-virtual Start and Stop, so calls through a
        /// System.Windows.Forms.Timer reference skip the loop counting and events. A zero Duration
        /// makes Start return without starting or raising AnimationStarted.
        /// </summary>
        public virtual void Start()
        {
            if (Duration.TotalMilliseconds == 0)
                return;
            currentLoopCount = 0;
            base.Start();
            OnAnimationStarted();
        }

        /// <summary>
        /// With Counter, LoopCount 3 and Reset, the first two calls only count and the timer keeps
        /// running from From; the third stops it. Forever ignores the call.
        /// </summary>
        public virtual void Stop()
        {
            if (animationLoop != AnimationLoop.Forever)
            {
                currentLoopCount++;
                if (currentLoopCount >= loopCount || 
                    animationEnd == AnimationEnd.Frozen)
                {
                    base.Stop();
                    OnAnimationStopped();
                }
            }
        }

        public bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set 
            {
                // Setting Enabled goes through Start so the step and loop count are set; clearing
                // it stops the timer in any loop mode and raises AnimationStopped.
                if (value)
                    Start();
                else
                {
                    base.Stop();
                    OnAnimationStopped();
                }
            }
        }

        public TimeSpan Duration
        {
            get
            {
                return duration;
            }
            set
            {
                duration = value;
            }
        }

        protected object Owner
        {
            get { return owner; }
        }

        protected PropertyInfo PropertyInfo
        {
            get { return propertyInfo; }
        }


        /// <summary>
        /// A null owner clears the binding so ticks only move the internal value; an unknown name
        /// throws, with owner already replaced.
        /// </summary>
        public void SetOwner(object owner, string propertyName)
        {
            this.owner = owner;
            propertyInfo = null;
            if (owner != null)
            {
                propertyInfo = owner.GetType().GetProperty(propertyName);                
                if (propertyInfo == null)
                    throw new Exception("Property name goes not exist.");
            }
        }
    }
}
