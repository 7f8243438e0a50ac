/*
 * Tests the interpolating and frame timers by pumping the Windows Forms message loop and checking
 * what the timers write into a recording Owner. Make builds a timer of a given kind by reflection,
 * sets its typed From and To and binds it to the Owner property named after the type's prefix.
 * Animate then repeats one scenario for all three kinds and counts starts and stops. Test
 * parallelization is disabled for the assembly, so no two tests pump messages or measure time at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BelviLin.Animation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class AnimationTests
    {
        /// <summary>
        /// Records every value a timer writes, through a property of each animated type.
        /// </summary>
        public class Owner
        {
            /// <summary>
            /// Every write is stored as a double whatever the property type, so one expected list
            /// serves ints, floats and doubles alike.
            /// </summary>
            public readonly List<double> Seen = new List<double>();
            /// <summary>
            /// Int, Float and Double match the type-name prefixes that Make passes to SetOwner.
            /// </summary>
            public int Int { set { Seen.Add(value); } }
            public float Float { set { Seen.Add(value); } }
            public double Double { set { Seen.Add(value); } }
        }

        private static readonly Type[] Kinds = {
            typeof(IntLinearInterpolationTimer),
            typeof(FloatLinearInterpolationTimer),
            typeof(DoubleLinearInterpolationTimer) };

        /// <summary>
        /// Runs the message loop until done is true or the time is up.
        /// </summary>
        internal static void Pump(Func<bool> done, int milliseconds = 3000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Returns quietly when time runs out, so callers must assert afterwards; it spins on
            // DoEvents without sleeping.
            while (!done() && watch.ElapsedMilliseconds < milliseconds)
                Application.DoEvents();
        }

        /// <summary>
        /// How many times the owner arrived at value; a repeated write of it counts once.
        /// </summary>
        private static int Arrivals(List<double> seen, double value)
        {
            // Counts runs of value rather than entries: for seen [1, 0, 0, 5, 0] and value 0,
            // indices 1 and 4 count but index 2 does not, giving 2.
            return seen.Where((v, i) => v == value && (i == 0 || seen[i - 1] != value)).Count();
        }

        private static LinearInterpolationTimerBase Make(Type kind, Owner owner, double from,
            double to)
        {
            LinearInterpolationTimerBase timer =
                (LinearInterpolationTimerBase)Activator.CreateInstance(kind);
            // From and To are int, float or double depending on the kind, so the double is
            // converted to the property's own type, e.g. 10.0 becomes int 10.
            foreach (string name in new[] { "From", "To" })
            {
                PropertyInfo property = kind.GetProperty(name);
                property.SetValue(timer,
                    Convert.ChangeType(name == "From" ? from : to, property.PropertyType));
            }
            // "IntLinearInterpolationTimer" becomes "Int", the Owner property of that type.
            timer.SetOwner(owner, kind.Name.Substring(0, kind.Name.IndexOf("Linear")));
            timer.Duration = TimeSpan.FromMilliseconds(100);
            return timer;
        }

        /// <summary>
        /// Runs one timer of every kind to its end and checks what its owner saw.
        /// </summary>
        private static void Animate(double from, double to, AnimationEnd end, int loops,
            Action<List<double>> check)
        {
            foreach (Type kind in Kinds)
            {
                Owner owner = new Owner();
                using (LinearInterpolationTimerBase timer = Make(kind, owner, from, to))
                {
                    // Counts are kept per kind, since each kind gets a fresh timer and owner.
                    int started = 0, stopped = 0;
                    timer.AnimationStarted += delegate { started++; };
                    timer.AnimationStopped += delegate { stopped++; };
                    timer.AnimationEnd = end;
                    timer.LoopCount = loops;
                    timer.Start();
                    Pump(() => stopped > 0);
                    // Pumping 50 ms past the first stop lets a stray tick or second stop show up
                    // in the checks below.
                    Pump(() => false, 50);
                    Assert.False(timer.Enabled, kind.Name);
                    Assert.Equal(1, started);
                    Assert.Equal(1, stopped);
                    check(owner.Seen);
                }
            }
        }

        [Fact]
        public void FrozenStopsAtToAfterOnePassWhateverLoopCount()
        {
            Animate(0, 10, AnimationEnd.Frozen, 3, seen =>
            {
                // All three kinds, floats and doubles too, must write exactly 1 through 10 once
                // each: From is not written at the start, and LoopCount 3 adds no second pass.
                Assert.Equal(Enumerable.Range(1, 10).Select(v => (double)v), seen);
            });
        }

        [Fact]
        public void DownwardRunStopsAtTo()
        {
            Animate(10, 0, AnimationEnd.Frozen, 1, seen =>
            {
                Assert.Equal(0, seen.Last());
                // The first write is already one step below From, and the run reaches To.
                Assert.True(seen[0] < 10 && seen.Min() == 0);
            });
        }

        [Fact]
        public void ResetJumpsBackToFromOncePerLoop()
        {
            Animate(0, 10, AnimationEnd.Reset, 2, seen =>
            {
                Assert.Equal(0, seen.Last());
                // With two loops the owner jumps back to 0 twice and To itself is never written.
                Assert.Equal(2, Arrivals(seen, 0));
                Assert.True(seen.Max() < 10);
            });
        }

        [Fact]
        public void ReverseTurnsAtToAndCountsEachReturnToFrom()
        {
            foreach (int from in new[] { 0, 10 })
                Animate(from, 10 - from, AnimationEnd.Reverse, 2, seen =>
                {
                    // The first write is one step away from From in either direction; with
                    // LoopCount 2 each end is reached twice, as in 0, 10, 0, 10, 0.
                    Assert.Equal(from == 0 ? 1 : 9, seen[0]);
                    Assert.Equal(from, seen.Last());
                    Assert.Equal(2, Arrivals(seen, 10));
                    Assert.Equal(2, Arrivals(seen, 0));
                });
            // When From equals To, the single write is that value.
            Animate(5, 5, AnimationEnd.Reverse, 1, seen => Assert.Equal(new double[] { 5 }, seen));
        }

        [Fact]
        public void ForeverRunsUntilDisabled()
        {
            Owner owner = new Owner();
            using (var timer = Make(typeof(IntLinearInterpolationTimer), owner, 0, 10))
            {
                int stopped = 0;
                timer.AnimationStopped += delegate { stopped++; };
                timer.AnimationLoop = AnimationLoop.Forever;
                timer.AnimationEnd = AnimationEnd.Reset;
                timer.Start();
                Pump(() => Arrivals(owner.Seen, 0) >= 3);
                // In Forever mode Stop is expected to leave Enabled true and raise no stop event;
                // only setting Enabled to false ends the run, raising AnimationStopped once before
                // the next line.
                timer.Stop();
                Assert.True(timer.Enabled);
                Assert.Equal(0, stopped);
                Assert.Equal(3, Arrivals(owner.Seen, 0));
                timer.Enabled = false;
                Assert.False(timer.Enabled);
                Assert.Equal(1, stopped);
            }
        }

        [Fact]
        public void UnknownPropertyThrowsAndZeroDurationDoesNotStart()
        {
            var timer = new DoubleLinearInterpolationTimer();
            Assert.ThrowsAny<Exception>(() => timer.SetOwner(new Owner(), "Missing"));
            int started = 0;
            timer.AnimationStarted += delegate { started++; };
            // Duration is never set, so Start runs with the timer's default; it must stay disabled
            // and raise no AnimationStarted.
            timer.Start();
            Assert.False(timer.Enabled);
            Assert.Equal(0, started);
        }

        [Fact]
        public void FramesRunForwardToTheLastAndBackToZero()
        {
            using (var frames = new FrameAnimationTimer())
            {
                var seen = new List<int>();
                frames.Tick += delegate { seen.Add(frames.CurrentFrame); };
                frames.Frequencey(5, TimeSpan.FromMilliseconds(250));
                // Five frames over 250 ms give 250 / 5 = 50 ms per frame.
                Assert.Equal(50, frames.Interval);
                Stopwatch watch = Stopwatch.StartNew();
                // Setting Direction alone starts the run, with no Start call.
                frames.Direction = AnimationDirection.Forward;
                Assert.True(frames.IsAnimating);
                Pump(() => !frames.IsAnimating);
                // Four ticks of 50 ms each take at least 200 ms.
                Assert.True(watch.ElapsedMilliseconds >= 200);
                Assert.Equal(new[] { 1, 2, 3, 4 }, seen);
                // Frame 4 of 5 gives a Convergence of 0.8.
                Assert.Equal(0.8f, frames.Convergence);
                frames.Direction = AnimationDirection.Backward;
                Pump(() => !frames.IsAnimating);
                // Going Backward steps 3, 2, 1, 0, which returns Convergence to 0 and disables the
                // timer.
                Assert.Equal(new[] { 1, 2, 3, 4, 3, 2, 1, 0 }, seen);
                Assert.Equal(0, frames.Convergence);
                Assert.False(frames.Enabled);
            }
        }
    }
}
