using System;
using System.Collections.Generic;

namespace WGStatus {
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
    public string Key { get { return C.Tunnel + "|" + C.Name + "|" + C.Host; } }
    public string StoreKey;
  }
}
