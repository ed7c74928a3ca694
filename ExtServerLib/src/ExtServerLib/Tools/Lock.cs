using System;

namespace ExtServerLib.Tools
{
    // ロックのIDispose性質を利用してロックを実装する
    // コンストラクタでロック・デストラクタでロック解除を実現する。
    // 例外が発生しても unlock ができる
    // using (new [名前1])
    // {
    //   クリティカルセクション------
    // }
    // ------------
    // の記載を行う
    internal class Lock : IDisposable
    {
        #region メンバ変数定義
        private object m_pObject;
        #endregion

        #region コンストラクタ・デストラクタ
        /// <summary>
        /// 参照オブジェクトを保持して、スレッドロックを行う。
        /// 今回は、インスタンス自身を参照しているが、ロック対象のリソースが異なる場合は、
        /// 独立したオブジェクトをここに指定させるべき。(なんでもロックしてくれるわけではない！)
        /// </summary>
        /// <param name="pObject">ロック対象のインスタンス</param>
        public Lock(object pObject)
        {
            this.m_pObject = pObject;
            System.Threading.Monitor.Enter(m_pObject);
        }
        /// <summary>
        /// 静的デストラクタ
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// 動的デストラクタ
        /// </summary>
        /// <param name="bDisposing">trueの場合にロックを解除する</param>
        protected void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                System.Threading.Monitor.Exit(m_pObject);
            }
        }
        #endregion
    }
}
