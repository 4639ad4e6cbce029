using System.Windows.Forms;

namespace ObdaNor
{
    /// <summary>
    /// Full 640x480 camera preview used for tooling. MainForm wires every button and Scantimer and
    /// fills pictureBox1 tile by tile.
    /// </summary>
    public partial class FullPreviewForm : Form
    {
        public FullPreviewForm()
        {
            InitializeComponent();
        }
    }
}
