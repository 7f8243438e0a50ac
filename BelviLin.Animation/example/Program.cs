using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace BelviLin.Animation.Example
{
    /// <summary>
    /// Animates a Form's Width, a Pen's Width and a frame index, printing each value and each
    /// stop, and exits once all three have stopped.
    /// </summary>
    public static class Program
    {
        private static int running = 0;

        /// <summary>
        /// Starts the timer over 100 ms, printing the animated value on each tick and where it
        /// stopped.
        /// </summary>
        private static void Start(LinearInterpolationTimerBase timer, string name,
            Func<object> value)
        {
            running++;
            timer.Tick += delegate
            {
                if (timer.Enabled)
                    Console.WriteLine(name + " " + value());
            };
            timer.AnimationStopped += delegate
            {
                Console.WriteLine(name + " stopped at " + value());
                running--;
            };
            timer.Duration = TimeSpan.FromMilliseconds(100);
            timer.Start();
        }

        public static void Main()
        {
            Form form = new Form();
            IntLinearInterpolationTimer formWidth = new IntLinearInterpolationTimer();
            formWidth.SetOwner(form, "Width");
            formWidth.From = 200;
            formWidth.To = 300;
            Start(formWidth, "Form.Width", () => form.Width);

            Pen pen = new Pen(Color.Black);
            FloatLinearInterpolationTimer penWidth = new FloatLinearInterpolationTimer();
            penWidth.SetOwner(pen, "Width");
            penWidth.From = 1;
            penWidth.To = 4;
            Start(penWidth, "Pen.Width", () => pen.Width);

            FrameAnimationTimer frames = new FrameAnimationTimer();
            frames.Frequencey(5, TimeSpan.FromMilliseconds(250));
            frames.Tick += delegate { Console.WriteLine("frame " + frames.CurrentFrame); };
            frames.Direction = AnimationDirection.Forward;

            while (running > 0 || frames.IsAnimating)
            {
                Application.DoEvents();
                Thread.Sleep(1);
            }
            Console.WriteLine("frames stopped at " + frames.CurrentFrame);
        }
    }
}
