using System;


namespace ExtServerLib.Tools
{
    //
    // ////////////////////////////////////////////////// 
    // インターフェイスクラス
    // ////////////////////////////////////////////////// 
    //
    public interface IDataNode : IDisposable
    {
        int mCompareIndex(IDataNode CompareTo);
        void mCopyData(IDataNode Original);
        object mCreateNewInstance();
        object mCopyInstance();
    }

    /// <summary>
    /// ツリー情報の検索用インターフェイス
    /// </summary>
    public interface IDataNodeNd
    {
        /// <summary>
        /// ツリー情報の検索方法インターフェイス
        /// </summary>
        /// <param name="CompareTo"></param>
        /// <returns></returns>
        int mCompareIndex(IDataNodeNd CompareTo);

        /// <summary>
        /// ツリー情報のデータコピー
        /// </summary>
        /// <param name="Original"></param>
        void mCopyData(IDataNodeNd Original);

        /// <summary>
        /// ツリー情報の内容を含んだインスタンス０作成
        /// </summary>
        /// <returns></returns>
        object mCreateNewInstance();

        /// <summary>
        /// ツリー情報の内容を含んだインスタンス作成
        /// </summary>
        /// <returns></returns>
        object mCopyInstance();
    }

    // 
    // ////////////////////////////////////////////////// 
    // RETデータ
    // ////////////////////////////////////////////////// 
    // 
    public struct RET
    {
        /// <summary>
        /// 致命的エラー
        /// </summary>
        public const int ERR  = 0x80;
        /// <summary>
        /// 通常終了
        /// </summary>
        public const int S    = 0x00;
        /// <summary>
        /// 到達不能エラー
        /// </summary>
        public const int ARG1 = 0x01;
        /// <summary>
        /// 到達不能エラー
        /// </summary>
        public const int ARG2 = 0x02;
        /// <summary>
        /// 到達不能エラー
        /// </summary>
        public const int ARG3 = 0x04;
        /// <summary>
        /// 到達不能エラー
        /// </summary>
        public const int ARG4 = 0x08;
        /// <summary>
        /// 到達不能エラー
        /// </summary>
        public const int ARG5 = 0x10;
        /// <summary>
        /// 到達不能エラー
        /// </summary>
        public const int ARG6 = 0x20;
        /// <summary>
        /// 到達不能エラー
        /// </summary>
        public const int ARG7 = 0x40;
    }

    /// <summary>
    /// 木構造情報の検索用インターフェイス
    /// </summary>
    public interface IDataHdrNode
    {
        /// <summary>
        /// 木構造情報の検索方法
        /// </summary>
        /// <param name="CompareTo"></param>
        /// <returns></returns>
        int mCompareIndex(IDataHdrNode CompareTo);
    }
}
