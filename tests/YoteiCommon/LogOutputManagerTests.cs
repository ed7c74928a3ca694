/*
 * Checks where LogOutputManager sends each logging space. Error, warn, comm and Out3 lines appear
 * in the RichTextBox, while the Debug line does not. Only the Out3 line reaches the daily log
 * file, and mResetLog clears the box.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ActivitySchedule;
using Lorrabex.Tools;
using Xunit;

namespace Tests.YoteiCommon
{
    public class LogOutputManagerTests
    {
        [Fact]
        public void ShowsCommWarnErrorOut3_WritesOut3ToFile_AndResets()
        {
            // The GUID keeps each run apart, and the extra sub folder means mSetLogSettings has to
            // create nested directories.
            string folder = Path.Combine(Path.GetTempPath(), "log-" + Guid.NewGuid().ToString("N"), "sub");
            string basePath = Path.Combine(folder, "server");
            using (var box = new RichTextBox())
            using (var log = new LogOutputManager(box))
            {
                Assert.Equal(0, log.mSetLogSettings(true, basePath));
                Assert.True(Directory.Exists(folder));

                log.mOutputLog(LogingSpace.enLocalError, "error-line");
                log.mOutputLog(LogingSpace.enLocalWarn, "warn-line");
                log.mOutputLog(LogingSpace.enLocalComm, "comm-line");
                log.mOutputLog(LogingSpace.enOut3, "out3-line");
                log.mOutputLog(LogingSpace.Debug, "debug-line");
                // The box and the file are checked only after mControlLoop has run.
                log.mControlLoop();

                foreach (string shown in new[] { "error-line", "warn-line", "comm-line", "out3-line" })
                {
                    Assert.Contains(shown, box.Text);
                }
                Assert.DoesNotContain("debug-line", box.Text);

                // The log file name is the base path, an underscore, today's date as yyyyMMdd, and
                // .txt.
                string file = basePath + "_" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                string written = File.ReadAllText(file);
                Assert.Contains("out3-line", written);
                Assert.DoesNotContain("error-line", written);

                log.mResetLog();
                Assert.Equal("", box.Text);
            }
        }
    }
}
