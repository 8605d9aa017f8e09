/*
 * Hosts a single web application inside a maximized WinForms window through a WebView2 control.
 * Once the form loads, Iniciar creates the browser environment with its own data folder, sets up
 * the core, and only then navigates to the start address. Navigations and new-window requests that
 * are not HTTPS on the start host are cancelled and handed to the system shell through AbrirFora,
 * which itself passes on only web and mail links. If the runtime is missing or setup fails, the
 * user is told and the form closes.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Syvotra {
    internal sealed class Janela : Form {
        /// <summary>
        /// Interno compares only the host of this address, so any path on this host stays inside
        /// the window.
        /// </summary>
        private static readonly Uri Inicio = new Uri("https://app.syvotra.example/");
        /// <summary>
        /// Offered to the user when the WebView2 runtime cannot be found.
        /// </summary>
        private const String PaginaWebView2 = "https://go.microsoft.com/fwlink/p/?LinkId=2124703";
        private readonly Microsoft.Web.WebView2.WinForms.WebView2 navegador;

        public Janela() {
            Text = "Syvotra";
            Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            MinimumSize = new Size(1024, 640);
            Size = new Size(1440, 900);
            StartPosition = FormStartPosition.CenterScreen;
            WindowState = FormWindowState.Maximized;
            BackColor = Color.FromArgb(246, 246, 246);

            navegador = new Microsoft.Web.WebView2.WinForms.WebView2();
            navegador.Dock = DockStyle.Fill;
            navegador.DefaultBackgroundColor = BackColor;
            Controls.Add(navegador);

            // Startup waits for Load, so the form already exists to own the error dialogs and can
            // close itself from them.
            Load += async delegate {
                await Iniciar();
            };
        }

        private async Task Iniciar() {
            // Browser profile data goes under the user's local application data folder, in
            // Syvotra\WebView2.
            String pasta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Syvotra", "WebView2");
            try {
                CoreWebView2Environment ambiente = await CoreWebView2Environment.CreateAsync(null, pasta, null);
                await navegador.EnsureCoreWebView2Async(ambiente);
            }
            catch (WebView2RuntimeNotFoundException) {
                DialogResult resposta = MessageBox.Show(this,
                    "O Syvotra precisa do Microsoft Edge WebView2, que não está instalado neste computador.\n\n" +
                    "Quer abrir a página oficial da Microsoft para instalar?",
                    "Syvotra", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                if (resposta == DialogResult.Yes) {
                    AbrirFora(PaginaWebView2);
                }
                // Closing the main form in either failure branch ends Application.Run.
                Close();
                return;
            }
            catch (Exception ex) {
                MessageBox.Show(this, "Não foi possível abrir o Syvotra.\n\n" + ex.Message, "Syvotra", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
                return;
            }

            CoreWebView2 nucleo = navegador.CoreWebView2;
            nucleo.Settings.AreDevToolsEnabled = false;
            nucleo.Settings.IsStatusBarEnabled = false;
            nucleo.DocumentTitleChanged += delegate {
                Text = String.IsNullOrWhiteSpace(nucleo.DocumentTitle) ? "Syvotra" : nucleo.DocumentTitle;
            };
            nucleo.NewWindowRequested += delegate (Object origem, CoreWebView2NewWindowRequestedEventArgs evento) {
                evento.Handled = true;
                AbrirFora(evento.Uri);
            };
            // These handlers are attached before Source is set, so even the first navigation is
            // checked.
            nucleo.NavigationStarting += delegate (Object origem, CoreWebView2NavigationStartingEventArgs evento) {
                if (!Interno(evento.Uri)) {
                    evento.Cancel = true;
                    AbrirFora(evento.Uri);
                }
            };

            navegador.Source = Inicio;
        }

        private static Boolean Interno(String endereco) {
            Uri uri;
            if (!Uri.TryCreate(endereco, UriKind.Absolute, out uri)) {
                return false;
            }
            return uri.Scheme == Uri.UriSchemeHttps && String.Equals(uri.Host, Inicio.Host, StringComparison.OrdinalIgnoreCase);
        }

        private static void AbrirFora(String endereco) {
            Uri uri;
            if (!Uri.TryCreate(endereco, UriKind.Absolute, out uri)) {
                return;
            }
            // Other schemes, such as file, are dropped silently, and any exception from the shell
            // launch is discarded.
            if (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeMailto) {
                return;
            }
            try {
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            }
            catch (Exception) {
            }
        }
    }
}
