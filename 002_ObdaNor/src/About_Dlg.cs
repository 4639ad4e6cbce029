using System.Windows.Forms;

namespace ObdaNor
{
    public partial class About_Dlg : Form
    {
        public About_Dlg()
        {
            InitializeComponent();

            // ProductVersion may carry build metadata after '+' (such as a commit id); only the
            // version itself is shown.
            string version = Application.ProductVersion;
            int plus = version.IndexOf('+');
            if (plus >= 0)
            {
                version = version.Substring(0, plus);
            }
            label_Version.Text = string.Format("Version : {0}", version);
        }
    }
}
