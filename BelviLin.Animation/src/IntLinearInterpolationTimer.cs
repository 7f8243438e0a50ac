/*
 * Animates an int property between From and To, stepping a double underneath on each tick of a
 * Windows Forms timer and writing the rounded value into the property bound with SetOwner. Start
 * in the base sets the step from Distance, Duration and Interval. Each tick here adds the step,
 * picks the end behaviour from AnimationEnd, and calls the base Stop, which halts the timer or
 * lets another pass begin. The owner is written on every running tick and, if it is a Control,
 * repainted.
 */
using System;

namespace BelviLin.Animation
{
    public class IntLinearInterpolationTimer : SimpleLinearInterpolationTimer
    {
        private int from;
        private int to;

        public IntLinearInterpolationTimer() { }

        public IntLinearInterpolationTimer(System.ComponentModel.IContainer container)
            : base(container) { }

        public int From
        {
            get { return from; }
            set 
            { 
                from = value;
                InternalValue = from;
            }
        }

        public int To
        {
            get { return to; }
            set { to = value; }
        }

        public int Value
        {
            // Convert.ToInt32 rounds half to even, so 2.5 reads as 2 and 3.5 as 4.
            get { return Convert.ToInt32(InternalValue); }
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
            // Steps are fractional: From 0, To 5, Duration 1000 ms and Interval 10 ms give Delta
            // 0.05, so the reported int moves by one about every 20 ticks.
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

        private void SetValue()
        {
            if (PropertyInfo != null)
            {
                // The boxed int must match the bound property's type, or reflection throws.
                PropertyInfo.SetValue(Owner, this.Value, null);
                if (Owner is System.Windows.Forms.Control)
                    (Owner as System.Windows.Forms.Control).Refresh();
            }
        }
    }
}
