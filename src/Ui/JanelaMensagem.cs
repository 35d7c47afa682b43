/*
 * Aviso wraps JanelaMensagem for callers. Mostrar shows a modal message with a single OK button.
 * Confirmar adds a Cancel button next to an action button and returns true only when the action
 * button closes the dialog. The window stacks three parts: a header with a colored badge chosen
 * from TipoAviso, a scrolling body, and the button row.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TorvoVik.Ui;

public static class Aviso
{
	public static void Mostrar(string titulo, string texto, TipoAviso tipo = TipoAviso.Info)
	{
		new JanelaMensagem(titulo, texto, tipo, null).ShowDialog();
	}

	public static bool Confirmar(string titulo, string texto, string acao)
	{
		// ShowDialog returns a nullable bool. Cancel, Escape or closing the window all give a
		// value other than true.
		return new JanelaMensagem(titulo, texto, TipoAviso.Info, acao).ShowDialog() == true;
	}
}

public class JanelaMensagem : JanelaMelvevex
{
	public JanelaMensagem(string titulo, string texto, TipoAviso tipo, string? acao)
	{
		Title = titulo;
		Width = 440;
		SizeToContent = SizeToContent.Height;
		ResizeMode = ResizeMode.NoResize;

		var cabecalho = Linha(System.Windows.HorizontalAlignment.Left, new Thickness(0, 0, 0, 14),
			Selo(tipo),
			Texto(titulo, "Titulo", new Thickness(10, 0, 0, 0)));

		var mensagem = Texto(texto, null);
		// The 380 cap keeps long text scrolling inside the window, which otherwise grows in height
		// to fit its content.
		var corpo = new ScrollViewer { MaxHeight = 380, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = mensagem };

		StackPanel botoes;
		if (acao == null)
		{
			var ok = Botao("OK", true);
			// IsCancel lets Escape dismiss the message as well as a click.
			ok.IsCancel = true;
			ok.Click += (_, _) => DialogResult = true;
			botoes = Linha(System.Windows.HorizontalAlignment.Right, new Thickness(0, 18, 0, 0), ok);
		}
		else
		{
			var confirma = Botao(acao, true);
			confirma.Click += (_, _) => DialogResult = true;
			var nao = Botao("Cancelar");
			nao.IsCancel = true;
			// Cancel is listed first, so the action button sits at the right edge. Only the action
			// button sets DialogResult to true.
			botoes = Linha(System.Windows.HorizontalAlignment.Right, new Thickness(0, 18, 0, 0), nao, confirma);
		}

		Content = new StackPanel
		{
			Margin = new Thickness(22, 20, 22, 18),
			Children = { cabecalho, corpo, botoes }
		};
	}

	private static Border Selo(TipoAviso tipo)
	{
		// Only Sucesso and Erro get their own color and symbol. Every other TipoAviso value uses
		// the default.
		var (cor, icone) = tipo switch
		{
			TipoAviso.Sucesso => (Color.FromRgb(0x34, 0xD3, 0x99), "✓"),
			TipoAviso.Erro => (Color.FromRgb(0xF8, 0x71, 0x71), "!"),
			_ => (Color.FromRgb(0x8B, 0x7C, 0xF6), "i")
		};
		// A corner radius of 13, half of the 26 size, makes the border a circle. Its background is
		// the badge color at alpha 0x33 (about 20%), behind the full-color symbol.
		return new Border
		{
			Width = 26, Height = 26, CornerRadius = new CornerRadius(13), VerticalAlignment = System.Windows.VerticalAlignment.Center,
			Background = new SolidColorBrush(Color.FromArgb(0x33, cor.R, cor.G, cor.B)),
			Child = new TextBlock { Text = icone, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(cor),
				HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center }
		};
	}
}
