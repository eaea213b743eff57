using System;
using System.IO;
using System.Windows.Forms;
using common;
using 鹊桥采集;
using Xunit;

namespace tests
{
    public class AlimamaBridgeFileTests
    {
        [Fact]
        public void WriteAndReadBack()
        {
            AlimamaSvcTests.RestoreAppSettings();
            // A fresh PID per run gives the bridge files their own folder under config/鹊桥数据, which
            // the finally block deletes again.
            string json, old = BridgeFileUtil.PID, pid = "mm_t" + DateTime.Now.Ticks;
            AlimamaSvc.getAliBridgeItems("E1001", pid, "c=1", out json);
            // PID is static and shared, so it is set only after the fetch and always put back
            // afterwards.
            BridgeFileUtil.PID = pid;
            try
            {
                Assert.True(BridgeFileUtil.writeBridge("E1001", json));
                Assert.True(File.Exists(Path.Combine(Application.StartupPath, "config", "鹊桥数据", pid, "E1001.json")));
                Assert.Equal("http://img.example/i1/520000002.jpg", BridgeFileUtil.getBridgeItemUrl("E1001", "520000002").picUrl);
                Assert.Null(BridgeFileUtil.getBridgeItemUrl("E1001", "1"));
                BridgeFileUtil.deleteBridgeFile("E1001");
                Assert.Null(BridgeFileUtil.getBridgeItemUrl("E1001", "520000002"));
            }
            finally
            {
                BridgeFileUtil.PID = old;
                Directory.Delete(Path.Combine(Application.StartupPath, "config", "鹊桥数据", pid), true);
            }
        }
    }
}
