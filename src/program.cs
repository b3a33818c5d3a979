/*
 * Entry point: enables visual styles and runs the main form on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace WGStatus {
  // Einstieg: Hauptfenster starten
  internal static class Program {
    [STAThread]
    static void Main() { Application.EnableVisualStyles(); Application.Run(new MainForm()); }
  }
}
