/*
 * Builds a two-column publishing dialog. The left column lists every available sheet as a
 * checkbox, and the right column holds the destination folder, file-name pattern, formats, PDF
 * colour, merged-PDF option and DWG export setup, all seeded from saved preferences. The caller
 * shows the dialog and reads the choices through the public properties once DialogResult is true.
 * Most properties read the controls live. Selecionadas is the exception: it is filled only when
 * Confirmar runs. Confirmar checks the choices in a fixed order and sets DialogResult only when
 * every check passes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TorvoVik.Modelo;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using Grid = System.Windows.Controls.Grid;
using ScrollViewer = System.Windows.Controls.ScrollViewer;
using TextBox = System.Windows.Controls.TextBox;

namespace TorvoVik.Ui
{
    /// <summary>
    /// Janela de "Publicar Pranchas": escolhe quais pranchas sai e em que formato. Não grava nada
    /// por conta própria; devolve tudo via <see cref="DialogResult"/> e as propriedades abaixo.
    /// </summary>
    public class JanelaPublicarPranchas : JanelaMelvevex
    {
        private readonly IReadOnlyList<PranchaDisponivel> _pranchas;
        /// <summary>
        /// Pairs each sheet id with its checkbox in display order. Both the toggle-all button and
        /// Confirmar read this list, so it is the only link between a checkbox and its sheet.
        /// </summary>
        private readonly List<(long Id, CheckBox Caixa)> _itens = new();
        private readonly TextBlock _pasta;
        private readonly TextBox _padrao;
        private readonly CheckBox _pdf, _dwg, _pdfUnico;
        private readonly TextBox _nomeUnico;
        private readonly ComboBox _cor, _configuracaoDwg;
        private readonly CheckBox _subpastas;
        private readonly TextBlock _erro;

        /// <summary>Ids das pranchas marcadas, na ordem da tela.</summary>
        public List<long> Selecionadas { get; private set; } = new();
        /// <summary>
        /// Empty means no folder has been chosen. It starts from the saved preference only if that
        /// folder still exists, and EscolherPasta replaces it.
        /// </summary>
        public string Pasta { get; private set; } = string.Empty;
        public string PadraoNome => _padrao.Text.Trim();
        public bool ExportarPdf => _pdf.IsChecked == true;
        public bool ExportarDwg => _dwg.IsChecked == true;
        public bool PdfUnico => _pdfUnico.IsChecked == true;
        public string NomeDoPdfUnico => _nomeUnico.Text.Trim();
        /// <summary>
        /// The combo is filled from CoresDePublicacao.Todas and a valid index is always selected,
        /// so this returns one of those entries as a string.
        /// </summary>
        public string Cor => (string)_cor.SelectedItem;

        /// <summary>Nome da configuração de exportação DWG, ou <c>null</c> para a padrão do Revit.</summary>
        public string ConfiguracaoDwg => _configuracaoDwg.SelectedIndex <= 0 ? null : (string)_configuracaoDwg.SelectedItem;
        public bool Subpastas => _subpastas.IsChecked == true;

        public JanelaPublicarPranchas(IReadOnlyList<PranchaDisponivel> pranchas, IReadOnlyList<string> configuracoesDwg,
            PreferenciasPublicacao preferencias)
        {
            _pranchas = pranchas;
            Title = "Publicar Pranchas";
            Width = 900;
            Height = 720;
            MinWidth = 820;
            MinHeight = 540;

            var lista = new StackPanel();
            foreach (var prancha in pranchas)
            {
                // Every sheet starts checked, so publishing everything takes no extra clicks.
                var caixa = new CheckBox
                {
                    Content = prancha.Numero + " — " + prancha.Nome,
                    IsChecked = true,
                    Margin = new Thickness(0, 4, 0, 4)
                };
                _itens.Add((prancha.Id, caixa));
                lista.Children.Add(caixa);
            }

            // The list is empty only when there are no sheets, so this message appears only in
            // that case.
            if (_itens.Count == 0)
                lista.Children.Add(Texto("O projeto não tem pranchas.", "Secundario"));

            var marcarTodas = Botao("Marcar / desmarcar todas", false);
            marcarTodas.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            marcarTodas.Margin = new Thickness(0, 8, 0, 8);
            marcarTodas.Click += (_, _) =>
            {
                // Checks all boxes if any one is unchecked, and unchecks all only when every box
                // is already checked. For example, with 3 of 5 checked, one click checks all 5 and
                // the next click clears all 5. With no sheets, the loop does nothing.
                var marcar = _itens.Any(i => i.Caixa.IsChecked != true);
                foreach (var item in _itens) item.Caixa.IsChecked = marcar;
            };

            var pranchasColuna = new StackPanel { Margin = new Thickness(0, 0, 22, 0) };
            pranchasColuna.Children.Add(Texto($"Pranchas do projeto ({pranchas.Count})", "Secao"));
            pranchasColuna.Children.Add(marcarTodas);
            pranchasColuna.Children.Add(Quadro(new ScrollViewer
            {
                Content = lista,
                Height = 380,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            }));

            var destinoColuna = new StackPanel();
            destinoColuna.Children.Add(Texto("Destino", "Secao", new Thickness(0, 0, 0, 8)));

            var escolher = Botao("Escolher pasta…", false);
            escolher.Margin = new Thickness(0);
            escolher.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            escolher.Click += (_, _) => EscolherPasta();
            destinoColuna.Children.Add(escolher);

            // A saved folder that no longer exists falls back to empty, which forces the user to
            // pick one before Confirmar passes.
            Pasta = Directory.Exists(preferencias.Pasta) ? preferencias.Pasta : string.Empty;
            _pasta = Texto(Pasta.Length > 0 ? Pasta : "Nenhuma pasta escolhida.", "Secundario", new Thickness(0, 6, 0, 0));
            destinoColuna.Children.Add(_pasta);

            _subpastas = new CheckBox
            {
                IsChecked = preferencias.Subpastas,
                Margin = new Thickness(0, 10, 0, 0),
                Content = Descrito("Separar em subpastas PDF e DWG", "Cria as pastas dentro do destino escolhido.")
            };
            destinoColuna.Children.Add(_subpastas);

            destinoColuna.Children.Add(Texto("Nome do arquivo", "Secao", new Thickness(0, 20, 0, 8)));
            _padrao = new TextBox { Text = preferencias.PadraoNome };
            destinoColuna.Children.Add(_padrao);
            destinoColuna.Children.Add(Texto(
                "Marcadores: {NUMERO}, {NOME}, {PROJETO}, {DATA}. Ex.: \"{NUMERO} - {NOME}\" gera \"A23 - Prancha 23.pdf\".",
                "Secundario", new Thickness(0, 6, 0, 0)));

            destinoColuna.Children.Add(Texto("Formatos", "Secao", new Thickness(0, 20, 0, 8)));
            _pdf = new CheckBox { Content = "PDF", IsChecked = preferencias.Pdf, Margin = new Thickness(0, 0, 0, 8) };
            _dwg = new CheckBox { Content = "DWG", IsChecked = preferencias.Dwg };
            destinoColuna.Children.Add(_pdf);
            destinoColuna.Children.Add(_dwg);

            _cor = new ComboBox
            {
                ItemsSource = CoresDePublicacao.Todas.ToList(),
                Width = 200,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left
            };
            // A saved colour that is not in the list gives -1, so the first colour is selected
            // instead.
            var indice = CoresDePublicacao.Todas.ToList().IndexOf(preferencias.Cor);
            _cor.SelectedIndex = indice >= 0 ? indice : 0;
            destinoColuna.Children.Add(Rotulado("Cores do PDF", _cor, new Thickness(0, 12, 0, 0)));

            _pdfUnico = new CheckBox
            {
                IsChecked = preferencias.PdfUnico,
                Margin = new Thickness(0, 12, 0, 0),
                Content = Descrito("Juntar tudo num PDF só", "Desmarcado, sai um arquivo por prancha.")
            };
            destinoColuna.Children.Add(_pdfUnico);

            _nomeUnico = new TextBox { Text = preferencias.NomeDoPdfUnico };
            destinoColuna.Children.Add(Rotulado("Nome do PDF único", _nomeUnico, new Thickness(0, 10, 0, 0)));

            _configuracaoDwg = new ComboBox
            {
                ItemsSource = new[] { "(padrão do Revit)" }.Concat(configuracoesDwg).ToList(),
                Width = 260,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left
            };
            // The search runs on the list without the placeholder, so the match is shifted by one.
            // A saved configuration at position 2 becomes SelectedIndex 3. A null or unknown saved
            // name gives -1, which selects 0, the placeholder.
            var indiceDwg = configuracoesDwg.ToList().IndexOf(preferencias.ConfiguracaoDwg ?? string.Empty);
            _configuracaoDwg.SelectedIndex = indiceDwg >= 0 ? indiceDwg + 1 : 0;
            destinoColuna.Children.Add(Rotulado("Configuração de exportação DWG", _configuracaoDwg, new Thickness(0, 14, 0, 0)));

            var colunas = new Grid();
            // Two equal star widths split the window width evenly between the sheet list and the
            // options.
            colunas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            colunas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Grid.SetColumn(pranchasColuna, 0);
            Grid.SetColumn(destinoColuna, 1);
            colunas.Children.Add(pranchasColuna);
            colunas.Children.Add(destinoColuna);

            _erro = Erro();
            var publicar = Botao("Publicar", true);
            publicar.Click += (_, _) => Confirmar();
            var cancelar = Botao("Cancelar", false);
            // IsCancel lets Escape or this button close the dialog without running Confirmar, so
            // DialogResult is not true.
            cancelar.IsCancel = true;

            var conteudo = new StackPanel();
            conteudo.Children.Add(colunas);
            MontarConteudo(conteudo, Linha(System.Windows.HorizontalAlignment.Right, new Thickness(0, 18, 0, 0), publicar, cancelar),
                _erro, null);
        }

        /// <summary>
        /// Stacks a caption above a field inside one panel and puts the margin on the whole block,
        /// so caption and field stay together.
        /// </summary>
        private StackPanel Rotulado(string rotulo, Control campo, Thickness margem)
        {
            var bloco = new StackPanel { Margin = margem };
            bloco.Children.Add(Texto(rotulo, "Rotulo"));
            bloco.Children.Add(campo);
            return bloco;
        }

        private void EscolherPasta()
        {
            // The picker opens at the current folder when one is set. Cancelling the picker leaves
            // Pasta and its caption unchanged.
            var dialogo = new Microsoft.Win32.OpenFolderDialog { Title = "Pasta de destino" };
            if (Pasta.Length > 0) dialogo.InitialDirectory = Pasta;
            if (dialogo.ShowDialog(this) != true) return;
            Pasta = dialogo.FolderName;
            _pasta.Text = Pasta;
        }

        /// <summary>
        /// Valida antes de fechar com OK: pelo menos uma prancha marcada, pelo menos um formato,
        /// pasta de destino existente e um padrão de nome. O nome do PDF único só é exigido quando o
        /// PDF unificado está ligado — no padrão, cada arquivo leva o nome da própria prancha.
        /// </summary>
        private void Confirmar()
        {
            // Hides any earlier message so that only the current failure is shown.
            _erro.Visibility = Visibility.Collapsed;
            // Recomputed on every attempt, so Selecionadas reflects the boxes at the last click
            // even when validation then fails.
            Selecionadas = _itens.Where(i => i.Caixa.IsChecked == true).Select(i => i.Id).ToList();
            // Checks run in order, and the first failing one shows its message and stops. With no
            // sheet and no format checked, only the sheet message appears.
            if (Selecionadas.Count == 0)
            {
                MostrarErro(_erro, "Marque pelo menos uma prancha.");
                return;
            }
            if (!ExportarPdf && !ExportarDwg)
            {
                MostrarErro(_erro, "Escolha pelo menos um formato.");
                return;
            }
            // Existence is checked again because the chosen folder may have been removed or
            // renamed since it was picked.
            if (Pasta.Length == 0 || !Directory.Exists(Pasta))
            {
                MostrarErro(_erro, "Escolha a pasta de destino.");
                return;
            }
            if (PadraoNome.Length == 0)
            {
                MostrarErro(_erro, "Digite o padrão de nome do arquivo.");
                return;
            }
            // The merged-PDF name is required only when PDF output and merging are both on. With
            // merging on but PDF off, an empty name is accepted.
            if (ExportarPdf && PdfUnico && NomeDoPdfUnico.Length == 0)
            {
                MostrarErro(_erro, "Digite o nome do PDF único.");
                return;
            }
            // Setting DialogResult on a window shown with ShowDialog closes it and returns true to
            // the caller.
            DialogResult = true;
        }
    }
}
