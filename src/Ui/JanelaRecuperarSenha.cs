/*
 * Asks the server for a password-reset link for an e-mail address. The address is checked locally
 * first. While the request runs, the input and send button are disabled. On failure they are
 * re-enabled and the server's message is shown. On success the form is swapped for the
 * confirmation text, and Cancel becomes a primary "Fechar" button. The Closed handler and
 * EnviarAsync share a cancellation source and a closed flag, so a request still in flight stops
 * once the window is gone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TorvoVik.Licenca;
using Button = System.Windows.Controls.Button;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using TextBox = System.Windows.Controls.TextBox;

namespace TorvoVik.Ui
{
    /// <summary>
    /// Popup de "Esqueci a senha": pede o e-mail, manda o pedido ao servidor e troca o formulário
    /// pela confirmação. Se a janela fechar antes da resposta, o pedido em curso é cancelado.
    /// </summary>
    public class JanelaRecuperarSenha : JanelaMelvevex
    {
        private readonly TextBox _email;
        private readonly TextBlock _erro;
        private readonly Button _enviar, _cancelar;
        private readonly StackPanel _formulario;
        private readonly TextBlock _confirmacao;
        /// <summary>
        /// Created for each send and cancelled from Closed, which lets closing the window abort the
        /// request in flight.
        /// </summary>
        private System.Threading.CancellationTokenSource _cancelamento;
        /// <summary>
        /// Set on close and checked after the await, so a late response does not update controls on
        /// a closed window.
        /// </summary>
        private bool _fechada;

        public JanelaRecuperarSenha(string emailInicial)
        {
            Title = "Recuperar senha";
            Width = 400;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;

            _email = new TextBox { Text = emailInicial };
            _erro = Erro();

            _formulario = new StackPanel();
            _formulario.Children.Add(Texto(
                "Digite o e-mail da sua conta. Vamos enviar um link para você criar uma nova senha.",
                "Secundario", new Thickness(0, 0, 0, 16)));
            _formulario.Children.Add(Texto("E-mail", "Rotulo"));
            _formulario.Children.Add(_email);
            _formulario.Children.Add(_erro);

            _confirmacao = Texto(string.Empty, null, new Thickness(0, 0, 0, 4));
            _confirmacao.Visibility = Visibility.Collapsed;

            _enviar = Botao("Enviar link", true);
            _enviar.Click += async (_, _) => await EnviarAsync();
            _cancelar = Botao("Cancelar", false);
            _cancelar.IsCancel = true;

            Content = new StackPanel
            {
                Margin = new Thickness(24, 20, 24, 18),
                Children =
                {
                    Texto("Esqueceu sua senha?", "Titulo", new Thickness(0, 0, 0, 8)),
                    _formulario,
                    _confirmacao,
                    Linha(HorizontalAlignment.Right, new Thickness(0, 18, 0, 0), _enviar, _cancelar)
                }
            };

            // Focuses and selects the prefilled address, so typing replaces it at once.
            Loaded += (_, _) =>
            {
                _email.Focus();
                _email.SelectAll();
            };
            Closed += (_, _) =>
            {
                _fechada = true;
                _cancelamento?.Cancel();
            };
        }

        private async System.Threading.Tasks.Task EnviarAsync()
        {
            var email = _email.Text.Trim();
            // Validation happens before any request is made. An invalid address never reaches the
            // server and leaves the form enabled.
            if (!JanelaLogin.EmailValido(email))
            {
                MostrarErro(_erro, "Digite um e-mail válido.");
                _email.Focus();
                return;
            }

            _erro.Visibility = Visibility.Collapsed;
            _enviar.IsEnabled = false;
            _enviar.Content = "Enviando…";
            _email.IsEnabled = false;
            // Each attempt gets its own source, and the Closed handler cancels the most recent
            // one.
            _cancelamento = new System.Threading.CancellationTokenSource();

            var resultado = await ServicoAutenticacao.RecuperarSenhaAsync(email, _cancelamento.Token);
            if (_fechada) return;

            // Failure restores the button text and re-enables the input, so the user can correct
            // the address and retry.
            if (!resultado.Sucesso)
            {
                _enviar.IsEnabled = true;
                _enviar.Content = "Enviar link";
                _email.IsEnabled = true;
                MostrarErro(_erro, resultado.Mensagem);
                return;
            }

            _formulario.Visibility = Visibility.Collapsed;
            _confirmacao.Text = resultado.Mensagem;
            _confirmacao.Visibility = Visibility.Visible;
            _enviar.Visibility = Visibility.Collapsed;
            // The button keeps IsCancel, so after success both the button and Escape close the
            // window.
            _cancelar.Content = "Fechar";
            _cancelar.Style = (System.Windows.Style)FindResource("BotaoPrimario");
        }
    }
}
