using System;
using System.Windows.Forms;

namespace ObdaNor
{
    /// <summary>
    /// Short notice that closes itself when timer1 ticks. MainForm sets the text of Label_Warning
    /// and may set timer1.Interval and the form's width before showing it.
    /// </summary>
    public partial class DetectInterfereForm : Form
    {
        public DetectInterfereForm()
        {
            InitializeComponent();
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
