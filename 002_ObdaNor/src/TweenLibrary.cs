using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObdaNor
{
    /// <summary>
    /// Moves a control to a new location over a number of timer steps (about 60 a second).
    /// One animation runs at a time per instance; a new call stops the previous one.
    /// </summary>
    public class TweenLibrary
    {
        private Timer timer;
        private Control target;
        private Point start;
        private Point end;
        private bool linear;
        private int frame;
        private int frames;

        public TweenLibrary()
        {
            timer = new Timer();
            timer.Interval = 16;
            timer.Tick += timer_Tick;
        }

        /// <summary>
        /// Moves target from its current location to (x, y) in the given number of steps.
        /// "easeoutexpo" (any case) eases out exponentially; any other easing name moves linearly.
        /// With frames of 0 or less the control jumps straight to (x, y).
        /// </summary>
        public void startTweenEvent(Control target, int x, int y, string easing, int frames)
        {
            timer.Stop();

            this.target = target;
            this.start = target.Location;
            this.end = new Point(x, y);
            this.linear = !string.Equals(easing, "easeoutexpo", StringComparison.OrdinalIgnoreCase);
            this.frame = 0;
            this.frames = frames;

            if (frames <= 0)
            {
                target.Location = end;
                return;
            }
            timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            if (target == null || target.IsDisposed)
            {
                timer.Stop();
                return;
            }

            frame++;
            if (frame >= frames)
            {
                timer.Stop();
                target.Location = end;
                return;
            }

            double t = (double)frame / frames;
            double eased = linear ? t : 1 - Math.Pow(2, -10 * t);
            target.Location = new Point(
                start.X + (int)Math.Round((end.X - start.X) * eased),
                start.Y + (int)Math.Round((end.Y - start.Y) * eased));
        }
    }
}
