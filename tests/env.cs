using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WGStatus.Tests {
  // Eigenes %APPDATA% (auf Mono $XDG_CONFIG_HOME) je Test, nie der echte Benutzerordner
  static class Env {
    public static void Fresh(string json = null) {
      // Each call uses a new folder, so tests never see each other's files. The variable is
      // process-wide, which is why parallel runs are off.
      Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "wgstatus-" + Guid.NewGuid().ToString("N")));
      Directory.CreateDirectory(Config.Dir);
      if (json != null) File.WriteAllText(Config.FilePath, json);
    }
  }
}
