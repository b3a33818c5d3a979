/*
 * Checks that Config.Load fills defaults, bounds numeric values and drops unusable targets, that
 * an unparsable file falls back to defaults, and that Save followed by Load keeps the changed
 * values.
 */
using Xunit;

namespace WGStatus.Tests {
  public class ConfigTests {
    [Fact] public void Load_FillsDefaultsAndBounds() {
      Env.Fresh("{\"Targets\":[{\"Host\":\" 127.0.0.1 \"},{\"Name\":\"ohne Host\"},{\"Host\":\"gw.invalid\",\"ShowHeading\":false}]," +
                "\"IntervalSec\":0,\"TimeoutMs\":99999,\"FailThreshold\":0,\"Opacity\":5,\"WarnMs\":-1,\"WarnCount\":99}");
      Config c = Config.Load();
      Assert.Equal(2, c.Targets.Count);
      TargetCfg a = c.Targets[0];
      Assert.Equal(new[] { "127.0.0.1", "127.0.0.1", "WireGuard" }, new[] { a.Host, a.Name, a.Tunnel });
      Assert.True(a.ShowHeading); Assert.False(c.Targets[1].ShowHeading);
      // Expected results: IntervalSec 0→1, TimeoutMs 99999→10000, FailThreshold 0→1, WarnMs -1→0,
      // WarnCount 99→50, and X defaults to -1.
      Assert.Equal(new[] { 1, 10000, 1, 0, 50, -1 }, new[] { c.IntervalSec, c.TimeoutMs, c.FailThreshold, c.WarnMs, c.WarnCount, c.X });
      // An Opacity of 5 is expected to come back as 0.85.
      Assert.Equal(0.85, c.Opacity); Assert.True(c.TopMost);
    }

    [Fact] public void Load_BrokenFile_GivesDefaults() {
      Env.Fresh("{kaputt");
      Config c = Config.Load();
      Assert.Equal("WireGuard", c.Title); Assert.Equal("10.0.0.1", Assert.Single(c.Targets).Host);
    }

    [Fact] public void Save_ThenLoad_KeepsValues() {
      Env.Fresh();
      Config c = Config.Load(); c.Title = "Büro"; c.Targets[0].Host = "gw.invalid"; c.Targets[0].ShowHeading = false; c.WarnMs = 0; c.Save();
      Config d = Config.Load();
      Assert.Equal(new object[] { "Büro", "gw.invalid", false, 0 }, new object[] { d.Title, d.Targets[0].Host, d.Targets[0].ShowHeading, d.WarnMs });
    }
  }
}
