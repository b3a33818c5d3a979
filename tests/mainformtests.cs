/*
 * Runs MainForm against a config with two targets, FailThreshold 2, WarnMs 100 and WarnCount 2.
 * The tests cover the status rule, startup from config and stored history, saving the position on
 * close, and the autostart registry entry.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace WGStatus.Tests {
  public class MainFormTests {
    const string Two = "{\"Title\":\"Test\",\"TopMost\":false,\"X\":30,\"Y\":40,\"FailThreshold\":2,\"WarnMs\":100,\"WarnCount\":2," +
                       "\"Targets\":[{\"Host\":\"127.0.0.1\"},{\"Host\":\"gw.invalid\"}]}";

    [Fact] public void Result_FollowsStatusRule() {
      Env.Fresh(Two);
      using (MainForm f = new MainForm()) {
        TState s = f.States[0];
        f.Result(s, true, 5);   Assert.Equal("OK", s.Stable);
        // One failure is below FailThreshold 2, so the status stays OK.
        f.Result(s, false, 0);  Assert.Equal("OK", s.State);
        // The second consecutive failure reaches the threshold.
        f.Result(s, false, 0);  Assert.Equal("Störung", s.Stable);
        f.Result(s, true, 5);   Assert.Equal("OK", s.Stable);
        f.Result(s, false, 0);  Assert.Equal("OK", s.State);
        // The 5 ms reply resets the slow count, so only one slow reply in a row has been seen.
        f.Result(s, true, 150); f.Result(s, true, 5); f.Result(s, true, 150); Assert.Equal("OK", s.State);
        // The second consecutive reply at or above 100 ms reaches WarnCount 2.
        f.Result(s, true, 150); Assert.Equal("langsam", s.Stable);
        // Nine results give nine samples, both in memory and in storage.
        Assert.Equal(9, s.Hist.Count); Assert.Equal(9, HistoryStore.Load(s.StoreKey).Count);
      }
    }

    [Fact] public void Start_AppliesConfigAndHistory_CloseSavesPosition() {
      Env.Fresh(Two);
      // The key has to match the second target's StoreKey, so only that target starts with one
      // sample.
      HistoryStore.Append("Test|gw.invalid|gw.invalid", new Sample() { T = DateTime.Now });
      using (MainForm f = new MainForm()) {
        Assert.Equal(new[] { 0, 1 }, f.States.Select(s => s.Hist.Count));
        Assert.Equal("Test", f.Text); Assert.False(f.TopMost); Assert.Equal(new Point(30, 40), f.Location);
        f.Show(); f.Location = new Point(50, 60); f.Close();
      }
      // Close has to have saved the moved position.
      Assert.Equal(new[] { 50, 60 }, new[] { Config.Load().X, Config.Load().Y });
      Env.Fresh("{\"Targets\":[{\"Host\":\"127.0.0.1\"}]}");
      // Without X and Y, the window sits flush with the right edge of the work area.
      using (MainForm f = new MainForm()) Assert.Equal(Screen.PrimaryScreen.WorkingArea.Right, f.Right);
    }

    [Fact] public void AutostartItem_TogglesRunEntry() {
      Env.Fresh(Two);
      Func<RegistryKey> run = () => Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
      // Saves and removes the user's Run value; the finally block restores it, so the test leaves
      // the registry as it found it.
      object before = run().GetValue("WG-Status"); run().DeleteValue("WG-Status", false);
      try {
        using (MainForm f = new MainForm()) {
          f.AutoItem.PerformClick();
          Assert.True(Autostart.Enabled && f.AutoItem.Checked);
          // The Run value is expected to be the quoted executable path.
          Assert.Equal("\"" + Application.ExecutablePath + "\"", run().GetValue("WG-Status"));
          f.AutoItem.PerformClick();
          Assert.False(Autostart.Enabled || f.AutoItem.Checked);
        }
      } finally {
        using (RegistryKey k = run()) if (before != null) k.SetValue("WG-Status", before); else k.DeleteValue("WG-Status", false);
      }
    }
  }
}
