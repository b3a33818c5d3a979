/*
 * Persists each target's ping samples as fixed 13-byte binary records in a per-key file under the
 * history folder. Append adds one record per call without touching earlier data. Load reads every
 * whole record, drops those older than seven days or with invalid ticks, and sorts by time. When
 * anything was dropped or a partial tail exists, Load writes the cleaned list back through
 * Rewrite. Write is the single encoder shared by both writing paths.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WGStatus {
  // ---- Historie PERSISTENT (eine Datei JE ZIEL: %APPDATA%\WG-Status\history\<key>.bin) ---
  // Binär, fester Satz 13 Byte: Ticks(long) | Ok(byte) | Rtt(int). Beim Ping wird
  // nur angehängt — kein Rewrite.
  internal static class HistoryStore {
    const int RecSize = 13;

    static string Dir { get { return Path.Combine(Config.Dir, "history"); } }

    static string FileFor(string key) {
      StringBuilder sb = new StringBuilder();
      foreach (char c in key)
        sb.Append(char.IsLetterOrDigit(c) || c=='.' || c=='-' ? c : '_');
      return Path.Combine(Dir, sb.ToString() + ".bin");
    }

    public static List<Sample> Load(string key) {
      List<Sample> outp = new List<Sample>();
      try {
        string path = FileFor(key);
        if (!File.Exists(path)) return outp;
        DateTime min = DateTime.Now.AddDays(-7);
        bool rewrite = false;
        using (BinaryReader br = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) {
          // Integer division ignores a trailing partial record, e.g. 30 bytes gives 2 records; the
          // remainder check below then forces a rewrite that drops the 4 extra bytes.
          long n = br.BaseStream.Length / RecSize;
          for (long i=0; i<n; i++) {
            long ticks = br.ReadInt64();  byte ok = br.ReadByte();  int rtt = br.ReadInt32();
            if (ticks < min.Ticks || ticks > DateTime.MaxValue.Ticks || ticks < 0) { rewrite = true; continue; }
            outp.Add(new Sample { T = new DateTime(ticks), Ok = ok != 0, Rtt = rtt });
          }
          if (br.BaseStream.Length % RecSize != 0) rewrite = true;
        }
        outp.Sort((a, b) => a.T.CompareTo(b.T));     // defensiv: fremde Datei nicht sortiert?
        if (rewrite) Rewrite(key, outp);             // alte/korrupte Einträge entfernen
      } catch {}
      return outp;
    }

    public static void Append(string key, Sample smp) {
      try {
        Directory.CreateDirectory(Dir);
        // Append mode with read sharing lets a concurrent Load, which opens with ReadWrite
        // sharing, still read the file.
        using (FileStream fs = new FileStream(FileFor(key), FileMode.Append, FileAccess.Write, FileShare.Read))
        using (BinaryWriter bw = new BinaryWriter(fs)) {
          Write(bw, smp);
        }
      } catch {}
    }

    // vollständiges Neuschreiben (Alt-Einträge entfernen) über .tmp + File.Copy.
    public static void Rewrite(string key, List<Sample> list) {
      try {
        Directory.CreateDirectory(Dir);
        string path = FileFor(key), tmp = path + ".tmp";
        using (BinaryWriter bw = new BinaryWriter(File.Create(tmp))) {
          foreach (Sample smp in list) Write(bw, smp);
        }
        File.Copy(tmp, path, true);
        File.Delete(tmp);
      } catch {}
    }

    static void Write(BinaryWriter bw, Sample smp) {
      bw.Write(smp.T.Ticks);
      bw.Write((byte)(smp.Ok ? 1 : 0));
      // An Rtt above int.MaxValue is clamped so the record stays four bytes wide.
      bw.Write((int)Math.Min(int.MaxValue, smp.Rtt));
    }
  }
}
