using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObdaNor
{
    /// <summary>
    /// Short notice that closes itself when timer1 ticks. MainForm sets the text of Label_Warning
    /// and may set timer1.Interval and the form's width before showing it.
    /// </summary>
    public partial class DetectInterfereForm : Form
    {
        private const int LabelMargin = 12;

        public DetectInterfereForm()
        {
            InitializeComponent();
        }

        private void DetectInterfereForm_Load(object sender, EventArgs e)
        {
            // Label_Warning sizes itself to its text; widen the notice when the text is wider
            // than the form MainForm chose, and centre the label again.
            int neededWidth = Label_Warning.Width + LabelMargin * 2;
            if (ClientSize.Width < neededWidth)
            {
                ClientSize = new Size(neededWidth, ClientSize.Height);
                CenterToScreen();
            }
            Label_Warning.Left = (ClientSize.Width - Label_Warning.Width) / 2;
        }

        private void DetectInterfereForm_Shown(object sender, EventArgs e)
        {
            // ShowDialog callers leave the timer stopped, so it starts here.
            timer1.Start();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            timer1.Stop();
            Close();
        }
    }
}
