/*
 * Shows a borderless, non-activating floating panel with a live count of selected items and two
 * clickable Borders that act as "Concluir" and "Cancelar". The panel makes no decision itself. A
 * click records the chosen AcaoDoPainel in Acao and then calls the aoDecidir callback given to the
 * constructor, so the callback should read Acao. The owner calls Contar as the selection changes
 * and Posicionar with screen pixel coordinates to place it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TorvoVik.Ui
{
    /// <summary>Painel flutuante que acompanha a seleção no Revit e traz o Concluir e
    /// o Cancelar, sem tirar o foco da janela do Revit.</summary>
    public class PainelDeSelecao : JanelaMelvevex
    {
        private readonly TextBlock _contagem;
        private readonly string _singular;
        private readonly string _plural;
        private readonly Action _aoDecidir;

        /// <summary>
        /// Holds the enum's default value until a button is clicked. It is overwritten on every
        /// later click.
        /// </summary>
        public AcaoDoPainel Acao { get; private set; }

        public PainelDeSelecao(string titulo, string singular, string plural, Action aoDecidir)
        {
            _aoDecidir = aoDecidir;
            _singular = singular;
            _plural = plural;

            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.Manual;
            // Together with Focusable = false, showing the panel leaves keyboard focus where it
            // was.
            ShowActivated = false;  // não rouba o foco da janela do Revit
            Focusable = false;

            var linha = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(6, 6, 6, 4) };
            linha.Children.Add(Botao("✓", "Concluir", "Sucesso", AcaoDoPainel.Concluir));
            linha.Children.Add(Botao("✕", "Cancelar", "Erro", AcaoDoPainel.Cancelar));

            _contagem = new TextBlock
            {
                Margin = new Thickness(12, 0, 12, 6),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                FontWeight = FontWeights.SemiBold,
            };

            var selecao = new Border { Padding = new Thickness(12, 4, 12, 5) };
            // Resource references, unlike plain assignments, follow later changes to the named
            // brushes in the resource dictionaries.
            selecao.SetResourceReference(Border.BackgroundProperty, "FundoElevado");
            var dica = new TextBlock
            {
                Text = titulo,
                FontSize = 12,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            };
            dica.SetResourceReference(TextBlock.ForegroundProperty, "TextoSecundario");
            selecao.Child = dica;

            var pilha = new StackPanel();
            pilha.Children.Add(linha);
            pilha.Children.Add(_contagem);
            pilha.Children.Add(selecao);

            var moldura = new Border { BorderThickness = new Thickness(1) };
            moldura.SetResourceReference(Border.BorderBrushProperty, "BordaForte");
            moldura.Child = pilha;

            Content = moldura;
            // Sets the count text at once, so the panel shows the zero-items wording before the
            // first update.
            Contar(0);
        }

        /// <summary>Atualiza a contagem de itens selecionados.</summary>
        public void Contar(int quantos)
        {
            // For example, with "parede"/"paredes": 0 shows "Nenhuma parede", 1 shows "1 parede",
            // 4 shows "4 paredes". Negative numbers fall into the plural arm.
            _contagem.Text = quantos switch
            {
                0 => $"Nenhuma {_singular}",
                1 => $"1 {_singular}",
                _ => $"{quantos} {_plural}",
            };
        }

        /// <summary>Posiciona o painel a partir de uma posição em pixels físicos; o WPF
        /// trabalha em unidades independentes do DPI, por isso a conversão.</summary>
        public void Posicionar(int esquerdaPx, int topoPx)
        {
            // DpiScaleX is the ratio of physical pixels to device-independent units, and it is
            // used for both axes. At 150% scaling, pixel 300 becomes 300 / 1.5 + 12 = 212.
            var dpi = VisualTreeHelper.GetDpi(this).DpiScaleX;
            // A scale of zero or less is treated as 1, so there is never a division by zero or a
            // sign flip.
            if (dpi <= 0) dpi = 1;
            Left = esquerdaPx / dpi + 12;
            Top = topoPx / dpi + 12;
        }

        private Border Botao(string simbolo, string rotulo, string corDoSimbolo, AcaoDoPainel acao)
        {
            var b = new Border
            {
                Padding = new Thickness(14, 6, 14, 8),
                CornerRadius = new CornerRadius(5),
                Background = Brushes.Transparent,
                Cursor = System.Windows.Input.Cursors.Hand,
            };

            var pilha = new StackPanel();
            var icone = new TextBlock
            {
                Text = simbolo,
                FontSize = 24,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            };
            icone.SetResourceReference(TextBlock.ForegroundProperty, corDoSimbolo);
            pilha.Children.Add(icone);
            pilha.Children.Add(new TextBlock
            {
                Text = rotulo,
                FontSize = 12,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            });
            b.Child = pilha;

            b.MouseEnter += (_, _) => b.SetResourceReference(Border.BackgroundProperty, "CampoHover");
            // Leaving resets to a plain transparent brush, which replaces the resource reference
            // set on enter.
            b.MouseLeave += (_, _) => b.Background = Brushes.Transparent;
            b.MouseLeftButtonUp += (_, _) =>
            {
                // Acao is set before the callback so the callback sees this click's choice. Every
                // click repeats both steps.
                Acao = acao;
                _aoDecidir();
            };

            return b;
        }
    }
}
