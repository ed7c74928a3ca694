// 予定管理 共通デリゲート宣言
namespace ActivitySchedule
{
    /// <summary>
    /// Nests one delegate type that takes no arguments and returns nothing, for shared use.
    /// </summary>
    public class CommonDelegetes
    {
        
        // コールバック(処理を行うコールバック)
        public delegate void deleCallback();
    }
}
