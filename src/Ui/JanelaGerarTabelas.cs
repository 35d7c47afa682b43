/*
 * Builds a modal dialog in three columns: which tables to create, grouped with tri-state group
 * headers, then the level filter and name prefix, then the header appearance. The header colour
 * has four inputs (hex field, `SeletorDeCor`, palette buttons and eyedropper) that converge on the
 * `_cor` text. `SeCampo` and `SeSeletor` mirror that text and the selector into each other, and
 * `_sincronizando` stops them from echoing back. Pressing "Criar tabelas" runs `Confirmar`, which
 * validates the input, fills the public properties, writes every option back into the shared
 * `PreferenciasTabelas` object and sets `DialogResult` to true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TorvoVik.Modelo;

namespace TorvoVik.Ui
{
    /// <summary>Escolha das tabelas, do agrupamento e da nomenclatura dos schedules criados.</summary>
    /// <remarks>
    /// Com o filtro por nível e níveis marcados, uma tabela é criada por nível. A cor do
    /// cabeçalho pode ser digitada em hex, escolhida no seletor, na paleta ou com o conta-gotas.
    /// </remarks>
    public class JanelaGerarTabelas : JanelaMelvevex
    {
        /// <summary>
        /// Anchored pattern: exactly six hex digits, with an optional leading '#', captured in
        /// group 1. "8b7cf6" and "#8B7CF6" match, while "#8B7", "#8B7CF6AA" or text with
        /// surrounding spaces do not, so callers trim first.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex Hex =
            new System.Text.RegularExpressions.Regex("^#?([0-9a-fA-F]{6})$", System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>Cores sugeridas na paleta abaixo do seletor</summary>
        private static readonly string[] Sugestoes = { "#8B7CF6", "#1F4E79", "#2F5F4F", "#7A3B3B", "#4A4C53", "#C9CBD1", "#E8B34B", "#2D6A9F" };

        /// <summary>Tamanhos de texto oferecidos nas listas, em milímetros.</summary>
        private static readonly double[] Tamanhos = { 2.0, 2.5, 3.0, 3.5, 4.0, 5.0 };

        /// <summary>
        /// Read in the constructor for the initial state of every option and mutated in
        /// `Confirmar`, so the caller's object carries the new choices once confirmation succeeds.
        /// </summary>
        private readonly PreferenciasTabelas _preferencias;
        private readonly CheckBox _exibirCabecalhos;
        private readonly CheckBox _exibirTitulo;
        private readonly TextBox _prefixo;
        private readonly CheckBox _porNivel;
        private readonly CheckBox _refazer;
        /// <summary>Alturas do texto do título, do cabeçalho e do corpo, em milímetros.</summary>
        private readonly ComboBox _textoTitulo;
        private readonly ComboBox _textoCabecalho;
        private readonly ComboBox _textoCorpo;
        /// <summary>Código hex da cor do cabeçalho</summary>
        private readonly TextBox _cor;
        private readonly Border _amostra;
        private readonly CheckBox _linhasDoEixo;
        private readonly CheckBox _listrarLinhas;
        private readonly CheckBox _usarModelo;
        private readonly SeletorDeCor _seletor;
        private readonly TextBlock _erro;
        /// <summary>Evita o laço cor → TextChanged → cor → TextChanged</summary>
        private bool _sincronizando;
        /// <summary>
        /// Pairs each table type's `Id` with its checkbox, in display order. `Confirmar` and the
        /// "mark all" button read it.
        /// </summary>
        private readonly List<(string Chave, CheckBox Caixa)> _tabelas = new List<(string, CheckBox)>();
        /// <summary>
        /// Pairs each level's elevation with its checkbox. The elevation, not the name, is what
        /// `Confirmar` reports.
        /// </summary>
        private readonly List<(long Elevacao, CheckBox Caixa)> _niveis = new List<(long, CheckBox)>();

        /// <summary>
        /// Assigned in `Confirmar` from the checked table boxes. The set collapses any repeated
        /// `Id`.
        /// </summary>
        public HashSet<string> TabelasSelecionadas { get; private set; } = new HashSet<string>();

        /// <summary>
        /// Elevations of the checked levels. It is an empty list whenever the level filter is
        /// unchecked.
        /// </summary>
        public List<long> NiveisSelecionados { get; private set; } = new List<long>();

        public bool PorNivel { get; private set; }

        public string Prefixo { get; private set; } = string.Empty;

        public string CorCabecalho { get; private set; } = "#8B7CF6";

        /// <summary>
        /// Read live from the checkbox, unlike the other results, which `Confirmar` copies when
        /// confirming.
        /// </summary>
        public bool Refazer => _refazer.IsChecked == true;

        public JanelaGerarTabelas(IReadOnlyList<TipoTabela> tipos, IReadOnlyList<(long Elevacao, string Nome)> niveis, PreferenciasTabelas preferencias)
        {
            _preferencias = preferencias;

            Title = "Gerar Tabelas";
            Width = 1180;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;

            var conteudo = new StackPanel();
            // Each group produces a header checkbox followed by its indented tables, all starting
            // checked. `GroupBy` keeps the order in which groups and their members first appear in
            // `tipos`.
            foreach (var grupo in tipos.GroupBy(t => t.Grupo))
            {
                var doGrupo = new List<CheckBox>();
                var cabeca = new CheckBox
                {
                    Content = Texto(grupo.Key, "Secao"),
                    IsChecked = true,
                    Margin = new Thickness(0, conteudo.Children.Count == 0 ? 0 : 14, 0, 4)
                };
                conteudo.Children.Add(cabeca);

                foreach (var tipo in grupo)
                {
                    var aba = new CheckBox
                    {
                        Content = new TextBlock { Text = Legivel(tipo.Nome), TextWrapping = TextWrapping.Wrap },
                        IsChecked = true,
                        Margin = new Thickness(24, 3, 0, 3)
                    };
                    // `doGrupo` is declared inside the loop, so each closure sees only its own
                    // group's boxes. Any change to a table box recomputes that group's header.
                    aba.Checked += (_, _) => Resumir(cabeca, doGrupo);
                    aba.Unchecked += (_, _) => Resumir(cabeca, doGrupo);
                    doGrupo.Add(aba);
                    _tabelas.Add((tipo.Id, aba));
                    conteudo.Children.Add(aba);
                }

                cabeca.Click += (_, _) =>
                {
                    // WPF has already cycled the header when Click fires, so the group's own boxes
                    // decide: any unchecked table means "mark all"; only a fully checked group is
                    // cleared.
                    var marcar = doGrupo.Any(c => c.IsChecked != true);
                    // Setting each table box fires its `Checked`/`Unchecked` handler, so `Resumir`
                    // runs too and lands on the same header state.
                    cabeca.IsChecked = marcar;
                    foreach (var c in doGrupo) c.IsChecked = marcar;
                };
            }

            var marcarTudo = Botao("Marcar / desmarcar todas");
            marcarTudo.HorizontalAlignment = HorizontalAlignment.Left;
            marcarTudo.Margin = new Thickness(0, 8, 0, 10);
            marcarTudo.Click += (_, _) =>
            {
                // Applies the group header's rule to the whole list: if anything is unchecked,
                // everything is checked; otherwise everything is cleared. Group headers follow
                // through their boxes' handlers.
                var marcar = _tabelas.Any(t => t.Caixa.IsChecked != true);
                foreach (var item in _tabelas) item.Caixa.IsChecked = marcar;
            };

            var coluna1 = new StackPanel();
            coluna1.Children.Add(Texto("Quais tabelas criar?", "Secao"));
            coluna1.Children.Add(Texto("Clique no nome de um grupo para marcar ou desmarcar o grupo inteiro.", "Secundario", new Thickness(0, 4, 0, 0)));
            coluna1.Children.Add(marcarTudo);
            coluna1.Children.Add(Quadro(new ScrollViewer
            {
                Content = conteudo,
                Height = 470,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            }));
            coluna1.Children.Add(Texto("Existentes, a remover e novas são separadas automaticamente pelas fases do projeto.",
                "Secundario", new Thickness(0, 8, 0, 0)));

            var coluna2 = new StackPanel();
            coluna2.Children.Add(Texto("Níveis", "Secao", new Thickness(0, 0, 0, 10)));
            // Disabled when there are no levels to pick, so `PorNivel` can only become true with
            // at least one level listed.
            _porNivel = new CheckBox
            {
                IsChecked = false,
                IsEnabled = niveis.Count > 0,
                Content = Descrito("Filtrar por nível", "Com níveis marcados: uma tabela para cada um. Sem marcar nenhum, ou desmarcado: tabela geral, já agrupada por nível.")
            };
            coluna2.Children.Add(_porNivel);

            var listaNiveis = new StackPanel();
            foreach (var nivel in niveis)
            {
                var caixa = new CheckBox { Content = nivel.Nome, Margin = new Thickness(0, 3, 0, 3) };
                _niveis.Add((nivel.Elevacao, caixa));
                listaNiveis.Children.Add(caixa);
            }
            // The level list stays dimmed and ignores the mouse until the filter is checked. Boxes
            // ticked earlier keep their state but are ignored by `Confirmar` while the filter is
            // off.
            var quadroNiveis = Quadro(new ScrollViewer { Content = listaNiveis, MaxHeight = 150, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            quadroNiveis.Margin = new Thickness(26, 10, 0, 0);
            quadroNiveis.Opacity = 0.55;
            quadroNiveis.IsHitTestVisible = false;
            _porNivel.Checked += (_, _) => { quadroNiveis.Opacity = 1; quadroNiveis.IsHitTestVisible = true; };
            _porNivel.Unchecked += (_, _) => { quadroNiveis.Opacity = 0.55; quadroNiveis.IsHitTestVisible = false; };
            coluna2.Children.Add(quadroNiveis);

            coluna2.Children.Add(Texto("Nome", "Secao", new Thickness(0, 22, 0, 8)));
            coluna2.Children.Add(Texto("Prefixo (opcional)", "Rotulo"));
            _prefixo = new TextBox { Text = preferencias.Prefixo };
            coluna2.Children.Add(_prefixo);
            coluna2.Children.Add(Texto("Ex.: \"REFORMA\" gera \"REFORMA - TABELA DE PORTAS NOVAS\". Com filtro por nível, o nível entra no final do nome.",
                "Secundario", new Thickness(0, 6, 0, 0)));
            _refazer = new CheckBox
            {
                IsChecked = false,
                Margin = new Thickness(0, 18, 0, 0),
                Content = Descrito("Refazer as que já existem", "Desmarcado, a tabela de nome repetido é pulada. Marcado, ela é apagada e criada de novo, inclusive as que estiverem em pranchas.")
            };
            coluna2.Children.Add(_refazer);

            var coluna3 = new StackPanel();
            coluna3.Children.Add(Texto("Aparência", "Secao", new Thickness(0, 0, 0, 10)));
            coluna3.Children.Add(Texto("Cor do cabeçalho", "Rotulo"));
            _amostra = new Border
            {
                Width = 34,
                Height = 30,
                CornerRadius = new CornerRadius(5),
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 8, 0)
            };
            _amostra.SetResourceReference(Border.BorderBrushProperty, "BordaForte");
            _cor = new TextBox { Text = preferencias.CorCabecalho, Width = 96, VerticalAlignment = VerticalAlignment.Center };
            // The handler is attached after `Text` is set in the initializer, so the initial value
            // raises no event. The sample and selector are painted by the explicit `SeCampo` call
            // once `_seletor` exists.
            _cor.TextChanged += (_, _) => SeCampo();
            var gotas = Botao("Conta-gotas");
            gotas.Margin = new Thickness(8, 0, 0, 0);
            gotas.ToolTip = "Pega a cor de qualquer ponto da tela. Clique para escolher; Esc desiste.";
            gotas.Click += (_, _) => Capturar();
            coluna3.Children.Add(Linha(HorizontalAlignment.Left, new Thickness(0, 4, 0, 0), _amostra, _cor, gotas));

            _seletor = new SeletorDeCor { Margin = new Thickness(0, 12, 0, 0), HorizontalAlignment = HorizontalAlignment.Left };
            // The selector-to-field path. `SeSeletor` writes the hex text and paints the sample.
            _seletor.CorMudou += SeSeletor;
            coluna3.Children.Add(_seletor);

            var paleta = new WrapPanel { Margin = new Thickness(0, 10, 0, 0) };
            foreach (var sugestao in Sugestoes)
            {
                var amostra = new Button
                {
                    Width = 26,
                    Height = 22,
                    MinWidth = 0,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, 0, 6, 6),
                    Background = Pincel(sugestao),
                    ToolTip = sugestao
                };
                // Only the text changes here. The resulting `TextChanged` makes `SeCampo` update
                // the sample and the selector.
                amostra.Click += (_, _) => _cor.Text = sugestao;
                paleta.Children.Add(amostra);
            }
            coluna3.Children.Add(paleta);

            coluna3.Children.Add(Texto("Altura do texto (mm)", "Rotulo", new Thickness(0, 12, 0, 4)));
            // Each list opens on the stored height, or on 3.0 when the stored value is not one of
            // the offered sizes.
            _textoTitulo = Tamanho(preferencias.TextoTituloMm);
            _textoCabecalho = Tamanho(preferencias.TextoCabecalhoMm);
            _textoCorpo = Tamanho(preferencias.TextoCorpoMm);
            var tamanhos = new Grid();
            tamanhos.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            tamanhos.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            tamanhos.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            AdicionarNaGrade(tamanhos, 0, "Título", _textoTitulo);
            AdicionarNaGrade(tamanhos, 1, "Cabeçalho", _textoCabecalho);
            AdicionarNaGrade(tamanhos, 2, "Corpo", _textoCorpo);
            coluna3.Children.Add(tamanhos);
            _linhasDoEixo = Opcao("Linhas do eixo", preferencias.LinhasDoEixo);
            _listrarLinhas = Opcao("Listrar linhas", preferencias.ListrarLinhas);
            _exibirTitulo = Opcao("Exibir título", preferencias.ExibirTitulo);
            _exibirCabecalhos = Opcao("Exibir cabeçalhos", preferencias.ExibirCabecalhos);
            var textos = new WrapPanel { Margin = new Thickness(0, 12, 0, 0) };
            foreach (var opcao in new[] { _linhasDoEixo, _listrarLinhas, _exibirTitulo, _exibirCabecalhos })
            {
                opcao.Margin = new Thickness(0, 3, 18, 3);
                textos.Children.Add(opcao);
            }
            coluna3.Children.Add(textos);

            _usarModelo = new CheckBox
            {
                IsChecked = preferencias.UsarModelo,
                Margin = new Thickness(0, 14, 0, 0),
                Content = Descrito("Usar o modelo de vista \"TORVOVIK - Tabelas\"",
                    "Guarda esta aparência num modelo aplicado a todas as tabelas. Ele controla só a aparência: campos, filtros e classificação continuam de cada tabela.")
            };
            coluna3.Children.Add(_usarModelo);
            coluna3.Children.Add(Texto("A API do Revit não alcança \"Linha em branco antes dos dados\", \"Contorno\" e \"Eixos em cabeçalhos\". " +
                "Desmarque-os uma vez no modelo (Vista → Modelos de vista) e eles passam a valer para todas as tabelas; o plugin nunca desfaz esse ajuste.",
                "Secundario", new Thickness(26, 6, 0, 0)));

            // Runs only after `_seletor` and `_amostra` both exist, since `SeCampo` writes to
            // both. It paints the starting colour from the stored preference.
            SeCampo();

            var linhas = new Grid();
            linhas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.05, GridUnitType.Star) });
            linhas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) });
            linhas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.05, GridUnitType.Star) });
            coluna1.Margin = new Thickness(0, 0, 24, 0);
            coluna2.Margin = new Thickness(0, 0, 24, 0);
            Grid.SetColumn(coluna1, 0);
            Grid.SetColumn(coluna2, 1);
            Grid.SetColumn(coluna3, 2);
            linhas.Children.Add(coluna1);
            linhas.Children.Add(coluna2);
            linhas.Children.Add(coluna3);

            _erro = Erro();

            var criar = Botao("Criar tabelas", true);
            // `Confirmar` closes the window only when validation passes. Otherwise it leaves it
            // open with a message in `_erro`. The cancel button uses `IsCancel`, so Esc also
            // closes the dialog without a true result.
            criar.Click += (_, _) => Confirmar();
            var cancelar = Botao("Cancelar");
            cancelar.IsCancel = true;

            var painel = new StackPanel();
            painel.Children.Add(linhas);
            MontarConteudo(painel, Linha(HorizontalAlignment.Right, new Thickness(0, 18, 0, 0), criar, cancelar), _erro);
        }

        /// <summary>Nome amigável: tira o prefixo "TABELA DE " e deixa só a primeira letra maiúscula.</summary>
        private static string Legivel(string nome)
        {
            // Ten is the length of "TABELA DE ". Example: "TABELA DE PORTAS NOVAS" becomes "PORTAS
            // NOVAS", then "portas novas", then "Portas novas". The pt-BR culture governs case for
            // accented letters.
            var sem = nome.StartsWith("TABELA DE ", StringComparison.OrdinalIgnoreCase) ? nome[10..] : nome;
            var minusculo = sem.ToLower(System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
            return char.ToUpper(minusculo[0], CultureInfo.GetCultureInfo("pt-BR")) + minusculo[1..];
        }

        private static void Resumir(CheckBox cabeca, List<CheckBox> doGrupo)
        {
            // All checked gives true, none gives false, and a mix gives null, which WPF shows as
            // the indeterminate mark. For example, 2 of 3 checked gives null.
            var marcadas = doGrupo.Count(c => c.IsChecked == true);
            cabeca.IsChecked = marcadas == doGrupo.Count ? true : (marcadas == 0 ? false : null);
        }

        /// <summary>Atualiza a amostra e o seletor a partir do código já digitado.</summary>
        private void SeCampo()
        {
            // Returns when the text was just written by `SeSeletor`. Invalid text clears the
            // sample to transparent but leaves the selector on its last valid colour.
            if (_sincronizando) return;
            var valido = Hex.IsMatch(_cor.Text.Trim());
            _amostra.Background = valido ? Pincel(Normalizar(_cor.Text)) : Brushes.Transparent;
            if (!valido) return;
            _sincronizando = true;
            // `Normalizar` adds the '#' that `ColorConverter` needs to read a hex colour. The flag
            // is up while `Cor` is set, so a `CorMudou` raised from here stops in `SeSeletor`
            // instead of rewriting the text.
            _seletor.Cor = (Color)ColorConverter.ConvertFromString(Normalizar(_cor.Text));
            _sincronizando = false;
        }

        /// <summary>Caminho inverso: atualiza o campo e a amostra a partir do seletor.</summary>
        private void SeSeletor(Color cor)
        {
            if (_sincronizando) return;
            _sincronizando = true;
            // Always uppercase with two digits per channel: R=139, G=124, B=246 gives "#8B7CF6".
            // The resulting `TextChanged` reaches `SeCampo` while the flag is up, so the sample is
            // painted here directly.
            _cor.Text = $"#{cor.R:X2}{cor.G:X2}{cor.B:X2}";
            _amostra.Background = new SolidColorBrush(cor);
            _sincronizando = false;
        }

        /// <summary>Mostra a cor sob o cursor na amostra e só troca o código ao escolher o ponto.</summary>
        private void Capturar()
        {
            // While the eyedropper is open, only the sample previews the colour under the cursor.
            // The hex text is replaced only when a point is chosen; otherwise the earlier text is
            // put back.
            var anterior = _cor.Text;
            var lupa = new ContaGotas();
            lupa.CorSobOCursor += cor => _amostra.Background = new SolidColorBrush(cor);
            lupa.ShowDialog();
            if (lupa.Escolhida is { } escolhida)
            {
                _cor.Text = $"#{escolhida.R:X2}{escolhida.G:X2}{escolhida.B:X2}";
            }
            else
            {
                _cor.Text = anterior;
            }
            // Restoring identical text raises no `TextChanged`, yet the sample may still show the
            // last previewed colour. This call repaints it from the text.
            SeCampo();
        }

        private static ComboBox Tamanho(double atual)
        {
            var combo = new ComboBox();
            // The shown text uses the pt-BR format "0.#", so 2.5 appears as "2,5" and 3.0 as "3".
            // Values are never parsed back from this text.
            foreach (var tamanho in Tamanhos) combo.Items.Add(tamanho.ToString("0.#", CultureInfo.GetCultureInfo("pt-BR")));
            // Matches with a 0.01 tolerance to absorb floating-point noise. A stored 2.5 selects
            // index 1; a stored 2.7 matches nothing and falls back to the index of 3.0, which is
            // 2.
            var indice = Array.FindIndex(Tamanhos, t => Math.Abs(t - atual) < 0.01);
            combo.SelectedIndex = indice >= 0 ? indice : Array.IndexOf(Tamanhos, 3.0);
            return combo;
        }

        /// <summary>
        /// Maps the selected index straight into `Tamanhos`. With no selection (-1) it returns 3.0.
        /// </summary>
        private static double LerTamanho(ComboBox combo) =>
            combo.SelectedIndex < 0 ? 3.0 : Tamanhos[combo.SelectedIndex];

        private void AdicionarNaGrade(Grid grade, int coluna, string rotulo, ComboBox combo)
        {
            // The first two columns get an 8-unit gap on the right; the last column ends flush.
            var caixa = new StackPanel { Margin = new Thickness(0, 0, coluna < 2 ? 8 : 0, 0) };
            caixa.Children.Add(Texto(rotulo, "Secundario", new Thickness(0, 0, 0, 3)));
            caixa.Children.Add(combo);
            Grid.SetColumn(caixa, coluna);
            grade.Children.Add(caixa);
        }

        private static CheckBox Opcao(string texto, bool marcada) =>
            new CheckBox { Content = texto, IsChecked = marcada };

        private void Confirmar()
        {
            // Checks run in order and each failure returns before any preference is written, so
            // `_preferencias` changes only on a full success. The properties assigned before a
            // failing check do keep their new values.
            TabelasSelecionadas = _tabelas.Where(t => t.Caixa.IsChecked == true).Select(t => t.Chave).ToHashSet();
            if (TabelasSelecionadas.Count == 0)
            {
                MostrarErro(_erro, "Marque pelo menos uma tabela.");
                return;
            }
            PorNivel = _porNivel.IsChecked == true;
            // Levels are reported by elevation. With the filter off, an empty list is assigned
            // even if boxes were ticked earlier.
            NiveisSelecionados = PorNivel ? _niveis.Where(n => n.Caixa.IsChecked == true).Select(n => n.Elevacao).ToList() : new List<long>();
            // Checked again here because the field can hold invalid text; `SeCampo` only blanks
            // the sample in that case.
            if (!Hex.IsMatch(_cor.Text.Trim()))
            {
                MostrarErro(_erro, "A cor deve estar no formato #RRGGBB, por exemplo #8B7CF6.");
                _cor.Focus();
                return;
            }
            // Stored trimmed and may be empty, in which case no prefix is used.
            Prefixo = _prefixo.Text.Trim();
            // Stored in one canonical form: " 8b7cf6 " becomes "#8B7CF6".
            CorCabecalho = Normalizar(_cor.Text);
            _preferencias.Prefixo = Prefixo;
            _preferencias.CorCabecalho = CorCabecalho;
            _preferencias.TextoTituloMm = LerTamanho(_textoTitulo);
            _preferencias.TextoCabecalhoMm = LerTamanho(_textoCabecalho);
            _preferencias.TextoCorpoMm = LerTamanho(_textoCorpo);
            _preferencias.LinhasDoEixo = _linhasDoEixo.IsChecked == true;
            _preferencias.ListrarLinhas = _listrarLinhas.IsChecked == true;
            _preferencias.ExibirTitulo = _exibirTitulo.IsChecked == true;
            _preferencias.ExibirCabecalhos = _exibirCabecalhos.IsChecked == true;
            _preferencias.UsarModelo = _usarModelo.IsChecked == true;
            // Setting `DialogResult` on a window shown with `ShowDialog` closes it and makes that
            // call return true.
            DialogResult = true;
        }

        private static string Normalizar(string texto) =>
            "#" + Hex.Match(texto.Trim()).Groups[1].Value.ToUpperInvariant();

        /// <summary>Pincel congelado a partir do código hex</summary>
        private static Brush Pincel(string hex)
        {
            // Freezing makes the brush immutable, so WPF need not track changes to it and it can
            // be shared.
            var pincel = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
            pincel.Freeze();
            return pincel;
        }

        public static (byte R, byte G, byte B) Componentes(string hex)
        {
            // Splits the six captured digits into three base-16 pairs. For example, "#1F4E79"
            // gives (31, 78, 121). The leading '#' is optional, as in the pattern.
            var valor = Hex.Match(hex).Groups[1].Value;
            return (Convert.ToByte(valor[..2], 16), Convert.ToByte(valor.Substring(2, 2), 16), Convert.ToByte(valor[4..], 16));
        }
    }
}
