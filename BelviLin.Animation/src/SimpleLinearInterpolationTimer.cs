/*
 * Holds the running value and per-tick step that the typed interpolation timers advance. Start
 * sets the step so that Distance is covered over Duration: Distance 100, Duration 1000 ms and
 * Interval 10 ms give 1 per tick.
 */
namespace BelviLin.Animation
{
    public class SimpleLinearInterpolationTimer : LinearInterpolationTimerBase
    {
        private double value;

        private double delta;

        public SimpleLinearInterpolationTimer() { }

        public SimpleLinearInterpolationTimer(System.ComponentModel.IContainer container)
            : base(container) { }

        /// <summary>
        /// The step is worked out before the base checks Duration, and the running value is not
        /// reset here.
        /// </summary>
        public override void Start()
        {
            delta = (Distance / Duration.TotalMilliseconds) * 
                this.Interval;
            base.Start();
        }

        protected double Delta
        {
            get { return delta; }
            set { delta = value; }
        }

        protected double InternalValue
        {
            get { return this.value; }
            set { this.value = value; }
        }

        protected virtual double Distance
        {
            get { return 1.0; }
        }
    }
}
