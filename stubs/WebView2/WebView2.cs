// Stand-in for Microsoft Edge WebView2 (package Microsoft.Web.WebView2 and its runtime), which runs only on Windows.
// Pages come from sites/HOST/PATH beside the program, each <a href> shown as a button: no HTML drawing, network or script.
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.Core {
    public class WebView2RuntimeNotFoundException : Exception {
    }

    public class CoreWebView2EnvironmentOptions {
    }

    public class CoreWebView2Environment {
        public static async Task<CoreWebView2Environment> CreateAsync(String browserExecutableFolder, String userDataFolder, CoreWebView2EnvironmentOptions options) {
            await Task.Yield();
            String pasta = browserExecutableFolder ?? Environment.GetEnvironmentVariable("WEBVIEW2_BROWSER_EXECUTABLE_FOLDER");
            // The runtime counts as present unless a folder is named and missing, whereas WebView2
            // also fails when no runtime is installed.
            if (!String.IsNullOrEmpty(pasta) && !Directory.Exists(pasta)) {
                throw new WebView2RuntimeNotFoundException();
            }
            Directory.CreateDirectory(userDataFolder);
            return new CoreWebView2Environment();
        }
    }

    public class CoreWebView2Settings {
        public Boolean AreDevToolsEnabled { get; set; } = true;
        public Boolean IsStatusBarEnabled { get; set; } = true;
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs {
        public String Uri { get; internal set; }
        public Boolean Cancel { get; set; }
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs {
        public String Uri { get; internal set; }
        public Boolean Handled { get; set; }
    }

    public class CoreWebView2 {
        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public String DocumentTitle { get; private set; } = "";
        public event EventHandler<Object> DocumentTitleChanged;
        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;

        internal String Navegar(Uri endereco) {
            CoreWebView2NavigationStartingEventArgs evento = new CoreWebView2NavigationStartingEventArgs { Uri = endereco.AbsoluteUri };
            NavigationStarting?.Invoke(this, evento);
            if (evento.Cancel) {
                return null;
            }
            String arquivo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sites", endereco.Host, endereco.AbsolutePath.TrimStart('/'));
            if (Directory.Exists(arquivo)) {
                arquivo = Path.Combine(arquivo, "index.html");
            }
            String html = File.Exists(arquivo) ? File.ReadAllText(arquivo) : "";
            DocumentTitle = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.Singleline).Groups[1].Value;
            DocumentTitleChanged?.Invoke(this, null);
            return html;
        }

        internal void PedirJanela(Uri endereco) {
            // A request left unhandled opens nothing here, whereas WebView2 opens a popup window
            // for it.
            NewWindowRequested?.Invoke(this, new CoreWebView2NewWindowRequestedEventArgs { Uri = endereco.AbsoluteUri });
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms {
    using Microsoft.Web.WebView2.Core;

    public class WebView2 : Control {
        public Color DefaultBackgroundColor {
            get { return BackColor; }
            set { BackColor = value; }
        }

        public CoreWebView2 CoreWebView2 { get; private set; }

        public Uri Source {
            set { Navegar(value); }
        }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment) {
            // The environment argument is ignored and the core exists before the task returns,
            // whereas WebView2 starts its browser process from that environment asynchronously.
            CoreWebView2 = new CoreWebView2();
            return Task.CompletedTask;
        }

        private void Navegar(Uri endereco) {
            String html = CoreWebView2.Navegar(endereco);
            if (html == null) {
                return;
            }
            Controls.Clear();
            foreach (Match ligacao in Regex.Matches(html, "<a ([^>]*)>(.*?)</a>", RegexOptions.Singleline)) {
                Uri destino = new Uri(endereco, Regex.Match(ligacao.Groups[1].Value, "href=\"([^\"]*)\"").Groups[1].Value);
                Boolean nova = ligacao.Groups[1].Value.Contains("target=\"_blank\"");
                Button botao = new Button { Text = ligacao.Groups[2].Value, Dock = DockStyle.Top };
                botao.Click += delegate {
                    if (nova) {
                        CoreWebView2.PedirJanela(destino);
                    } else {
                        Navegar(destino);
                    }
                };
                Controls.Add(botao);
                botao.BringToFront();
            }
        }
    }
}
