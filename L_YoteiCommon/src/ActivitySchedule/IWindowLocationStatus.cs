using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;

namespace ActivitySchedule
{
    /// <summary>
    /// ウィンドウの位置情報を取得・設定するメソッドが定義されたインターフェース
    /// </summary>
    public interface IWindowLocationStatus
    {
        #region IWindowLocationStatus実装メソッド


        /// <summary>
        /// 位置情報の保存に使用するID文字列を返します。
        /// 複数のインスタンスが作られることを想定し
        /// ウィンドウごとに固有の文字列を必ず返さないといけない
        /// </summary>
        /// <returns></returns>
        string mGetStatusID();

        // <mSetLocation>
        // 機能: 位置情報（X,Yの座標）を設定する
        // 引数: int              X  X座標の値
        // 引数: int              Y  Y座標の値
        // 戻値: int              0  処理成功
        //                         0以外  処理失敗。 エラーコードが返る。
        int mSetLocation(int iX, int iY);

        // <mGetLocation>
        // 機能: 位置情報（X,Yの座標）を取得する
        // 引数: ref int          X  X座標の値
        // 引数: ref int          Y  Y座標の値
        // 戻値: int              0  処理成功
        //                         0以外  処理失敗。 エラーコードが返る。
        int mGetLocation(ref int iX, ref int iY);

        // <mSetWindowSize>
        // 機能: 位置情報（幅と高さの座標）を更新する ウィンドウの位置情報の幅と高さを設定します。
        // 引数: int              iWidth  幅
        // 引数: int              iHeight 高さ
        // 戻値: int              0  処理成功
        //                        0以外  処理失敗。 エラーコードが返る。
        int mSetWindowSize(int iWidth, int iHeight);

        // <mGetWindowSize>
        // 機能: 位置情報（幅と高さの座標）を取得する ウィンドウの位置情報の幅と高さを取得します。
        // 引数: ref int          iWidth  幅
        // 引数: ref int          iHeight 高さ
        // 戻値: int              0  処理成功
        //                        0以外  処理失敗。 エラーコードが返る。
        int mGetWindowSize(ref int iWidth, ref int iHeight);

        #endregion
    }
}
