using System;
using System.Threading;
using System.Windows.Forms;

namespace ObdaNor
{
    static class Program
    {
        /// <summary>
        /// The named mutex that keeps one instance running. A restart closes it before
        /// Application.Restart, so that the new instance can take it.
        /// </summary>
        public static Mutex Run;

        [STAThread]
        static void Main()
        {
            bool createdNew;
            Run = new Mutex(true, "ObdaNor", out createdNew);
            if (!createdNew)
            {
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
