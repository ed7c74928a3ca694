// ExtServerLib の例：公開テストサーバー ExtServerControlTest を起動し、
// ExtClientControl で接続して、届いたメディアを表示し、メッセージを1つ送って終了する
using System;
using System.Collections.Generic;
using System.Threading;
using ExtServerLib;
using Lorrabex.ExtClient;
using Lorrabex.ExtMediaTools;

namespace ExtServerExample
{
    internal static class Program
    {
        private const int iMEDIA_COUNT = 6;

        private static int Main(string[] args)
        {
            // The port comes from the first argument, else 7545. int.Parse throws on a non-numeric
            // argument, ending the program.
            int iPort = (args.Length > 0) ? int.Parse(args[0]) : 7545;
            // The stacked using blocks dispose the client first, then the server, the reverse of
            // creation.
            using (var server = new ExtServerControlTest("127.0.0.1", iPort, "example"))
            using (var client = new ExtClientControl())
            {
                server.mStartTest("example", null, new[] { "media-a", "media-b" }, 4);

                client.mPrepare(null, 1048576, 1000, 1000);
                client.mStartConnect("127.0.0.1:" + iPort, "example", null);
                // Polls every 50 ms, at most 100 times (about 5 seconds), while the status stays
                // 1. Afterwards any status but 0 is treated as failure and exits with 1.
                for (int i = 0; i < 100 && client.mGetConnectionStatus() == 1; i++)
                {
                    Thread.Sleep(50);
                }
                if (client.mGetConnectionStatus() != 0)
                {
                    Console.WriteLine("接続できませんでした（状態 " + client.mGetConnectionStatus() + "）");
                    return 1;
                }

                string[] strarrMediaNames = null;
                client.mGetMediaParams(ref strarrMediaNames);
                Console.WriteLine("media names: " + string.Join(", ", strarrMediaNames));
                client.mSetMessageData(ExtCommunicationMessage.I_COMMUNICATION_DATA, "hello from the example");

                var Counts = new Dictionary<string, int>();
                // iWait counts every pass, successful or not, so the loop ends after 6 media or
                // 500 passes. Each empty poll sleeps 10 ms.
                for (int iReceived = 0, iWait = 0; iReceived < iMEDIA_COUNT && iWait < 500; iWait++)
                {
                    ExtMediaData Media = null;
                    if (client.mGetMediaData(ref Media) != 0)
                    {
                        Thread.Sleep(10);
                        continue;
                    }
                    iReceived++;
                    string strName = Media.mGetMediaName();
                    // The first sighting of a name stores 1, and later ones add 1.
                    Counts[strName] = Counts.ContainsKey(strName) ? Counts[strName] + 1 : 1;
                    Console.WriteLine("received " + strName + " (" + Media.mGetMediaDataSize() + " bytes, timestamp " + Media.mGetTimestamp() + ")");
                    // Released only after its name, size and timestamp are printed; Media is not
                    // used past this point.
                    client.mReleaseMediaData(Media);
                }
                foreach (var Count in Counts)
                {
                    Console.WriteLine(Count.Key + ": " + Count.Value);
                }

                client.mRequireEndConnect();
                // After asking to end, waits at most 40 × 50 ms = 2 seconds for status 16.
                // mEndConnect then runs whether or not that status arrived.
                for (int i = 0; i < 40 && client.mGetConnectionStatus() != 16; i++)
                {
                    Thread.Sleep(50);
                }
                client.mEndConnect();
                // The server test stops only after the client connection has ended.
                server.mFinishTest();
            }
            return 0;
        }
    }
}
