/*
 * Builds a WPF dialog that gathers the options for placing views on new sheets: a default title
 * block, a distribution rule, a starting number, the usable-area measures and which unplaced views
 * to use. The constructor creates every control, pre-filled from the given preferences and
 * suggested number, and lays them out in two equal columns: options on the left and a filterable
 * checkbox list of views on the right. Nothing reaches the public properties until Confirmar
 * checks the fields in a fixed order. On the first failure it shows a message and returns;
 * otherwise it fills every property together and sets DialogResult to true, so callers should read
 * the properties only after a true result.
 */
using System.Windows;
using System.Windows.Controls;
using TorvoVik.Modelo;

namespace TorvoVik.Ui;

/// <summary>Diálogo "Criar Pranchas": carimbo padrão, regra de distribuição, numeração, área útil e vistas.</summary>
public class JanelaCriarPranchas : JanelaMelvevex
{
    /// <summary>
    /// Kept so Confirmar can map the combo's SelectedIndex back to the id and name pair, since the
    /// combo lists the names in this same order.
    /// </summary>
    private readonly IReadOnlyList<(long IdTipo, string Nome)> _carimbos;
    /// <summary>
    /// One entry per view, in input order; Busca joins name and detail with a space so the filter
    /// can match either.
    /// </summary>
    private readonly List<(long Id, string Busca, CheckBox Caixa)> _vistas = new();
    private readonly ComboBox _carimbo;
    private readonly RadioButton _porNivel;
    private readonly TextBox _numero;
    private readonly TextBox _margem;
    private readonly ComboBox _posicao;
    private readonly TextBox _tamanho;
    private readonly TextBlock _erro;

    /// <summary>
    /// The output properties keep these defaults until a call to Confirmar succeeds.
    /// </summary>
    public string CarimboNome { get; private set; } = string.Empty;
    public long CarimboId { get; private set; }
    public bool PorNivel { get; private set; }
    public NumeracaoPranchas Numeracao { get; private set; } = new("", 1, 1);
    public double MargemMm { get; private set; }
    public string PosicaoCarimbo { get; private set; } = "À direita";
    public double TamanhoCarimboMm { get; private set; }
    public HashSet<long> VistasSelecionadas { get; private set; } = new();

