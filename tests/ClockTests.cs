/*
 * Drives the clock form through a Clock subclass that reaches its protected key, mouse and paint
 * handlers, counts paints and turns closing into a flag. Most tests start a clock, feed it events,
 * render its face into a bitmap and sample pixels by angle and radius from the centre to tell
 * coloured, dark and light areas apart. Real modifier keys are pressed on the display through
 * xdotool, since the handlers read them from the system. The saving test runs the program as its
 * own mono process in a temporary directory and reads back the config file it writes there.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BelviLin.Animation;
using ObbeLix;
using Xunit;

namespace Tests
{
    public class ClockTests
    {
        /// <summary>
        /// Form1 with its protected handlers in reach. Closing skips Form1's SaveState, which writes
        /// the running executable's config, here the test host's; saving is tested on ObbeLix.exe.
        /// </summary>
        private class Clock : Form1
        {
            public int Paints;
            public bool CloseRequested;

            protected override void OnPaint(PaintEventArgs e)
            {
                // Also counts the direct paints made by Face.
                Paints++;
                base.OnPaint(e);
            }

            protected override void OnClosing(CancelEventArgs e)
            {
                // Skipping base means no Closing handlers run either; only the flag records the
                // request.
                CloseRequested = true;
            }

            public void Key(Keys key)
            {
                OnKeyDown(new KeyEventArgs(key));
            }

            public void Release(Keys key)
            {
                OnKeyUp(new KeyEventArgs(key));
            }

            public void Drag(int fromX, int fromY, int toX)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, fromX, fromY, 0));
                // The pointer moves toX minus fromX across and 20 down, so Drag(10, 10, 40) moves
                // it by 30 and 20.
                OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, toX, fromY + 20, 0));
            }

            public void Drop()
            {
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            }

            public Bitmap Face()
            {
                // A new Bitmap starts fully transparent, so pixels the paint leaves untouched keep
                // an alpha of 0.
                Bitmap face = new Bitmap(ClientSize.Width, ClientSize.Height);
                using (Graphics graphics = Graphics.FromImage(face))
                    OnPaint(new PaintEventArgs(graphics, ClientRectangle));
                return face;
            }

            /// <summary>
            /// Holds a real key down on the display, the pointer over the clock, while body runs.
            /// </summary>
            public void Hold(string key, Keys modifier, Action body)
            {
                // The pointer is placed at the form's centre in screen coordinates before the key
                // goes down.
                Run("mousemove " + (Left + Width / 2) + " " + (Top + Height / 2) + " keydown " + key);
                AnimationTests.Pump(() => Control.ModifierKeys == modifier);
                try
                {
                    // Pump may have timed out, so the modifier is checked before body runs.
                    Assert.Equal(modifier, Control.ModifierKeys);
                    body();
                }
                finally
                {
                    // The key is released even if body throws, and the wait below keeps the next
                    // test from starting with a modifier still down.
                    Run("keyup " + key);
                    AnimationTests.Pump(() => Control.ModifierKeys == Keys.None);
                }
            }
        }

        private static void Run(string xdotool)
        {
            using (Process run = Process.Start(new ProcessStartInfo("xdotool", xdotool)
                { UseShellExecute = false }))
            {
                // After ten seconds a stuck xdotool is killed so the test doesn't hang.
                if (!run.WaitForExit(10000))
                    run.Kill();
            }
        }

        /// <summary>
        /// A clock as Main starts it, once its fade-in has ended.
        /// </summary>
        private static Clock Started()
        {
            Clock clock = new Clock();
            clock.Show();
            // Opacity 0.9 is the fade-in's end, as the first test asserts.
            AnimationTests.Pump(() => clock.Opacity >= 0.9);
            return clock;
        }

        /// <summary>
        /// The face's colour at radius pixels from the centre, degrees clockwise from 3 o'clock.
        /// </summary>
        private static Color At(Bitmap face, double degrees, int radius)
        {
            double angle = degrees * Math.PI / 180;
            // Screen y grows downward, so positive degrees turn clockwise: 90 samples straight
            // below the centre.
            return face.GetPixel(face.Width / 2 + (int)(radius * Math.Cos(angle)),
                face.Height / 2 + (int)(radius * Math.Sin(angle)));
        }

        /// <summary>
        /// The angle of the current hour, where the dark fill leaves its gap.
        /// </summary>
        private static double HourAngle()
        {
            DateTime now = DateTime.Now;
            // 12 o'clock lies at 270 degrees and each hour adds 30, so 3:30 gives 270 + 3.5 × 30 =
            // 375, which Cos and Sin treat as 15 degrees.
            return 270 + (now.Hour % 12 + now.Minute / 60.0) * 30;
        }

        private static bool Coloured(Color color)
        {
            // Greys, including black and white, have a channel spread of 15 or less and so don't
            // count.
            return Math.Max(color.R, Math.Max(color.G, color.B)) -
                Math.Min(color.R, Math.Min(color.G, color.B)) > 15;
        }

        /// <summary>
        /// Counts the pixels inside the dark fill that match, within 70 of the centre.
        /// </summary>
        private static int Inner(Bitmap face, Func<Color, bool> match)
        {
            int count = 0;
            for (int x = -70; x < 70; x++)
                for (int y = -70; y < 70; y++)
                    if (x * x + y * y < 70 * 70 && match(face.GetPixel(100 + x, 100 + y)))
                        count++;
            return count;
        }

        /// <summary>
        /// True where the dark fill has no gap, so no colour shows inside it.
        /// </summary>
        private static bool FullyDark(Bitmap face)
        {
            // Up to 19 coloured pixels still count as fully dark.
            return Inner(face, Coloured) < 20;
        }

        /// <summary>
        /// Counts the light pixels inside the dark fill, which on a fully dark face are its text.
        /// </summary>
        private static int Text(Bitmap face)
        {
            // A pixel counts as light only when all three channels exceed 150.
            return Inner(face, color => Math.Min(color.R, Math.Min(color.G, color.B)) > 150);
        }

        [Fact]
        public void StartFadesInWhereTheConfigSaysAndPaintsTheFace()
        {
            using (Clock clock = Started())
            {
                Assert.Equal(0.9, clock.Opacity, 3);
                Assert.Equal(new Rectangle(100, 100, 200, 200), clock.Bounds);
                int paints = clock.Paints;
                // More than five further paints show that the face repaints by itself.
                AnimationTests.Pump(() => clock.Paints > paints + 5);
                Assert.True(clock.Paints > paints + 5);

                // -90 puts second 0 at 12 o'clock and each second adds 6 degrees, so 15.5 seconds
                // gives 3 degrees.
                double seconds = -90 + (DateTime.Now.Second + DateTime.Now.Millisecond / 1000.0) * 6;
                Bitmap face = clock.Face();
                Assert.True(Coloured(At(face, HourAngle(), 40)));
                Assert.False(Coloured(At(face, HourAngle() + 180, 40)));
                // A point 3 degrees ahead of the current second, at radius 88, must be red by at
                // least 60 over green and blue.
                Color slice = At(face, seconds + 3, 88);
                Assert.True(slice.R - Math.Max(slice.G, slice.B) > 60, slice.ToString());
            }
        }

        [Fact]
        public void ShiftShowsTheDateOnAFullyDarkFace()
        {
            using (Clock clock = Started())
            {
                Bitmap shifted = null;
                // The face is captured while Shift is really held, since the clock reads the
                // modifier from the system.
                clock.Hold("shift", Keys.Shift, () => shifted = clock.Face());
                Assert.True(FullyDark(shifted) && Text(shifted) > 50);
            }
        }

        [Fact]
        public void EscapeThenYFadesOutAndCloses()
        {
            using (Clock clock = Started())
            {
                clock.Key(Keys.Escape);
                Bitmap asking = clock.Face();
                // Escape turns the face fully dark with text on it; N dismisses that and the hour
                // gap shows again.
                Assert.True(FullyDark(asking) && Text(asking) > 50);
                clock.Key(Keys.N);
                Assert.False(FullyDark(clock.Face()));
                clock.Key(Keys.Y);
                AnimationTests.Pump(() => clock.CloseRequested, 500);
                // Y with no question open must not close the clock within 500 ms.
                Assert.False(clock.CloseRequested);

                clock.Key(Keys.Escape);
                clock.Key(Keys.Y);
                AnimationTests.Pump(() => clock.CloseRequested);
                Assert.True(clock.CloseRequested);
                // The clock fades to zero opacity before it asks to close.
                Assert.Equal(0, clock.Opacity);
            }
        }

        [Fact]
        public void HoldingIAsksForAnImageAndHoldingEDrawsIt()
        {
            string image = Path.Combine(Path.GetTempPath(), "clock-test.bmp");
            using (Bitmap lime = new Bitmap(8, 8))
            {
                using (Graphics graphics = Graphics.FromImage(lime))
                    graphics.Clear(Color.Lime);
                // An 8 by 8 lime image is the one that holding E should draw.
                lime.Save(image, ImageFormat.Bmp);
            }
            using (Clock clock = Started())
            {
                clock.Key(Keys.I);
                Bitmap asking = clock.Face();
                Assert.True(FullyDark(asking) && Text(asking) > 50);

                // Stands for the choice made in the dialog, which no test may open.
                typeof(Form1).GetField("imageName", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(clock, image);
                clock.Key(Keys.E);
                Bitmap drawn = clock.Face();
                Color centre = drawn.GetPixel(100, 140);
                // A point 40 pixels below the centre must be lime, while the corner stays
                // transparent.
                Assert.True(centre.G > 200 && centre.R < 100, centre.ToString());
                Assert.Equal(0, drawn.GetPixel(3, 3).A);
                clock.Release(Keys.E);
                Assert.NotEqual(centre, clock.Face().GetPixel(100, 140));
                File.Delete(image);
                clock.Key(Keys.E);
                // Once the image file is gone, pressing E again must no longer show the lime.
                Assert.NotEqual(centre, clock.Face().GetPixel(100, 140));
            }
        }

        [Fact]
        public void DragMovesAndCtrlDragResizesToARoundSquare()
        {
            using (Clock clock = Started())
            {
                clock.Drag(10, 10, 40);
                clock.Drop();
                // The plain drag moves the form from (100, 100) by 30 and 20 to (130, 120) and
                // sets no region.
                Assert.Equal(new Point(130, 120), clock.Location);
                Assert.Null(clock.Region);

                clock.Hold("ctrl", Keys.Control, () =>
                {
                    clock.Drag(10, 10, 50);
                    // While Control is held, dragging resizes the form into a square and leaves
                    // Location unchanged.
                    Assert.Equal(new Size(100, 100), clock.Size);
                    clock.Drag(10, 10, 300);
                    // This paints the face at its new size before the drop.
                    clock.Face();
                    clock.Drop();
                });
                Assert.Equal(new Point(130, 120), clock.Location);
                Assert.Equal(new Size(300, 300), clock.Size);
                // After the drop the region is round: its centre is inside it and a corner at (10,
                // 10) is not.
                Assert.True(clock.Region.IsVisible(150, 150));
                Assert.False(clock.Region.IsVisible(10, 10));
            }
        }

        [Fact]
        public void ClosingSavesThePlaceTheClockWasMovedTo()
        {
            string dir = Path.Combine(Path.GetTempPath(), "clock-test-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            string config = Path.Combine(dir, "ObbeLix.exe.config");
            // Copying the program and the animation library lets the clock run with its config
            // file in this directory.
            foreach (Assembly part in new[] { typeof(Form1).Assembly, typeof(AnimationEnd).Assembly })
                File.Copy(part.Location, Path.Combine(dir, Path.GetFileName(part.Location)));
            // Without an Opacity key the clock fades in to its own default and stays.
            File.WriteAllLines(config, File.ReadAllLines(AppDomain.CurrentDomain.SetupInformation
                .ConfigurationFile).Where(line => !line.Contains("\"Opacity\"")));

            // Lets this process's own message loop take down the windows of the clocks before.
            Application.DoEvents();
            using (Process clock = Process.Start(new ProcessStartInfo("mono", "ObbeLix.exe")
                { WorkingDirectory = dir, UseShellExecute = false }))
            {
                // Focuses the visible window by that name, drags it from (150, 150) to (180, 170),
                // a move of 30 and 20, then confirms closing with Escape and y.
                Run("search --sync --onlyvisible --name Famous windowfocus sleep 1 " +
                    "mousemove 150 150 mousedown 1 mousemove 180 170 mouseup 1 key Escape y");
                if (!clock.WaitForExit(10000))
                    clock.Kill();
                Assert.Equal(0, clock.ExitCode);
            }
            var saved = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = config },
                ConfigurationUserLevel.None).AppSettings.Settings;
            // The config gave bounds (100, 100, 200, 200); moving by 30 and 20 must save 130, 120
            // with the size unchanged.
            Assert.Equal(new[] { "130", "120", "200", "200" },
                new[] { "X", "Y", "Width", "Height" }.Select(key => saved[key].Value));
        }
    }
}
