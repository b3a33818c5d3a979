/*
 * Checks that HistoryStore.Load returns samples in time order whatever the append order, and that
 * it drops old samples and a torn trailing record before rewriting the file.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace WGStatus.Tests {
  public class HistoryStoreTests {
    [Fact] public void Append_ThenLoad_GivesTimeOrder() {
      Env.Fresh();
      DateTime t = DateTime.Now;
      HistoryStore.Append("a", new Sample() { T = t, Ok = true, Rtt = 7 });
      HistoryStore.Append("a", new Sample() { T = t.AddSeconds(-5), Ok = false });
      var h = HistoryStore.Load("a");
      Assert.Equal(new[] { t.AddSeconds(-5), t }, h.Select(s => s.T));
      Assert.Equal(new[] { false, true }, h.Select(s => s.Ok)); Assert.Equal(7, h[1].Rtt);
    }

    [Fact] public void Load_DropsOldAndTornRecords_AndRewrites() {
      Env.Fresh();
      HistoryStore.Append("b", new Sample() { T = DateTime.Now.AddDays(-8), Ok = true });
      HistoryStore.Append("b", new Sample() { T = DateTime.Now, Ok = true, Rtt = 3 });
      string f = Path.Combine(Config.Dir, "history", "b.bin");
      // Five trailing zero bytes act as a partly written record.
      using (FileStream fs = new FileStream(f, FileMode.Append)) fs.Write(new byte[5], 0, 5);
      Assert.Equal(3, Assert.Single(HistoryStore.Load("b")).Rtt);
      // After the rewrite only the one kept sample remains, which is 13 bytes.
      Assert.Equal(13, new FileInfo(f).Length);
    }
  }
}
