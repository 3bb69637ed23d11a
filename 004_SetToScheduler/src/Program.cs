/*
 * Entry point that shows the scheduler form on an STA thread with visual styles enabled.
 */
using System;
using System.Windows.Forms;

namespace SetToScheduler
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Returns only after the form closes.
            Application.Run(new MainForm());
        }
    }
}
