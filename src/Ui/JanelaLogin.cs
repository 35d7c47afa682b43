/*
 * Builds a fixed-size login dialog that takes an e-mail and password, checks both locally, then
 * awaits the authentication service. On success it saves the e-mail to local preferences, starts
 * the session with the returned user and sets DialogResult to true. While the call runs, Ocupado
 * locks the inputs and the button. Closing the window sets _fechada and cancels the pending call,
 * so the rest of EntrarAsync stops before it touches the controls. Other links open the
 * password-recovery dialog or pages in the default browser.
 */
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TorvoVik.Ui;

public class JanelaLogin : JanelaMelvevex
{
	private readonly TextBox _email;
	private readonly PasswordBox _senha;
	private readonly TextBlock _erro;
	private readonly Button _entrar;
	/// <summary>
	/// A new source is created for each login attempt in EntrarAsync. The Closed handler cancels
	/// it, so a pending authentication call can stop once the window is gone.
	/// </summary>
	private CancellationTokenSource? _cancelamento;
	/// <summary>
	/// Set by the Closed handler. EntrarAsync checks it after its await so it does not update
	/// controls or set DialogResult on a closed window.
	/// </summary>
	private bool _fechada;

	public JanelaLogin()
	{
		Title = "TORVOVIK";
		Width = 380;
		SizeToContent = SizeToContent.Height;
		ResizeMode = ResizeMode.NoResize;

		var logo = new Image
		{
			Source = Icones.Gerar(Icone.Logo, 36, true),
			Width = 36,
			Height = 36
		};
		var titulo = new StackPanel { Margin = new Thickness(12, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
		titulo.Children.Add(Texto("Entrar no TORVOVIK", "Titulo"));
		titulo.Children.Add(Texto("Use a conta vinculada à sua licença", "Secundario"));

		// Prefills the e-mail saved by the last successful login.
		_email = new TextBox { Text = Licenca.PreferenciasLocais.LerEmail() };
		_senha = new PasswordBox();
		_erro = Erro();

		_entrar = Botao("Entrar", true);
		_entrar.Margin = new Thickness(0, 18, 0, 0);
		_entrar.MinHeight = 38;
		_entrar.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
		// The awaited call resumes on the UI thread, so EntrarAsync can update controls after the
		// service returns.
		_entrar.Click += async (_, _) => await EntrarAsync();

		var esqueci = Link("Esqueceu sua senha?");
		esqueci.MouseLeftButtonUp += (_, _) => AbrirRecuperacao();

		var conteudo = new StackPanel { Margin = new Thickness(24, 22, 24, 20) };
		conteudo.Children.Add(Linha(System.Windows.HorizontalAlignment.Left, new Thickness(0, 0, 0, 22), logo, titulo));

		conteudo.Children.Add(Texto("E-mail", "Rotulo"));
		conteudo.Children.Add(_email);
		conteudo.Children.Add(Texto("Senha", "Rotulo", new Thickness(0, 14, 0, 6)));
		conteudo.Children.Add(_senha);
		conteudo.Children.Add(Linha(System.Windows.HorizontalAlignment.Right, new Thickness(0, 8, 0, 0), esqueci));

		conteudo.Children.Add(_erro);
		conteudo.Children.Add(_entrar);

		var crie = Link("Crie sua senha");
		crie.MouseLeftButtonUp += (_, _) => AbrirNoNavegador("https://portal.example/aplicativos/assistente/login");
		conteudo.Children.Add(Linha(System.Windows.HorizontalAlignment.Center, new Thickness(0, 12, 0, 0), Texto("Primeiro acesso? ", "Secundario"), crie));

		var rodape = Texto("Por segurança, o login vale até você fechar o Revit.", "Secundario", new Thickness(0, 8, 0, 0));
		rodape.TextAlignment = TextAlignment.Center;
		conteudo.Children.Add(rodape);

		// This link is added only when the update check reports a newer version. Without a
		// download address it falls back to the login page.
		if (Licenca.Atualizacoes.TemNovidade)
		{
			var atualizacao = Link("Baixar a versão " + Licenca.Atualizacoes.VersaoPublicada);
			atualizacao.MouseLeftButtonUp += (_, _) => AbrirNoNavegador(Licenca.Atualizacoes.Endereco ?? "https://portal.example/aplicativos/assistente/login");
			conteudo.Children.Add(Linha(System.Windows.HorizontalAlignment.Center, new Thickness(0, 14, 0, 0), Texto("Saiu uma versão nova. ", "Secundario"), atualizacao));
		}
		const string pagina = "https://portal.example/aplicativos/assistente#preco";
		if (!string.IsNullOrWhiteSpace(pagina))
		{
			var planos = Link("Ver planos");
			planos.MouseLeftButtonUp += (_, _) => AbrirNoNavegador(pagina);
			conteudo.Children.Add(new Separator { Margin = new Thickness(0, 18, 0, 14) });
			conteudo.Children.Add(Linha(System.Windows.HorizontalAlignment.Center, new Thickness(0), Texto("Ainda não tem licença? ", "Secundario"), planos));
		}

		var versao = Texto("TORVOVIK " + Licenca.Atualizacoes.VersaoInstalada, "Secundario", new Thickness(0, 16, 0, 0));
		versao.TextAlignment = TextAlignment.Center;
		versao.Opacity = 0.7;
		conteudo.Children.Add(versao);

		Content = conteudo;

		// Focus goes to the e-mail box when it is empty and to the password otherwise, so a
		// returning user can type the password straight away.
		Loaded += (_, _) => (string.IsNullOrEmpty(_email.Text) ? (UIElement)_email : _senha).Focus();
		KeyDown += (_, e) =>
		{
			if (e.Key == Key.Escape) Close();
		};
		Closed += (_, _) =>
		{
			_fechada = true;
			_cancelamento?.Cancel();
		};
	}

	private async Task EntrarAsync()
	{
		var email = _email.Text.Trim();
		var senha = _senha.Password;

		// The local checks run first, so bad input never reaches the service.
		if (!EmailValido(email))
		{
			MostrarErro(_erro, "Digite um e-mail válido.");
			_email.Focus();
			return;
		}

		if (senha.Length == 0)
		{
			MostrarErro(_erro, "Digite sua senha.");
			_senha.Focus();
			return;
		}

		_erro.Visibility = Visibility.Collapsed;
		Ocupado(true);

		// The token is passed to the service so that the Closed handler can cancel this specific
		// call.
		_cancelamento = new CancellationTokenSource();
		var resultado = await Licenca.ServicoAutenticacao.EntrarAsync(email, senha, _cancelamento.Token);

		// If the user closed the dialog during the call, return without touching any control.
		if (_fechada)
			return;

		Ocupado(false);

		// A result marked successful but carrying no user is still treated as a failure.
		if (!resultado.Sucesso || resultado.Usuario == null)
		{
			MostrarErro(_erro, resultado.Erro ?? "Não foi possível entrar.");
			// Selecting the whole password lets the user type a new one over it.
			_senha.SelectAll();
			_senha.Focus();
			return;
		}

		Licenca.PreferenciasLocais.SalvarEmail(email);
		Licenca.Sessao.Iniciar(resultado.Usuario);
		// On a modal WPF window, setting DialogResult closes it and makes ShowDialog return true.
		DialogResult = true;
	}

	private void AbrirRecuperacao()
	{
		// The button is disabled only while Ocupado(true) is in effect. Recovery is therefore
		// ignored during a login attempt.
		if (!_entrar.IsEnabled)
			return;

		new JanelaRecuperarSenha(_email.Text.Trim()) { Owner = this }.ShowDialog();
	}

	private void Ocupado(bool ocupado)
	{
		_entrar.IsEnabled = !ocupado;
		_entrar.Content = ocupado ? "Entrando…" : "Entrar";
		_email.IsEnabled = !ocupado;
		_senha.IsEnabled = !ocupado;
	}

	internal static bool EmailValido(string email) => email.Length >= 5
		&& email.IndexOf('@') is var arroba && arroba > 0
		&& email.LastIndexOf('.') > arroba;

	private TextBlock Link(string texto)
	{
		var link = Texto(texto, "Link");
		link.TextWrapping = TextWrapping.NoWrap;
		return link;
	}

	/// <summary>
	/// UseShellExecute passes the URL to the system's default handler. Any exception is caught and
	/// ignored, so a failed launch leaves the dialog as it was.
	/// </summary>
	private static void AbrirNoNavegador(string url)
	{
		try
		{
			Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
		}
		catch (System.Exception)
		{
		}
	}
}
