/*
 * Lists the three window states, normal, maximized and minimized, which take the values 0, 1 and
 * 2.
 */
using ActivitySchedule;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ActivitySchedule
{
    /// <summary>
	/// ウィンドウの状態がデフォルトなのか最大化なのか最少化なのかを表すやつ
	/// </summary>
	public enum WindowLocationStatus_WindowState
    {
        Normal = 0,     // デフォルトのウィンドウ状態
        Maximize,
        Minimize
    }

}
