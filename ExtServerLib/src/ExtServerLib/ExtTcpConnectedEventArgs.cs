/*
 * Gives event handlers the index and the connection object of a newly created client connection.
 * Only code inside this assembly can construct it, and handlers read both values through getters.
 */
namespace ExtServerLib
{
    public class ExtTcpConnectedEventArgs
    {
        private int iConnectionIndex;
        private ExtTcpConnection CreatedClientConnectionHdr;

        // 引数はExtTcpConnectionを一緒に生成するのでコンストラクタだけにこだわる
        internal ExtTcpConnectedEventArgs(int ConnectionIndex, ExtTcpConnection CreatedConnection)
        {
            iConnectionIndex = ConnectionIndex;
            CreatedClientConnectionHdr = CreatedConnection;
        }

        public int GetConnectionIndex()
        {
            return (iConnectionIndex);
        }

        public ExtTcpConnection GetConnectionHdr()
        {
            return (CreatedClientConnectionHdr);
        }
    }
}
