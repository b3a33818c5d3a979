/*
 * Toggles launch at user logon through one value under the current user's Run key; registry errors
 * read as disabled or are ignored.
 */
using System.Windows.Forms;

namespace WGStatus {
  // Autostart via HKCU-Run-Schlüssel
  internal static class Autostart {
    const string Key = @"Software\Microsoft\Windows\CurrentVersion\Run";
    const string Val = "WG-Status";
    public static bool Enabled {
      get { try { using (var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Key)) return k != null && k.GetValue(Val) != null; } catch { return false; } }
      set { try { using (var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Key)) {
                    // Quoted so a path containing spaces is launched as one command.
                    if (value) k.SetValue(Val, "\"" + Application.ExecutablePath + "\"");
                    else if (k.GetValue(Val) != null) k.DeleteValue(Val);
                  } } catch {} }
    }
  }
}
