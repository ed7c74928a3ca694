/*
 * Starts the client: turns on visual styles, keeps TextRenderer-based text drawing as the default
 * and runs W_Main until that form closes.
 */
using System;
using System.Windows.Forms;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace ActivitySchedule
{
    static class Program
    {
        // 行動予定の起動
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new W_Main());
        }
    }
}
