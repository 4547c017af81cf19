/*
 * Applies dark mode and custom caption colors to another window given by its handle, but only when
 * its owning process ID matches the expected one. It prints the HRESULTs of the dark-mode and
 * caption-color calls as JSON and exits with 2 for bad arguments, 3 for an owner mismatch, 1 when
 * both calls failed, otherwise 0.
 */
using System;
using System.Runtime.InteropServices;

public static class MetalCaption {
  [DllImport("dwmapi.dll")]
  static extern int DwmSetWindowAttribute(IntPtr window, int attribute, ref int value, int size);

  [DllImport("user32.dll")]
  static extern uint GetWindowThreadProcessId(IntPtr window, out uint processId);

  [DllImport("user32.dll")]
  static extern bool SetWindowPos(IntPtr window, IntPtr after, int x, int y, int cx, int cy, uint flags);

  public static int Main(string[] args) {
    if (args.Length != 2) return 2;
    long handleValue;
    uint expected;
    if (!long.TryParse(args[0], out handleValue) || !uint.TryParse(args[1], out expected)) return 2;
    var window = new IntPtr(handleValue);
    uint actual;
    GetWindowThreadProcessId(window, out actual);
    // The out value is the owning process ID, not the thread ID that the call returns.
    if (actual != expected) return 3;
    var darkMode = 1;
    var background = 0x004F4333; // COLORREF layout is 00BBGGRR, so #33434F.
    var border = 0x00FAF7E7;     // #E7F7FA.
    var text = 0x007C6B55;       // #556B7C.
    int dark = DwmSetWindowAttribute(window, 20, ref darkMode, sizeof(int));
    // Attribute 20 is immersive dark mode; 19 is retried as the value older Windows 10 builds
    // accepted.
    if (dark != 0) dark = DwmSetWindowAttribute(window, 19, ref darkMode, sizeof(int));
    int color = DwmSetWindowAttribute(window, 35, ref background, sizeof(int));
    DwmSetWindowAttribute(window, 36, ref border, sizeof(int));
    DwmSetWindowAttribute(window, 34, ref text, sizeof(int));
    // These flags keep position, size, Z order and activation unchanged, while frame-changed
    // forces the title bar to redraw with the new attributes.
    SetWindowPos(window, IntPtr.Zero, 0, 0, 0, 0, 0x0001 | 0x0002 | 0x0004 | 0x0020 | 0x0010);
    Console.Write("{\"dark\":" + dark + ",\"color\":" + color + "}");
    // One succeeding call is enough for exit code 0.
    return dark != 0 && color != 0 ? 1 : 0;
  }
}
