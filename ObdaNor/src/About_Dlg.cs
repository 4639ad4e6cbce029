/*
 * Shows the about dialog and fills its version label from the version of the assembly holding this
 * form.
 */
using System.Windows.Forms;

namespace ObdaNor
{
    public partial class About_Dlg : Form
    {
        public About_Dlg()
        {
            InitializeComponent();

            label_Version.Text = string.Format("Version : {0}", GetType().Assembly.GetName().Version);
        }
    }
}
