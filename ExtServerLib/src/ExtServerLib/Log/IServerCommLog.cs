/*
 * Declares a logging contract that writes text into a chosen log space.
 */
namespace ExtServerLib.Log
{
    public interface IServerCommLog
    {
        int mOutputLog(LogingSpace OutputSpace ,string strOutputText);
    }
}
