/*
 * Builds a dialog that lists families to extract, each with a checkbox (checked by default) and a
 * category picker that can switch to a free-text box for a new category. Each row's controls are
 * kept in _linhas. When Extrair is clicked, Confirmar reads those rows, validates them, stores
 * pairs of family id and trimmed category in Escolhidas, and closes with DialogResult true.
 * Cancelar closes with false and leaves Escolhidas as its initial empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TorvoVik.Ui;

/// <summary>Escolher quais famílias extrair e em qual categoria da biblioteca cada uma entra.</summary>
public class JanelaExtrairFamilias : JanelaMelvevex
{
    /// <summary>
    /// Sentinel item appended to every combo; the selection handler and the final list both compare
    /// against this exact string.
    /// </summary>
    private const string Nova = "Nova categoria…";
    private readonly TextBlock _erro;
    /// <summary>
    /// One entry per family, in input order, holding the controls Confirmar reads back.
    /// </summary>
    private readonly List<(long Id, CheckBox Marca, ComboBox Categoria, TextBox Digitada)> _linhas = new();

    /// <summary>Categoria escolhida pra cada família marcada — id (Id) e nome da categoria.</summary>
    public List<(long Id, string Categoria)> Escolhidas { get; private set; } = new();

    public JanelaExtrairFamilias(IReadOnlyList<FamiliaParaExtrair> familias, IReadOnlyList<string> categorias, string pasta)
    {
        Title = "Extrair Famílias";
        Width = 720;
        // Height grows 62 per family and is capped at 680: 3 families give 260 + 186 = 446, while
        // 7 give 694, which is capped to 680.
        Height = Math.Min(260 + familias.Count * 62, 680);
        MinWidth = 600;
        MinHeight = 320;

        var stack = new StackPanel();
        foreach (var f in familias)
        {
            var marca = new CheckBox
            {
                IsChecked = true,
                VerticalAlignment = VerticalAlignment.Center,
                Content = Descrito(f.Nome, f.JaExiste ? "Já está na biblioteca: o arquivo será atualizado." : "Nova na biblioteca.")
            };
            // The family's current category is added so it is always an option, then duplicates
            // differing only in case are removed and the list is sorted.
            var opcoes = categorias.Append(f.Categoria).Distinct(StringComparer.CurrentCultureIgnoreCase)
                                   .OrderBy(c => c, StringComparer.CurrentCultureIgnoreCase).ToList();
            // Nova is appended after sorting, so it stays last. First finds a case-insensitive
            // match for the family's category, because that category was added to opcoes above.
            var categoria = new ComboBox { ItemsSource = opcoes.Append(Nova).ToList(), SelectedItem = opcoes.First(o => string.Equals(o, f.Categoria, StringComparison.CurrentCultureIgnoreCase)), Width = 230, VerticalAlignment = VerticalAlignment.Center };
            var digitada = new TextBox { Width = 230, VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Collapsed };
            // Choosing Nova hides the combo and shows the text box in the same cell. Nothing
            // switches it back, so Confirmar then reads the typed text.
            categoria.SelectionChanged += (_, _) =>
            {
                if (categoria.SelectedItem as string != Nova) return;
                categoria.Visibility = Visibility.Collapsed;
                digitada.Visibility = Visibility.Visible;
                digitada.Focus();
            };

            var linha = new Grid { Margin = new Thickness(0, 6, 0, 6) };
            linha.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
            linha.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
            Grid.SetColumn(marca, 0);
            Grid.SetColumn(categoria, 1);
            // The combo and text box share column 1; only one of them is visible at a time.
            Grid.SetColumn(digitada, 1);
            linha.Children.Add(marca);
            linha.Children.Add(categoria);
            linha.Children.Add(digitada);
            _linhas.Add((f.Id, marca, categoria, digitada));
            stack.Children.Add(linha);
        }

        var cabec = new Grid { Margin = new Thickness(0, 0, 0, 6) };
        cabec.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
        cabec.ColumnDefinitions.Add(new() { Width = new GridLength(246) });
        var titulo = Texto($"Famílias selecionadas ({familias.Count})", "Secao");
        var tituloCategoria = Texto("Categoria na biblioteca", "Rotulo");
        Grid.SetColumn(tituloCategoria, 1);
        cabec.Children.Add(titulo);
        cabec.Children.Add(tituloCategoria);

        var conteudo = new StackPanel();
        conteudo.Children.Add(cabec);
        conteudo.Children.Add(Quadro(stack));
        conteudo.Children.Add(Texto("A categoria vira a subpasta da família. Escolha uma da lista, ou \"Nova categoria…\" para criar outra.", "Secundario", new Thickness(0, 10, 0, 0)));
        conteudo.Children.Add(Texto($"Biblioteca: {pasta}", "Secundario", new Thickness(0, 4, 0, 0)));

        _erro = Erro();
        var extrair = Botao("Extrair", primario: true);
        extrair.Click += (_, _) => Confirmar();
        var cancelar = Botao("Cancelar");
        cancelar.Click += (_, _) => DialogResult = false;

        MontarConteudo(conteudo, Linha(HorizontalAlignment.Right, new Thickness(0, 18, 0, 0), extrair, cancelar), _erro);
    }

    private void Confirmar()
    {
        // Clears any message left by an earlier failed attempt.
        _erro.Visibility = Visibility.Collapsed;
        var feitas = new List<(long, string)>();
        foreach (var (id, marca, caixa, digitada) in _linhas)
        {
            if (marca.IsChecked != true) continue;
            // The visible control decides the source. Trimming turns a typed "  " into an empty
            // string, which is rejected below.
            var categoria = (digitada.Visibility == Visibility.Visible ? digitada.Text : caixa.SelectedItem as string ?? "").Trim();
            if (categoria.Length == 0)
            {
                // Stops at the first blank category, so nothing is published until every checked
                // row is valid.
                MostrarErro(_erro, "Digite o nome da categoria nova.");
                digitada.Focus();
                return;
            }
            feitas.Add((id, categoria));
        }
        if (feitas.Count == 0)
        {
            MostrarErro(_erro, "Marque pelo menos uma família.");
            return;
        }
        // Escolhidas is replaced only on success; setting DialogResult then closes the dialog.
        Escolhidas = feitas;
        DialogResult = true;
    }
}
