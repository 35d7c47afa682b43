/*
 * Builds a WPF dialog where the user checks view types, levels and scope boxes in three equal
 * columns, each column a checkbox list built from the given data in its order. Confirmar turns the
 * checked boxes into results: types as positions in the types list, levels and boxes as their ids.
 * It requires at least one type, plus at least one level when any chosen type is not 3D. On
 * success it sets DialogResult to true.
 */
using System.Windows;
using System.Windows.Controls;

namespace TorvoVik.Ui;

/// <summary>Diálogo "Criar Vistas": tipos de vista, níveis e caixas de escopo.</summary>
public class JanelaCriarVistas : JanelaMelvevex
{
    /// <summary>
    /// Kept so Confirmar can look up Usa3D for each selected type index.
    /// </summary>
    private readonly IReadOnlyList<(string Nome, string Aviso, bool Usa3D)> _dadosTipos;
    private readonly IReadOnlyList<(long IdVista, string Nome)> _dadosNiveis;
    private readonly IReadOnlyList<(long IdVista, string Nome)> _dadosCaixas;
    /// <summary>
    /// Each checkbox list matches its data list position for position, and Indices relies on that
    /// alignment.
    /// </summary>
    private readonly List<CheckBox> _tipos = new();
    private readonly List<CheckBox> _niveis = new();
    private readonly List<CheckBox> _caixas = new();
    private readonly TextBlock _erro;

    /// <summary>
    /// Holds positions in the types list, not ids.
    /// </summary>
    public List<int> TiposSelecionados { get; private set; } = new();
    public List<long> NiveisSelecionados { get; private set; } = new();
    public List<long> CaixasSelecionadas { get; private set; } = new();

    public JanelaCriarVistas(IReadOnlyList<(string Nome, string Aviso, bool Usa3D)> tipos,
        IReadOnlyList<(long IdVista, string Nome)> niveis,
        IReadOnlyList<(long IdVista, string Nome)> caixas)
    {
        _dadosTipos = tipos;
        _dadosNiveis = niveis;
        _dadosCaixas = caixas;

        Title = "Criar Vistas";
        Width = 920;
        SizeToContent = SizeToContent.Height;
        ResizeMode = ResizeMode.NoResize;

        Grid grade = new();
        for (int i = 0; i < 3; i++)
        {
            grade.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }

        // The types column passes null for the empty message, so an empty types list shows no
        // placeholder text.
        AdicionarColuna(grade, 0, "Quais vistas?", null, tipos.Select(t => (object)Descrito(t.Nome, t.Aviso)), _tipos);
        AdicionarColuna(grade, 1, "De quais níveis?", "Nenhum nível no projeto.", niveis.Select(n => (object)n.Nome), _niveis);
        AdicionarColuna(grade, 2, "Caixas de escopo (opcional)", "Nenhuma caixa de escopo neste projeto.", caixas.Select(c => (object)c.Nome), _caixas);

        _erro = Erro();
        Button criar = Botao("Criar", true);
        criar.Click += (_, _) => Confirmar();
        Button cancelar = Botao("Cancelar", false);
        cancelar.IsCancel = true;

        StackPanel corpo = new();
        corpo.Children.Add(grade);
        corpo.Children.Add(Texto("Cada tipo é criado para cada nível marcado. Com caixas marcadas, os tipos que têm "
            + "{CAIXA} no nome também se repetem por caixa, já recortados. Vistas 3D não usam nível. "
            + "Vistas com nome já existente são puladas.", "Secundario", new Thickness(0, 16, 0, 0)));
        MontarConteudo(corpo, Linha(System.Windows.HorizontalAlignment.Right, new Thickness(0, 16, 0, 0), criar, cancelar), _erro);
    }

    private void Confirmar()
    {
        // The results are assigned before validation, so after a failed attempt they hold that
        // attempt's choices even though DialogResult stays unset.
        TiposSelecionados = Indices(_tipos).ToList();
        NiveisSelecionados = Indices(_niveis).Select(i => _dadosNiveis[i].IdVista).ToList();
        CaixasSelecionadas = Indices(_caixas).Select(i => _dadosCaixas[i].IdVista).ToList();

        // Levels are required only when a non-3D type is chosen: only 3D types with no levels
        // passes, while one plan type with no levels fails. The type check comes first.
        bool algumPlanta = TiposSelecionados.Any(i => !_dadosTipos[i].Usa3D);
        string? aviso = TiposSelecionados.Count == 0 ? "Marque pelo menos um tipo de vista."
            : algumPlanta && NiveisSelecionados.Count == 0 ? "Marque pelo menos um nível para as plantas."
            : null;
        if (aviso != null)
        {
            MostrarErro(_erro, aviso);
            return;
        }

        DialogResult = true;
    }

    /// <summary>
    /// Pairs each box with its position and keeps only boxes whose IsChecked is true, so unchecked
    /// and indeterminate boxes are both left out; positions come out in ascending order.
    /// </summary>
    private static IEnumerable<int> Indices(List<CheckBox> caixas) =>
        caixas.Select((c, i) => (c, i)).Where(x => x.c.IsChecked == true).Select(x => x.i);

    private void AdicionarColuna(Grid grade, int coluna, string titulo, string? mensagemVazia,
        IEnumerable<object> itens, List<CheckBox> destino)
    {
        StackPanel lista = new();
        foreach (object item in itens)
        {
            CheckBox caixa = new() { Content = item, Margin = new Thickness(0, 4, 0, 4) };
            destino.Add(caixa);
            lista.Children.Add(caixa);
        }

        // The placeholder appears only when the column has no rows and a message was supplied.
        if (destino.Count == 0 && mensagemVazia != null)
        {
            lista.Children.Add(Texto(mensagemVazia, "Secundario"));
        }

        Button marcarTodos = Botao("Marcar / desmarcar todos", false);
        marcarTodos.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        marcarTodos.Margin = new Thickness(0, 8, 0, 8);
        // Disabled when the column has no rows.
        marcarTodos.IsEnabled = destino.Count > 0;
        marcarTodos.Click += (_, _) =>
        {
            // If any box in the column is not checked, every box becomes checked; only when all
            // are already checked are they all cleared.
            bool todosMarcados = destino.Any(c => c.IsChecked != true);
            foreach (CheckBox caixa in destino)
            {
                caixa.IsChecked = todosMarcados;
            }
        };

        // Columns 0 and 1 get a right gap of 14, so the last column sits flush.
        StackPanel coluna2 = new() { Margin = new Thickness(0, 0, coluna < 2 ? 14 : 0, 0) };
        coluna2.Children.Add(Texto(titulo, "Secao"));
        coluna2.Children.Add(marcarTodos);
        coluna2.Children.Add(Quadro(new ScrollViewer { Content = lista, Height = 300,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto }));

        Grid.SetColumn(coluna2, coluna);
        grade.Children.Add(coluna2);
    }
}
