/*
 * Shows the families returned by Biblioteca.Familias for a root folder as a grid of cards that can
 * be filtered by category and by search text, and returns the one the user clicks. The constructor
 * builds a category radio list (an all-families entry plus one entry per distinct category), the
 * search box and the card grid, then calls Mostrar once. Every category change or keystroke calls
 * Mostrar again, which rebuilds the grid from the full list using the shared _categoria and the
 * search text. Clicking a card stores its family in Escolhida and closes the dialog with
 * DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TorvoVik.Modelo;

namespace TorvoVik.Ui
{
    /// <summary>
    /// A biblioteca de famílias. Lista as famílias guardadas, por categoria e por busca;
    /// nada é carregado até o usuário escolher.
    /// A família clicada é devolvida em <see cref="Escolhida"/>.
    /// </summary>
    public class JanelaBiblioteca : JanelaMelvevex
    {
        /// <summary>
        /// Key for the all-categories choice; Mostrar and Cartao compare _categoria against it
        /// rather than against a category name.
        /// </summary>
        private const string Todas = "\u0001todas";

        /// <summary>
        /// Filled once in the constructor and never changed; each filter pass builds a new list
        /// from it instead of removing items.
        /// </summary>
        private readonly List<FamiliaDaBiblioteca> _familias;
        private readonly WrapPanel _grade = new WrapPanel();
        private readonly TextBox _busca = new TextBox();
        private readonly TextBlock _vazio;
        /// <summary>
        /// Category key of the checked radio button; it starts as Todas, so the first display shows
        /// every family.
        /// </summary>
        private string _categoria = Todas;

        /// <summary>Família escolhida por quem abriu, para carregar no projeto e posicionar.</summary>
        public FamiliaDaBiblioteca? Escolhida { get; private set; }

        public JanelaBiblioteca(string raiz)
        {
            _familias = Biblioteca.Familias(raiz);
            Title = "Minha Biblioteca";
            Width = 1040;
            Height = 700;
            MinWidth = 760;
            MinHeight = 480;

            var categorias = new StackPanel();
            // Adds a radio button labelled with the category and its count, e.g. "Portas  (3)" for
            // three families. The Checked handler is attached after IsChecked is set, so checking
            // the Todas button here does not call Mostrar while _vazio is still unassigned.
            void AdicionarCategoria(string chave, string nome, int quantas)
            {
                var zero = new RadioButton
                {
                    GroupName = "categoria",
                    IsChecked = chave == _categoria,
                    Margin = new Thickness(0, 0, 0, 10),
                    Content = new TextBlock { Text = $"{nome}  ({quantas})", TextWrapping = TextWrapping.Wrap },
                };
                zero.Checked += (_, _) => { _categoria = chave; Mostrar(); };
                categorias.Children.Add(zero);
            }

            AdicionarCategoria(Todas, "Todas", _familias.Count);
            // GroupBy keeps the categories in the order their first family appears in the list.
            foreach (var grupo in _familias.GroupBy(f => f.Categoria))
                AdicionarCategoria(grupo.Key, grupo.Key, grupo.Count());

            // There is no delay, so the whole grid is rebuilt on every change to the text.
            _busca.TextChanged += (_, _) => Mostrar();

            var painelEsquerdo = new DockPanel { Margin = new Thickness(0, 0, 20, 0), Width = 230 };
            var topo = new StackPanel();
            topo.Children.Add(Texto("Buscar", "Rotulo"));
            topo.Children.Add(_busca);
            topo.Children.Add(Texto("Categorias", "Secao", new Thickness(0, 18, 0, 10)));
            // A DockPanel's last child fills the remaining space, so topo is docked at the top
            // first and the category ScrollViewer takes the height below it.
            DockPanel.SetDock(topo, Dock.Top);
            painelEsquerdo.Children.Add(topo);
            painelEsquerdo.Children.Add(new ScrollViewer { Content = categorias, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });

            // Placed above the grid; Mostrar fills it and shows it only when it has text.
            _vazio = Texto(string.Empty, "Secundario", new Thickness(4, 8, 0, 0));
            var direita = new DockPanel();
            DockPanel.SetDock(_vazio, Dock.Top);
            direita.Children.Add(_vazio);
            direita.Children.Add(new ScrollViewer { Content = _grade, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });

            var meio = new DockPanel();
            DockPanel.SetDock(painelEsquerdo, Dock.Left);
            meio.Children.Add(painelEsquerdo);
            meio.Children.Add(direita);

            var abrir = Botao("Abrir pasta", false);
            abrir.Margin = new Thickness(0);
            abrir.Click += (_, _) =>
            {
                // UseShellExecute lets the shell open the folder path; if starting fails, the
                // exception is swallowed and the window stays as it is.
                try { Process.Start(new ProcessStartInfo(raiz) { UseShellExecute = true }); }
                catch (Exception) { }
            };
            var fechar = Botao("Fechar", true);
            // IsCancel lets Esc or this button close the dialog with a false result, leaving
            // Escolhida null.
            fechar.IsCancel = true;
            var rodape = new DockPanel { Margin = new Thickness(0, 16, 0, 0) };
            DockPanel.SetDock(abrir, Dock.Left);
            DockPanel.SetDock(fechar, Dock.Right);
            rodape.Children.Add(abrir);
            rodape.Children.Add(fechar);
            rodape.Children.Add(Texto("Clique numa família para carregar no projeto e posicionar.",
                "Secundario", new Thickness(16, 0, 16, 0)));

            var conteudo = new DockPanel { Margin = new Thickness(22, 20, 22, 18) };
            // The footer is docked before meio is added, so meio, as the last child, fills the
            // space above it.
            DockPanel.SetDock(rodape, Dock.Bottom);
            conteudo.Children.Add(rodape);
            conteudo.Children.Add(meio);
            Content = conteudo;
            Mostrar();
        }

        private void Mostrar()
        {
            // Trimming makes a box that holds only spaces count as empty, which matches every
            // family.
            var termo = _busca.Text.Trim();
            // A family passes when it is in the selected category, or Todas is selected, and the
            // term occurs in its name or its category, ignoring case under the current culture.
            // For example, "jan" matches a family named "Janela Correr" and also any family whose
            // category contains "jan".
            var filtradas = _familias
                .Where(f => _categoria == Todas || f.Categoria == _categoria)
                .Where(f => termo.Length == 0
                    || f.Nome.Contains(termo, StringComparison.CurrentCultureIgnoreCase)
                    || f.Categoria.Contains(termo, StringComparison.CurrentCultureIgnoreCase))
                .ToList();

            // Cards are rebuilt rather than hidden, so each Cartao call reads the current
            // _categoria when it decides whether to add the category line.
            _grade.Children.Clear();
            foreach (var fam in filtradas)
                _grade.Children.Add(Cartao(fam));

            // An empty library takes precedence over an empty filter result; when the filter
            // returns families, the text is empty and the label collapses.
            _vazio.Text = _familias.Count == 0
                ? "A biblioteca ainda está vazia. Use o Extrair Famílias para guardar as famílias dos seus projetos."
                : filtradas.Count == 0 ? "Nenhuma família com esse filtro." : string.Empty;
            _vazio.Visibility = _vazio.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private Border Cartao(FamiliaDaBiblioteca familia)
        {
            var miniatura = new Border
            {
                Width = 148,
                Height = 128,
                CornerRadius = new CornerRadius(5),
                Background = Brushes.White,
                Child = Miniatura(familia),
            };

            var titulo = new TextBlock
            {
                Text = familia.Nome,
                TextWrapping = TextWrapping.Wrap,
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxHeight = 36,
                Margin = new Thickness(0, 8, 0, 0),
                FontWeight = FontWeights.SemiBold,
            };

            var interior = new StackPanel();
            interior.Children.Add(miniatura);
            interior.Children.Add(titulo);
            // The category line is added only under Todas, where families of several categories
            // are mixed.
            if (_categoria == Todas)
                interior.Children.Add(Texto(familia.Categoria, "Secundario", new Thickness(0, 2, 0, 0)));

            var cartao = new Border
            {
                Width = 172,
                Margin = new Thickness(0, 0, 12, 12),
                Padding = new Thickness(12),
                CornerRadius = new CornerRadius(7),
                BorderThickness = new Thickness(1),
                Cursor = System.Windows.Input.Cursors.Hand,
                ToolTip = familia.Nome + "\n" + familia.Categoria,
                Child = interior,
            };
            // Resource references instead of fixed brushes let the card follow the FundoElevado,
            // Borda and Destaque resources; hovering swaps the border between Borda and Destaque.
            cartao.SetResourceReference(Border.BackgroundProperty, "FundoElevado");
            cartao.SetResourceReference(Border.BorderBrushProperty, "Borda");
            cartao.MouseEnter += (_, _) => cartao.SetResourceReference(Border.BorderBrushProperty, "Destaque");
            cartao.MouseLeave += (_, _) => cartao.SetResourceReference(Border.BorderBrushProperty, "Borda");
            // Escolhida is set before DialogResult, because assigning DialogResult closes the
            // dialog and the caller reads Escolhida afterwards.
            cartao.MouseLeftButtonUp += (_, _) => { Escolhida = familia; DialogResult = true; };
            return cartao;
        }

        /// <summary>A miniatura da família; sem ela, ou se não abrir, mostra só a sigla.</summary>
        private static UIElement Miniatura(FamiliaDaBiblioteca familia)
        {
            if (familia.Miniatura is not null)
            {
                try
                {
                    var imagem = new BitmapImage();
                    imagem.BeginInit();
                    // OnLoad reads the whole image during EndInit, so the file is not kept open;
                    // DecodePixelWidth 256 decodes at that width to keep memory small for the
                    // 148-wide tile.
                    imagem.CacheOption = BitmapCacheOption.OnLoad;
                    imagem.DecodePixelWidth = 256;
                    // Uri needs an absolute path or URI; a relative path, or a missing or
                    // unreadable file, throws, and the catch falls back to the text tile.
                    imagem.UriSource = new Uri(familia.Miniatura);
                    imagem.EndInit();
                    // A frozen bitmap can no longer be modified.
                    imagem.Freeze();
                    return new System.Windows.Controls.Image { Source = imagem, Stretch = Stretch.Uniform, Margin = new Thickness(6) };
                }
                catch (Exception) { }
            }
            // Fallback tile, used when there is no thumbnail path or the image fails to load.
            return new TextBlock
            {
                Text = "RFA",
                FontSize = 22,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(0xB8, 0xBA, 0xC2)),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
            };
        }
    }
}
