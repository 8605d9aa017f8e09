/*
 * Starts the application as one instance per session. A named mutex decides whether this process
 * runs the window, or only brings an already running copy forward and exits.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Syvotra {
    internal static class Programa {
        [DllImport("user32.dll")]
        private static extern Boolean SetForegroundWindow(IntPtr janela);

        [DllImport("user32.dll")]
        private static extern Boolean ShowWindow(IntPtr janela, Int32 comando);

        [DllImport("user32.dll")]
        private static extern Boolean IsIconic(IntPtr janela);

        [STAThread]
        private static void Main() {
            // The Local\ prefix scopes the name to the current logon session, so other users can
            // run their own copy.
            using (Mutex unicaCopia = new Mutex(true, @"Local\Syvotra.Janela", out Boolean nova)) {
                if (!nova) {
                    TrazerParaFrente();
                    return;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Janela());

                // Keeps the mutex reachable until the message loop ends, so ownership is held for
                // the whole run.
                GC.KeepAlive(unicaCopia);
            }
        }

        private static void TrazerParaFrente() {
            System.Diagnostics.Process atual = System.Diagnostics.Process.GetCurrentProcess();
            foreach (System.Diagnostics.Process outro in System.Diagnostics.Process.GetProcessesByName(atual.ProcessName)) {
                // Processes are matched by name, skipping this process and any without a main
                // window; the first other match is used.
                if (outro.Id == atual.Id || outro.MainWindowHandle == IntPtr.Zero) {
                    continue;
                }
                if (IsIconic(outro.MainWindowHandle)) {
                    ShowWindow(outro.MainWindowHandle, 9);
                }
                SetForegroundWindow(outro.MainWindowHandle);
                break;
            }
        }
    }
}
