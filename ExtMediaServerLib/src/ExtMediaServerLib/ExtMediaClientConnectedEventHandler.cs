using System.Net.Sockets;

namespace ExtMediaServerLib
{
    /// <summary>
    /// クライアント接続通知処理
    /// </summary>
    /// <param name="e">メディアクライアント通知コールバック引数</param>
    public delegate void ExtMediaClientConnectedEventHandler(ExtMediaClientConnectedEventArgs e);
}
