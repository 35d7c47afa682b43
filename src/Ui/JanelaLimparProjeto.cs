/*
 * Lists unused groups as checkboxes, all checked at first, with the largest quantities on top.
 * Every check change recalculates the total shown below the list. Confirming flattens the ids of
 * the checked groups into Selecionados and closes the dialog, or shows the error line when no id
 * is collected.
 */
using System.Windows;
using System.Windows.Controls;

namespace TorvoVik.Ui;

/// <summary>Janela com os grupos sem uso: cada linha traz o nome, a quantidade e a checkbox.</summary>
/// <remarks>
/// Resultado em Selecionados, preenchido quando o usuário confirma com pelo menos um grupo marcado.
/// </remarks>
public class JanelaLimparProjeto : JanelaMelvevex
{
    private readonly TextBlock _total;
    private readonly TextBlock _erro;
    /// <summary>
    /// Pairs each group with its checkbox in display order; Atualizar and Confirmar read the
    /// checked state only from here.
    /// </summary>
    private readonly List<(GrupoSemUso Grupo, CheckBox Caixa)> _itens = new();

    public List<long> Selecionados { get; private set; } = new();

    public JanelaLimparProjeto(IReadOnlyList<GrupoSemUso> grupos)
    {
        Title = "Limpar Projeto";
        Width = 820;
        Height = 660;
        MinWidth = 720;
        MinHeight = 480;

        var painel = new StackPanel();
        foreach (var grupo in grupos.OrderByDescending(g => g.Quantidade))
        {
            var caixa = new CheckBox
            {
                Content = Descrito($"{grupo.Nome} — {grupo.Quantidade}",
                    string.Join(", ", grupo.Exemplos.Take(4)) + (grupo.Exemplos.Count > 4 ? "…" : string.Empty)),
                IsChecked = true,
                Margin = new Thickness(0, 4, 0, 4),
            };
            caixa.Checked += (_, _) => Atualizar();
            caixa.Unchecked += (_, _) => Atualizar();
            _itens.Add((grupo, caixa));
            painel.Children.Add(caixa);
        }

        if (_itens.Count == 0)
        {
            painel.Children.Add(Texto("Nada sem uso: o projeto já está limpo.", "Secundario"));
        }

        var marcarTodos = Botao("Marcar / desmarcar todas");
        marcarTodos.HorizontalAlignment = HorizontalAlignment.Left;
        marcarTodos.Margin = new Thickness(0, 8, 0, 8);
        marcarTodos.Click += (_, _) =>
        {
            // If any box is unchecked, the click checks them all; only when every box is already
            // checked does it clear them. With no groups, nothing happens.
            bool marcar = _itens.Any(i => i.Caixa.IsChecked != true);
            foreach (var item in _itens) item.Caixa.IsChecked = marcar;
        };

        var lista = new StackPanel();
        lista.Children.Add(Texto("Elementos sem uso no projeto", "Secao",
            new Thickness(0, 0, 0, 6)));
        lista.Children.Add(Texto(
            "São famílias, tipos, materiais e estilos que não estão em nenhum elemento do modelo. "
            + "Apagar reduz o tamanho do arquivo e limpa as listas. A ação pode ser desfeita com Ctrl+Z.",
            "Secundario", new Thickness(0, 0, 0, 10)));
        lista.Children.Add(marcarTodos);
        lista.Children.Add(Quadro(new ScrollViewer
        {
            Content = painel,
            Height = 380,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        }));

        _total = Texto(string.Empty, "Secao", new Thickness(0, 10, 0, 0));
        lista.Children.Add(_total);
        _erro = Erro();

        var apagar = Botao("Apagar selecionados", primario: true);
        apagar.Click += (_, _) => Confirmar();
        var fechar = Botao("Cancelar");
        fechar.IsCancel = true;

        MontarConteudo(lista, Linha(HorizontalAlignment.Right, new Thickness(0, 18, 0, 0),
            apagar, fechar), erro: _erro);
        // Needed because IsChecked was set before the handlers were attached, so no Checked event
        // ran, and _total only exists after the loop.
        Atualizar();
    }

    private void Atualizar()
    {
        // Example: checked groups with quantities 5 and 3 show 8; unchecked groups add nothing.
        int total = _itens.Where(i => i.Caixa.IsChecked == true).Sum(i => i.Grupo.Quantidade);
        _total.Text = $"Serão apagados {total} elemento(s).";
    }

    private void Confirmar()
    {
        _erro.Visibility = Visibility.Collapsed;
        // Replaced on every attempt, so an earlier failed click leaves nothing stale. Checked
        // groups whose Ids are empty still lead to the error below.
        Selecionados = _itens.Where(i => i.Caixa.IsChecked == true)
            .SelectMany(i => i.Grupo.Ids).ToList();
        if (Selecionados.Count == 0)
        {
            MostrarErro(_erro, "Marque pelo menos um grupo para apagar.");
            return;
        }

        // With ShowDialog, setting this closes the window and returns true.
        DialogResult = true;
    }
}
