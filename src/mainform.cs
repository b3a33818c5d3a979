/*
 * Pings each configured target on a schedule and shows one status block per target, with an
 * optional logo and bar graph. The constructor makes one TState per target, loads its stored
 * history and sizes the window to fit every block. A 500 ms timer starts PingOne for each target
 * that is not busy and is due. Each reply goes to Result, which records the sample, works out the
 * status, shows a tray balloon when the settled status changes, and triggers a repaint. Closing
 * stops the timer and saves the window position.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace WGStatus {
  // Hauptfenster: pingt die Ziele, zeigt je Ziel einen Block und führt die Historie
  internal class MainForm : Form {
    /// <summary>
    /// W is the client width in pixels; LineH is one text line and GraphH is the bar graph height.
    /// </summary>
    const int W = 240, LineH = 18, GraphH = 24;
    internal readonly Config Cfg = Config.Load();
    internal readonly List<TState> States;
    internal readonly ToolStripMenuItem AutoItem = new ToolStripMenuItem("Autostart") { Checked = Autostart.Enabled };
    readonly Timer timer = new Timer() { Interval = 500 };
    readonly NotifyIcon tray = new NotifyIcon() { Icon = SystemIcons.Information, Text = "WG-Status" };
    readonly Image logo = Image.FromStream(typeof(MainForm).Assembly.GetManifestResourceStream("WGStatus.logo.png"));

    public MainForm() {
      Text = Cfg.Title; TopMost = Cfg.TopMost; Opacity = Cfg.Opacity; DoubleBuffered = true;
      FormBorderStyle = FormBorderStyle.FixedToolWindow; StartPosition = FormStartPosition.Manual;
      States = Cfg.Targets.Select(t => new TState() { C = t }).ToList();
      foreach (TState s in States) { s.StoreKey = s.Key; s.Hist = HistoryStore.Load(s.StoreKey); }
      // Height adds up each block. For example, with the logo off, the graph on and two targets
      // with headings: 4 + 2 × (18 + 18 + 24 + 4) = 132.
      ClientSize = new Size(W, 4 + (Cfg.ShowLogo ? logo.Height + 4 : 0) + States.Sum(s => (s.C.ShowHeading ? LineH : 0) + LineH + (Cfg.ShowGraph ? GraphH + 4 : 0)));
      Rectangle wa = Screen.PrimaryScreen.WorkingArea;
      // A value of -1 for either coordinate places the window in the top-right corner of the
      // primary work area.
      Location = Cfg.X == -1 || Cfg.Y == -1 ? new Point(wa.Right - Width, wa.Top) : new Point(Cfg.X, Cfg.Y);
      // Inverts the current check state, then reads Enabled back so the check mark shows what
      // Autostart actually reports.
      AutoItem.Click += (o, e) => { Autostart.Enabled = !AutoItem.Checked; AutoItem.Checked = Autostart.Enabled; };
      ContextMenuStrip = new ContextMenuStrip(); ContextMenuStrip.Items.Add(AutoItem);
      tray.Visible = Cfg.Notify;
      // Busy stops a second ping to the same target while one is still pending, and Next spaces
      // out the pings.
      timer.Tick += (o, e) => { foreach (TState s in States) if (!s.Busy && DateTime.Now >= s.Next) PingOne(s); };
    }

    protected override void OnLoad(EventArgs e) { timer.Start(); base.OnLoad(e); }

    // Ein Ping je Ziel, ohne die Oberfläche zu blockieren; Ausnahme (z. B. Name unbekannt) = Fehlschlag
    async void PingOne(TState s) {
      // Next is set when the ping is sent, so the interval counts from the send and not from the
      // reply.
      s.Busy = true; s.Next = DateTime.Now.AddSeconds(Cfg.IntervalSec);
      PingReply r = null;
      // Any exception leaves r null, which counts as a failure with RTT 0.
      try { using (Ping p = new Ping()) r = await p.SendPingAsync(s.C.Host, Cfg.TimeoutMs); } catch {}
      // The await resumes on the UI thread through the WinForms context, so Result and Invalidate
      // run there.
      s.Busy = false;
      Result(s, r != null && r.Status == IPStatus.Success, r == null ? 0 : r.RoundtripTime);
    }

    // Ergebnis verbuchen: Historie, Entprellung, Langsam-Warnung, Meldung
    internal void Result(TState s, bool ok, long rtt) {
      DateTime now = DateTime.Now;
      Sample smp = new Sample() { T = now, Ok = ok, Rtt = rtt };
      // The history is capped at MaxHist, and the oldest sample is dropped first.
      s.Hist.Add(smp); if (s.Hist.Count > TState.MaxHist) s.Hist.RemoveAt(0);
      HistoryStore.Append(s.StoreKey, smp);
      if (ok) {
        s.Rtt = rtt; s.Last = now; s.Fails = 0;
        // Counts consecutive successes at or above WarnMs; a WarnMs of 0 turns this off. With
        // WarnMs 100 and WarnCount 2, replies of 150, 150 ms give a count of 2, which means
        // "langsam".
        s.SlowRun = Cfg.WarnMs > 0 && rtt >= Cfg.WarnMs ? s.SlowRun + 1 : 0;
        s.State = s.SlowRun >= Cfg.WarnCount ? "langsam" : "OK";
      } else if (++s.Fails >= Cfg.FailThreshold) s.State = "Störung";
      // While Stable is still null, the first settled status is recorded without a balloon.
      if (s.State != "Init" && s.State != s.Stable) {
        if (s.Stable != null && Cfg.Notify) tray.ShowBalloonTip(5000, Cfg.Title, s.C.Tunnel + "  " + s.C.Name + ": " + s.State, ToolTipIcon.Info);
        s.Stable = s.State;
      }
      Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e) {
      Graphics g = e.Graphics; int y = 4;
      if (Cfg.ShowLogo) { g.DrawImage(logo, (W - logo.Width) / 2, y); y += logo.Height + 4; }
      foreach (TState s in States) {
        if (s.C.ShowHeading) { g.DrawString(s.C.Tunnel + "  " + s.C.Name, Font, Brushes.Gray, 4, y); y += LineH; }
        Brush b = s.State == "OK" ? Brushes.Green : s.State == "langsam" ? Brushes.Orange : s.State == "Störung" ? Brushes.Red : Brushes.Gray;
        g.FillEllipse(b, 6, y + 3, 11, 11);
        // During a fault, shows the time of the last successful reply, or a dash if there was
        // none.
        string info = s.State == "Störung" ? "letzte Antwort " + (s.Last.HasValue ? s.Last.Value.ToString("HH:mm:ss") : "–") : s.State == "Init" ? "" : s.Rtt + " ms";
        g.DrawString(s.State + "  " + info, Font, SystemBrushes.ControlText, 22, y); y += LineH;
        if (!Cfg.ShowGraph) continue;
        // neueste Samples als Balken (RTT), Fehlschläge rot in voller Höhe
        List<Sample> h = s.Hist.Skip(Math.Max(0, s.Hist.Count - (W - 8) / 2)).ToList();
        // The maximum is at least 1, so the scaling below never divides by zero, even when the
        // history is empty.
        long max = Math.Max(1, h.Select(p => p.Rtt).DefaultIfEmpty().Max());
        for (int i = 0; i < h.Count; i++) {
          // Bars scale to the largest RTT and are at least 1 px tall: RTT 30 with max 60 gives 30
          // × 24 / 60 = 12 px.
          int bh = h[i].Ok ? (int)Math.Max(1, h[i].Rtt * GraphH / max) : GraphH;
          g.FillRectangle(h[i].Ok ? Brushes.Green : Brushes.Red, 4 + 2 * i, y + GraphH - bh, 2, bh);
        }
        y += GraphH + 4;
      }
    }

    protected override void OnFormClosing(FormClosingEventArgs e) {
      // Stores the current position in the config and saves it before the form closes.
      timer.Stop(); Cfg.X = Left; Cfg.Y = Top; Cfg.Save(); tray.Visible = false;
      base.OnFormClosing(e);
    }
  }
}
