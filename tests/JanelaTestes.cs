using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Syvotra.Tests {
    public class JanelaTestes {
        /// <summary>
        /// With throwOnError true, a missing type fails in the static initializer instead of
        /// surfacing later as a null.
        /// </summary>
        private static readonly Type Tipo = Type.GetType("Syvotra.Janela, Syvotra", true);
        /// <summary>
        /// Holds the last dialog closed by Abrir as caption, a space and the button count, for
        /// example "Syvotra 2". It is static, so it keeps its value between tests.
        /// </summary>
        private static String dialogo;

        // Shows the window, runs its events; a dialog is closed, its caption and button count kept.
        private static Form Abrir(Func<Form, Boolean> pronto) {
            System.Threading.SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Form janela = (Form)Activator.CreateInstance(Tipo, true);
            using (Timer relogio = new Timer { Interval = 100, Enabled = true }) {
                relogio.Tick += delegate {
                    // ToList copies the forms first, because closing one changes
                    // Application.OpenForms while the loop runs.
                    foreach (Form aberta in Application.OpenForms.Cast<Form>().Where(f => f != janela).ToList()) {
                        dialogo = aberta.Text + " " + aberta.Controls.OfType<Button>().Count();
                        aberta.Close();
                    }
                };
                janela.Show();
                DateTime limite = DateTime.Now.AddSeconds(10);
                // If the condition never holds, Abrir still returns after ten seconds, and the
                // asserts that follow report the failure.
                while (!pronto(janela) && DateTime.Now < limite) {
                    Application.DoEvents();
                }
            }
            return janela;
        }

        private static Form AbrirInicio() {
            // Waits until the caption is no longer plain "Syvotra", which the first test shows is
            // the caption for a page without a title.
            return Abrir(j => j.Text != "Syvotra");
        }

        private static WebView2 Navegador(Form janela) {
            return (WebView2)janela.Controls[0];
        }

        private static void Clicar(Form janela, String ligacao) {
            // Single throws if no button, or more than one, carries that text.
            Navegador(janela).Controls.OfType<Button>().Single(b => b.Text == ligacao).PerformClick();
        }

        [Fact]
        public void Titulo_SegueOTituloDaPaginaInicialEDasOutras() {
            Form janela = AbrirInicio();
            Assert.Equal("Syvotra - Início", janela.Text);
            CoreWebView2Settings ajustes = Navegador(janela).CoreWebView2.Settings;
            Assert.False(ajustes.AreDevToolsEnabled || ajustes.IsStatusBarEnabled);
            Clicar(janela, "Página sem título");
            Assert.Equal("Syvotra", janela.Text);
            janela.Close();
        }

        [Fact]
        public void Navegacao_FicaSoNoSyvotra() {
            Form janela = AbrirInicio();
            // The caption stays on the start page because the window cancels this navigation. The
            // stub then returns before clearing the buttons, so Painel can still be clicked.
            Clicar(janela, "Outro site");
            Assert.Equal("Syvotra - Início", janela.Text);
            Clicar(janela, "Painel");
            Assert.Equal("Syvotra - Painel", janela.Text);
            janela.Close();
        }

        [Fact]
        public void NovaJanela_ETratadaPeloProgramaEAPaginaFica() {
            Form janela = AbrirInicio();
            CoreWebView2NewWindowRequestedEventArgs pedido = null;
            Navegador(janela).CoreWebView2.NewWindowRequested += (origem, evento) => pedido = evento;
            Clicar(janela, "Ajuda em nova janela");
            // If the click raises no request, pedido stays null and this line throws instead of
            // failing the assert.
            Assert.True(pedido.Handled);
            Assert.Equal("Syvotra - Início", janela.Text);
            janela.Close();
        }

        [Theory]
        [InlineData("WEBVIEW2_BROWSER_EXECUTABLE_FOLDER", "/nao/existe", "Syvotra 2")]
        [InlineData("XDG_DATA_HOME", "/dev/null/dados", "Syvotra 1")]
        public void FalhaAoIniciar_AvisaEFechaAJanela(String variavel, String valor, String esperado) {
            // Each case sets one variable before the window opens. The finally block clears it so
            // later tests start without it.
            Environment.SetEnvironmentVariable(variavel, valor);
            try {
                // Here Abrir waits for the window to close and dispose itself rather than for a
                // title.
                Assert.True(Abrir(j => j.IsDisposed).IsDisposed);
                Assert.Equal(esperado, dialogo);
            } finally {
                Environment.SetEnvironmentVariable(variavel, null);
            }
        }

        [Fact]
        public void Interno_SoHttpsNoHostDoSyvotra() {
            // Interno is a private static method that takes an address string.
            MethodInfo metodo = Tipo.GetMethod("Interno", BindingFlags.NonPublic | BindingFlags.Static);
            Func<String, Boolean> interno = e => (Boolean)metodo.Invoke(null, new Object[] { e });
            // Scheme and host are matched without regard to case, while plain http, another host
            // and a relative path are all rejected.
            Assert.True(interno("HTTPS://APP.Syvotra.Example/painel"));
            Assert.False(interno("http://app.syvotra.example/"));
            Assert.False(interno("https://www.example.com/"));
            Assert.False(interno("/painel.html"));
        }
    }
}
