using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace WGStatus {
  // Konfiguration (%APPDATA%\WG-Status\config.json)
  [DataContract]
  public class TargetCfg {
    [DataMember] public string   Tunnel;
    [DataMember] public string   Name;
    [DataMember] public string   Host;
    // Kopfzeile "VPN-Name  GW-Name" über der Zeile. Fehlt das Feld (alte Config,
    // Deserialisierung ohne Konstruktor), greift der Initializer nicht:
    // OnDeserializing erzwingt den Default.
    [DataMember] public bool     ShowHeading = true;
    public TargetCfg() {}
    [OnDeserializing]
    void OnDeserializing(StreamingContext c) { ShowHeading = true; }
  }

  [DataContract]
  public class Config {
    [DataMember] public string           Title;
    [DataMember] public List<TargetCfg>  Targets;
    [DataMember] public int    IntervalSec;
    [DataMember] public int    TimeoutMs;
    [DataMember] public int    FailThreshold;
    [DataMember] public bool   TopMost;
    [DataMember] public double Opacity;
    [DataMember] public bool   Notify;
    [DataMember] public bool   ShowLogo;
    [DataMember] public bool   ShowGraph;
    [DataMember] public int    WarnMs;     // ab dieser RTT gilt ein Ping als langsam (0 = aus)
    [DataMember] public int    WarnCount;  // so viele langsame Pings in Folge zählen als auffällig
    [DataMember] public int    X;
    [DataMember] public int    Y;

    // Konstruktor-Initializer greifen NICHT bei der Deserialisierung (keine
    // Konstruktoraufrufe durch DCS): fehlende Felder blieben null. OnDeserializing
    // setzt die Defaults vor dem Laden.
    public Config() { SetDefaults(); }

    [OnDeserializing]
    void OnDeserializing(StreamingContext c) { SetDefaults(); }

    void SetDefaults() {
      Title        = "WireGuard";
      Targets      = new List<TargetCfg>() {
        new TargetCfg() { Tunnel="WireGuard", Name="Router Gegenseite", Host="10.0.0.1" }
      };
      IntervalSec  = 5;
      TimeoutMs    = 1000;
      FailThreshold= 2;    // so viele Fehlschläge in Folge, bevor "Störung" gemeldet wird (Entprellung)
      TopMost      = true;
      Opacity      = 0.85;
      Notify       = true;
      ShowLogo     = true;
      ShowGraph    = true;
      WarnMs       = 100;  // RTT ab hier gilt als langsam/instabil (0 = Warnung aus)
      WarnCount    = 3;    // so viele langsame Pings in Folge → als auffällig melden
      X = -1; Y = -1;      // -1 = Standardposition (oben rechts)
    }

    public static string Dir      { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WG-Status"); } }
    public static string FilePath { get { return Path.Combine(Dir, "config.json"); } }

    public static Config Load() {
      // Defensiv: fehlerhafte/leere Konfig fällt auf
      // Defaults zurück, statt den Start abzubrechen.
      Config c = null;
      try {
        if (File.Exists(FilePath)) {
          // Going through a string drops a UTF-8 byte-order mark, because GetBytes emits none.
          byte[] b = Encoding.UTF8.GetBytes(File.ReadAllText(FilePath, Encoding.UTF8));
          using (MemoryStream ms = new MemoryStream(b)) {
            c = (Config)new DataContractJsonSerializer(typeof(Config)).ReadObject(ms);
          }
        }
      } catch {}
      // A file holding JSON null also ends up here with defaults.
      if (c == null) c = new Config();   // SetDefaults läuft via Konstruktor
      c.Normalize();
      return c;
    }

    // Defaults & Grenzen; wird nach dem Laden aufgerufen.
    public void Normalize() {
      if (string.IsNullOrWhiteSpace(Title)) Title = "WireGuard";
      if (Targets == null) Targets = new List<TargetCfg>();
      // Targets without a host are dropped, and nothing is re-added, so the list may end up empty.
      Targets = Targets.Where(t => t != null && !string.IsNullOrWhiteSpace(t.Host)).ToList();
      foreach (TargetCfg t in Targets) {
        t.Host = t.Host.Trim();
        if (string.IsNullOrWhiteSpace(t.Name)) t.Name = t.Host;
        // This falls back to Title, so Title must be normalized above before this runs.
        if (string.IsNullOrWhiteSpace(t.Tunnel)) t.Tunnel = Title;
      }
      // These are clamps: for example, IntervalSec 0 becomes 1 and 7200 becomes 3600.
      IntervalSec   = Math.Max(1, Math.Min(3600, IntervalSec));
      TimeoutMs     = Math.Max(100, Math.Min(10000, TimeoutMs));
      FailThreshold = Math.Max(1, Math.Min(20, FailThreshold));
      // Out-of-range opacity resets to the default instead of being clamped, so 1.5 becomes 0.85.
      if (Opacity < 0.2 || Opacity > 1.0) Opacity = 0.85;
      // 0 stays 0 here, which keeps the warning switched off.
      WarnMs        = Math.Max(0, Math.Min(5000, WarnMs));
      WarnCount     = Math.Max(1, Math.Min(50, WarnCount));
    }

    public void Save() {
      try {
        Directory.CreateDirectory(Dir);
        using (MemoryStream ms = new MemoryStream()) {
          // ownsStream is true, so disposing the writer flushes and closes ms; ToArray still works
          // on a closed MemoryStream.
          using (XmlDictionaryWriter w = JsonReaderWriterFactory.CreateJsonWriter(
              ms, new UTF8Encoding(false), true, true)) {
            new DataContractJsonSerializer(typeof(Config)).WriteObject(w, this);
          }
          // Serializing into memory first means a serializer failure never truncates the existing
          // file.
          File.WriteAllBytes(FilePath, ms.ToArray());
        }
      } catch {}
    }
  }
}