    public JanelaCriarPranchas(IReadOnlyList<(long IdTipo, string Nome)> carimbos,
        IReadOnlyList<(long IdVista, string Nome, string Detalhe)> vistas,
        string numeroSugerido, PreferenciasPranchas preferencias)
    {
        _carimbos = carimbos;

        Title = "Criar Pranchas";
        Width = 900;
        SizeToContent = SizeToContent.Height;
        ResizeMode = ResizeMode.NoResize;

        StackPanel opcoes = new() { Margin = new Thickness(0, 0, 22, 0) };

        opcoes.Children.Add(Texto("Prancha padrão", "Secao", new Thickness(0, 0, 0, 8)));
        _carimbo = new ComboBox { ItemsSource = carimbos.Select(c => c.Nome).ToList() };
        // FindIndex compares names exactly, so with duplicate names the first one wins; a
        // preference that matches no name falls back to index 0.
        int indiceCarimbo = carimbos.ToList().FindIndex(c => c.Nome == preferencias.Carimbo);
        _carimbo.SelectedIndex = indiceCarimbo >= 0 ? indiceCarimbo : 0;
        opcoes.Children.Add(_carimbo);
        opcoes.Children.Add(Texto("Família e tipo de carimbo usados em todas as pranchas criadas.", "Secundario",
            new Thickness(0, 6, 0, 0)));

        opcoes.Children.Add(Texto("Distribuição", "Secao", new Thickness(0, 20, 0, 10)));
        // Both radio buttons share a group name, so checking one clears the other; only this one
        // is read later to decide PorNivel.
        _porNivel = new RadioButton { GroupName = "distribuicao", IsChecked = preferencias.PorNivel,
            Margin = new Thickness(0, 0, 0, 10),
            Content = Descrito("Por nível", "Pranchas em sequência do nível mais baixo para o mais alto; cada nível começa em prancha nova. Vistas sem nível (cortes, elevações, 3D) ficam por último.") };
        RadioButton porAlfabetica = new()
        {
            GroupName = "distribuicao",
            IsChecked = !preferencias.PorNivel,
            Content = Descrito("Por ordem alfabética", "Preenche as pranchas em sequência pelo nome das vistas."),
        };
        opcoes.Children.Add(_porNivel);
        opcoes.Children.Add(porAlfabetica);

        opcoes.Children.Add(Texto("Numeração", "Secao", new Thickness(0, 20, 0, 8)));
        opcoes.Children.Add(Texto("Começar no número", "Rotulo"));
        _numero = new TextBox { Text = numeroSugerido, Width = 110, HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
        opcoes.Children.Add(_numero);
        opcoes.Children.Add(Texto("Segue a sequência a partir deste número, mantendo prefixo e zeros (ex.: A23, A24…). "
            + "Nome da prancha: \"Prancha\" com o mesmo número em sequência (Prancha 1, Prancha 2…).",
            "Secundario", new Thickness(0, 6, 0, 0)));

        opcoes.Children.Add(Texto("Área útil da prancha", "Secao", new Thickness(0, 20, 0, 8)));
        // Formatting uses the current culture, so 2.5 shows as "2,5" under a comma-decimal
        // culture; LerMedida turns the comma back into a dot when reading.
        _margem = new TextBox { Text = Formatar(preferencias.MargemMm) };
        _posicao = new ComboBox { ItemsSource = PosicoesCarimbo.Todas };
        // A saved position not found in PosicoesCarimbo.Todas falls back to "À direita".
        _posicao.SelectedItem = PosicoesCarimbo.Todas.Contains(preferencias.PosicaoCarimbo)
            ? preferencias.PosicaoCarimbo : "À direita";
        _tamanho = new TextBox { Text = Formatar(preferencias.TamanhoCarimboMm) };
        // The size box is disabled only while "Sem reserva" is selected; the next line applies the
        // same rule to the initial selection, because the handler runs only on later changes.
        _posicao.SelectionChanged += (_, _) => _tamanho.IsEnabled = _posicao.SelectedItem as string != "Sem reserva";
        _tamanho.IsEnabled = _posicao.SelectedItem as string != "Sem reserva";

        Grid medidas = new();
        medidas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });
        medidas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) });
        medidas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) });
        AdicionarCampo(medidas, 0, "Margem (mm)", _margem);
        AdicionarCampo(medidas, 1, "Carimbo", _posicao);
        AdicionarCampo(medidas, 2, "Largura/altura (mm)", _tamanho);
        opcoes.Children.Add(medidas);
        opcoes.Children.Add(Texto("Faixa reservada para o carimbo, onde nenhuma vista é colocada.", "Secundario",
            new Thickness(0, 6, 0, 0)));

        // Vistas fora de pranchas
        StackPanel vistasPainel = new();
        // The count covers every view passed in, not just the rows the filter shows.
        vistasPainel.Children.Add(Texto($"Vistas fora de pranchas ({vistas.Count})", "Secao", new Thickness(0, 0, 0, 8)));
        vistasPainel.Children.Add(Texto("Filtrar", "Rotulo"));
        TextBox filtro = new();
        vistasPainel.Children.Add(filtro);

        StackPanel linhas = new();
        foreach ((long id, string nome, string detalhe) in vistas)
        {
            CheckBox caixa = new()
            {
                Content = Descrito(nome, detalhe),
                IsChecked = true,
                Margin = new Thickness(0, 4, 0, 4),
            };
            _vistas.Add((id, $"{nome} {detalhe}", caixa));
            linhas.Children.Add(caixa);
        }

        filtro.TextChanged += (_, _) =>
        {
            // Blank text after trimming shows every row; otherwise a row stays visible if its
            // Busca contains the text, ignoring case under the current culture, e.g. "corte"
            // matches "Corte A Térreo".
            string texto = filtro.Text.Trim();
            foreach ((_, string busca, CheckBox caixa) in _vistas)
            {
                caixa.Visibility = texto.Length == 0
                    || busca.Contains(texto, StringComparison.CurrentCultureIgnoreCase)
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        };

        Button marcar = Botao("Marcar / desmarcar visíveis", false);
        marcar.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        marcar.Margin = new Thickness(0, 10, 0, 8);
        marcar.Click += (_, _) =>
        {
            // Acts only on rows the filter leaves visible. If any visible row is not checked, all
            // visible rows become checked; only when every visible row is already checked are they
            // all cleared. Hidden rows keep their state.
            List<(long Id, string Busca, CheckBox Caixa)> visiveis = _vistas.Where(v => v.Caixa.Visibility == Visibility.Visible).ToList();
            bool todasMarcadas = visiveis.Any(v => v.Caixa.IsChecked != true);
            foreach ((_, _, CheckBox caixa) in visiveis)
            {
                caixa.IsChecked = todasMarcadas;
            }
        };
        vistasPainel.Children.Add(marcar);
        vistasPainel.Children.Add(Quadro(new ScrollViewer { Content = linhas, Height = 360,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto }));

        // Montagem
        Grid grade = new();
        grade.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grade.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        Grid.SetColumn(opcoes, 0);
        Grid.SetColumn(vistasPainel, 1);
        grade.Children.Add(opcoes);
        grade.Children.Add(vistasPainel);

        _erro = Erro();
        Button criar = Botao("Criar pranchas", true);
        criar.Click += (_, _) => Confirmar();
        Button cancelar = Botao("Cancelar", false);
        // IsCancel lets Escape trigger this button, which closes the dialog without a true result.
        cancelar.IsCancel = true;

        StackPanel corpo = new();
        corpo.Children.Add(grade);
        MontarConteudo(corpo, Linha(System.Windows.HorizontalAlignment.Right, new Thickness(0, 18, 0, 0), criar, cancelar), _erro);
    }

    private void Confirmar()
    {
        if (_carimbo.SelectedIndex < 0)
        {
            MostrarErro(_erro, "Escolha a prancha padrão.");
            return;
        }

        // Hidden rows count too: a view checked earlier and then filtered out is still selected.
        HashSet<long> marcadas = _vistas.Where(v => v.Caixa.IsChecked == true).Select(v => v.Id).ToHashSet();
        if (marcadas.Count == 0)
        {
            MostrarErro(_erro, "Marque pelo menos uma vista.");
            return;
        }

        // On rejection the message explains the accepted form, and focus moves to the box so it
        // can be corrected.
        if (!NumeracaoPranchas.TentarLer(_numero.Text, out NumeracaoPranchas numeracao))
        {
            MostrarErro(_erro, "A numeração deve terminar em número, como 1, 01 ou A01, sem \\ : { } [ ] | ; < > ? ` ~.");
            _numero.Focus();
            return;
        }

        if (!LerMedida(_margem.Text, out double margem))
        {
            MostrarErro(_erro, "A margem deve ser um número em milímetros.");
            _margem.Focus();
            return;
        }

        // A null selection is treated as "Sem reserva", which skips reading the size and leaves
        // tamanho at 0.
        string posicao = _posicao.SelectedItem as string ?? "Sem reserva";
        double tamanho = 0;
        if (posicao != "Sem reserva" && !LerMedida(_tamanho.Text, out tamanho))
        {
            MostrarErro(_erro, "A faixa do carimbo deve ser um número em milímetros.");
            _tamanho.Focus();
            return;
        }

        (CarimboId, CarimboNome) = _carimbos[_carimbo.SelectedIndex];
        PorNivel = _porNivel.IsChecked == true;
        Numeracao = numeracao;
        MargemMm = margem;
        PosicaoCarimbo = posicao;
        TamanhoCarimboMm = tamanho;
        VistasSelecionadas = marcadas;
        DialogResult = true;
    }

    private void AdicionarCampo(Grid grade, int coluna, string rotulo, System.Windows.Controls.Control campo)
    {
        // Columns 0 and 1 get a right gap of 10, so the last field sits flush with the grid edge.
        StackPanel painel = new() { Margin = new Thickness(0, 0, coluna < 2 ? 10 : 0, 0) };
        painel.Children.Add(Texto(rotulo, "Rotulo"));
        painel.Children.Add(campo);
        Grid.SetColumn(painel, coluna);
        grade.Children.Add(painel);
    }

    /// <summary>
    /// Trims the text, swaps a comma for a dot, then parses with the invariant culture: "12,5"
    /// gives 12.5. NumberStyles.Float accepts a sign and an exponent but no thousands separator, so
    /// "1.234,5" fails. Negative results such as "-3" are rejected by the final check.
    /// </summary>
    private static bool LerMedida(string texto, out double valor)
    {
        return double.TryParse(texto.Trim().Replace(',', '.'), System.Globalization.NumberStyles.Float,
                   System.Globalization.CultureInfo.InvariantCulture, out valor) && valor >= 0;
    }

    /// <summary>
    /// Shows at most two decimals and no trailing zeros: 10 gives "10", and 2.5 gives "2,5" under a
    /// comma-decimal culture.
    /// </summary>
    private static string Formatar(double valor) => valor.ToString("0.##", System.Globalization.CultureInfo.CurrentCulture);
}
