/*
 * Wraps one ExtMediaConnection, set only through the internal constructor, so code outside the
 * assembly can read the connection but cannot create these arguments.
 */
namespace ExtMediaServerLib
{
    public class ExtMediaClientConnectedEventArgs
    {
        private ExtMediaConnection CreatedConnectionHdr;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="CreatedConnection"></param>
        internal ExtMediaClientConnectedEventArgs(ExtMediaConnection CreatedConnection)
        {
            // Stores the reference as given, with no null check, so GetConnectionHdr may return
            // null.
            CreatedConnectionHdr = CreatedConnection;
        }

        /// <summary>
        /// Connection内容を参照する
        /// </summary>
        public ExtMediaConnection GetConnectionHdr()
        {
            return CreatedConnectionHdr;
        }
    }
}
