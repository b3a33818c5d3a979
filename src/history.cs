/*
 * Holds one target's live monitoring state next to its config entry, together with an in-memory
 * list of timestamped ping results.
 */
using System;
using System.Collections.Generic;

namespace WGStatus {
  // Ein Ping-Ergebnis der Historie
  internal class Sample { public DateTime T; public bool Ok; public long Rtt; }

  // Laufzeitzustand JE ZIEL samt Ping-Historie
  internal class TState {
    public const int MaxHist = 250000;   // Sicherheitsdeckel
    public TargetCfg C;
    public string State = "Init", Stable;
    public long Rtt;
    public int Fails, SlowRun;
    public DateTime Next = DateTime.MinValue;
    public DateTime? Last;
    public List<Sample> Hist = new List<Sample>();
    public bool Busy;
    /// <summary>
    /// Joins tunnel, name and host with a bar, so identical triples produce identical keys.
    /// </summary>
    public string Key { get { return C.Tunnel + "|" + C.Name + "|" + C.Host; } }
    public string StoreKey;
  }
}
