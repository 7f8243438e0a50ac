/*
 * Animates a double property from From to To by adding a fixed step on each tick of a Windows
 * Forms timer and writing the result into the property bound with SetOwner. The base Start
 * computes the step from Distance, Duration and Interval. Each tick here advances the shared
 * InternalValue, then uses AnimationEnd to clamp at To, jump back to From, or turn around, and
 * calls Stop, which the base turns into a real stop or another pass. The owner is written on every
 * running tick and on the stopping tick, and Tick is raised each time.
 */
using System;

namespace BelviLin.Animation
{
    public class DoubleLinearInterpolationTimer : SimpleLinearInterpolationTimer
    {
        private double from;
        private double to;

        public DoubleLinearInterpolationTimer() { }

        public DoubleLinearInterpolationTimer(System.ComponentModel.IContainer container)
            : base(container) { }

        public double From
        {
            get { return from; }
            // Assigning From also moves the current value there; Start does not rewind it, so set
            // From again before rerunning a finished run.
            set 
            { 
                from = value;
                InternalValue = from;
            }
        }

        public double To
        {
            get { return to; }
            set { to = value; }
        }

        public double Value
        {
            get { return InternalValue; }
        }

        protected override double Distance
        {
            get
            {
                return to - from;
            }
        }

        protected override void OnTick(EventArgs e)
        {
            // Example: From 0, To 10, Duration 100 ms and Interval 10 ms give Delta 1, so the
            // value lands on 10 after ten ticks.
            InternalValue += Delta;
            if (AnimationEnd == AnimationEnd.Reverse)
            {
                // Distance gives the direction, so a downward run turns at To as well; a zero
                // Distance ends on the first tick.
                if (Delta * Distance > 0 && (InternalValue - To) * Distance >= 0)
                {
                    InternalValue = To;
                    Delta *= -1;
                }
                else
                    if ((InternalValue - From) * Distance <= 0)
                    {

                        InternalValue = From;
                        SetValue();
                        this.Stop();
                        Delta *= -1;
                    }
            }
            else
            {
                if (Distance > 0)
                {
                    if (InternalValue >= To)
                    {
                        if (AnimationEnd == AnimationEnd.Frozen)
                        {
                            InternalValue = To;
                            SetValue();
                            this.Stop();
                        }
                        else
                            if (AnimationEnd == AnimationEnd.Reset)
                            {
                                // With Reset and passes still left, Stop keeps the timer running,
                                // so the next tick continues from From.
                                InternalValue = From;
                                SetValue();
                                this.Stop();
                            }

                    }
                }
                else
                {
                    if (InternalValue <= To)
                    {
                        if (AnimationEnd == AnimationEnd.Frozen)
                        {
                            InternalValue = To;
                            SetValue();
                            this.Stop();
                        }
                        else
                            if (AnimationEnd == AnimationEnd.Reset)
                            {
                                InternalValue = From;
                                SetValue();
                                this.Stop();
                            }
                    }

                }
            }
            if (Enabled)
                SetValue();
            base.OnTick(e);
        }

        /// <summary>
        /// The bound property must accept a double, or reflection throws; Refresh repaints a
        /// Control owner at once so each step is drawn.
        /// </summary>
        private void SetValue()
        {
            if (PropertyInfo != null)
            {
                PropertyInfo.SetValue(Owner, this.Value, null);
                if (Owner is System.Windows.Forms.Control)
                    (Owner as System.Windows.Forms.Control).Refresh();
            }
        }
    }
}
