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
        private int frame;
        private int frames;

        public TweenLibrary()
        {
            timer = new Timer();
            timer.Interval = 16;
            timer.Tick += timer_Tick;
        }

        /// <summary>
        /// Moves target from its current location to (x, y) in the given number of steps, easing
        /// out exponentially ("easeoutexpo", the only easing the program asks for).
        /// </summary>
        public void startTweenEvent(Control target, int x, int y, string easing, int frames)
        {
            timer.Stop();

            this.target = target;
            this.start = target.Location;
            this.end = new Point(x, y);
            this.frame = 0;
            this.frames = frames;
            timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            frame++;
            if (frame >= frames)
            {
                timer.Stop();
                target.Location = end;
                return;
            }

            double t = (double)frame / frames;
            double eased = 1 - Math.Pow(2, -10 * t);
            target.Location = new Point(
                start.X + (int)Math.Round((end.X - start.X) * eased),
                start.Y + (int)Math.Round((end.Y - start.Y) * eased));
        }
    }
}
