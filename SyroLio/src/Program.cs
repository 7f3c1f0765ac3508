using System;
using System.Threading;
using System.Windows.Forms;

namespace SyroLio
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Mono holds a pool thread for each ThreadPool.RegisterWaitForSingleObject, which the
            // SearchBar calls for every request; with too few threads its requests wait and time out.
            ThreadPool.SetMinThreads(32, 32);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
