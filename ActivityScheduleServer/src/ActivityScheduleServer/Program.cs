/*
 * Starts the schedule server: turns on visual styles, keeps TextRenderer-based text as the default
 * and runs this namespace's W_Main.
 */
using System;
using System.Windows.Forms;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace ActivityScheduleServer
{
	static class Program
	{
		// 行動予定サーバーの起動
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new W_Main());
		}
	}
}
