using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObdaNor
{
    /// <summary>
    /// Live 80x60 camera preview. MainForm fills pictureBox1 and, when no dot was detected, keeps
    /// the warning below the picture; otherwise it hides the warning, shrinks the form and docks
    /// btn_Exit to the bottom.
    /// </summary>
    public partial class PreviewForm : Form
    {
        // Calibrated corners and tracking-area corners, in 1/8 camera units (0..320 x 0..240 for
        // a 2560x1920 camera). MainForm.UpdateToPreviewForm sets them.
        public static Point srcp0, srcp1, srcp2, srcp3;
        public static Point Rsrcp0, Rsrcp1, Rsrcp2, Rsrcp3;
        // While set, the corners and the tracking area are drawn over the picture.
        public static bool Showflag;

        private const float SourceWidth = 320f;
        private const float SourceHeight = 240f;

        public PreviewForm()
        {
            InitializeComponent();
        }

        private void pictureBox1_Paint(object sender, PaintEventArgs e)
        {
            if (!Showflag)
            {
                return;
            }

            float scaleX = pictureBox1.ClientSize.Width / SourceWidth;
            float scaleY = pictureBox1.ClientSize.Height / SourceHeight;

            PointF[] area =
            {
                Scale(Rsrcp0, scaleX, scaleY),
                Scale(Rsrcp1, scaleX, scaleY),
                Scale(Rsrcp2, scaleX, scaleY),
                Scale(Rsrcp3, scaleX, scaleY)
            };
            using (Pen areaPen = new Pen(Color.Yellow, 2f))
            {
                e.Graphics.DrawPolygon(areaPen, area);
            }

            Point[] corners = { srcp0, srcp1, srcp2, srcp3 };
            using (Pen cornerPen = new Pen(Color.Red, 2f))
            using (Brush textBrush = new SolidBrush(Color.Red))
            {
                for (int i = 0; i < corners.Length; i++)
                {
                    PointF p = Scale(corners[i], scaleX, scaleY);
                    e.Graphics.DrawLine(cornerPen, p.X - 6, p.Y, p.X + 6, p.Y);
                    e.Graphics.DrawLine(cornerPen, p.X, p.Y - 6, p.X, p.Y + 6);
                    e.Graphics.DrawEllipse(cornerPen, p.X - 4, p.Y - 4, 8, 8);
                    e.Graphics.DrawString(i.ToString(), Font, textBrush, p.X + 5, p.Y + 5);
                }
            }
        }

        private static PointF Scale(Point p, float scaleX, float scaleY)
        {
            return new PointF(p.X * scaleX, p.Y * scaleY);
        }
    }
}
