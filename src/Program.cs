/*
 * Starts the application on an STA thread, enabling visual styles and turning off compatible text
 * rendering before running frmMain.
 */
#region Using Directives

using System;
using System.Windows.Forms;

#endregion

namespace SybeFen
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain());
        }
    }
}
