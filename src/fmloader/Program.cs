/*
 * Shows a message and exits if bass.dll is missing; otherwise runs the main form.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace fmloader
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The library is looked for beside the executable, where it is loaded from.
            if (!File.Exists(Path.Combine(Application.StartupPath, "bass.dll")))
            {
                MessageBox.Show("К сожалению, программа не может быть запущена из-за отсутствия файла: bass.dll");
                Environment.Exit(0);
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain());
        }
    }
}
