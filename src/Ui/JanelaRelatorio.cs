/*
 * Builds a window that shows a report's findings grouped by group, each with a severity badge, and
 * lets the user export the report to an .xlsx file. The constructor builds the whole view once and
 * stores the report, settings, suggested path, company list and company picker in fields. Exportar
 * reads those fields later, when the save button is clicked. Save failures are shown in the
 * window's error text instead of being propagated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using TorvoVik.Modelo;

namespace TorvoVik.Ui
{
    /// <summary>
    /// O relatório na tela, com o mesmo conteúdo da planilha: resumo, achados e o
    /// botão para salvar o Excel.
    /// </summary>
    public class JanelaRelatorio : JanelaMelvevex
    {
        /// <summary>
        /// Kept for Exportar, which runs after construction when the save button is clicked.
        /// </summary>
        private readonly Relatorio _relatorio;
        private readonly AjustesGerais _ajustes;
        private readonly string _sugestaoDeArquivo;
        private readonly TextBlock _erro;
        private readonly ComboBox _empresa;
        /// <summary>
        /// Built from the same registered sequence and in the same order as the combo's items, so
        /// the combo's SelectedIndex indexes this list directly.
        /// </summary>
        private readonly List<DadosEmpresa> _empresas;

        public JanelaRelatorio(Relatorio relatorio, AjustesGerais ajustes, string sugestaoDeArquivo)
        {
            _relatorio = relatorio;
            _ajustes = ajustes;
            _sugestaoDeArquivo = sugestaoDeArquivo;

            Title = relatorio.Titulo;
            Width = 900;
            Height = 700;
            MinWidth = 760;
            MinHeight = 480;

            var achados = new StackPanel();

            // GroupBy keeps groups in order of first appearance in Itens. Only the first heading
            // gets a zero top margin, because achados is still empty at that point.
            foreach (var grupo in relatorio.Itens.GroupBy(i => i.Grupo))
            {
                achados.Children.Add(Texto(grupo.Key, "Secao", new Thickness(0, achados.Children.Count == 0 ? 0 : 14, 0, 6)));

                // Higher severities come first within a group. OrderByDescending is stable, so
                // items with equal severity keep their original order.
                foreach (var item in grupo.OrderByDescending(i => i.Gravidade))
                {
                    var linha = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 3, 0, 3) };
                    linha.Children.Add(Selo(item.Gravidade));

                    var textos = new StackPanel { Margin = new Thickness(8, 0, 0, 0) };
                    textos.Children.Add(new TextBlock { Text = item.Texto, TextWrapping = TextWrapping.Wrap });
                    // An empty detail adds no secondary line.
                    if (item.Detalhe.Length > 0)
                    {
                        textos.Children.Add(Texto(item.Detalhe, "Secundario", null));
                    }
                    linha.Children.Add(textos);
                    achados.Children.Add(linha);
                }
            }

            // With no items the grouping loop added nothing, so this message is the only content
            // of the findings panel.
            if (relatorio.Itens.Count == 0)
            {
                achados.Children.Add(Texto("Nada a apontar. O modelo passou em todas as verificações.",
                    "Secundario", null));
            }

            var miolo = new StackPanel();
            miolo.Children.Add(Texto(relatorio.Subtitulo, "Secundario", new Thickness(0, 0, 0, 4)));
            miolo.Children.Add(Texto(relatorio.Resumo, "Secao", new Thickness(0, 0, 0, 12)));
            miolo.Children.Add(Quadro(new ScrollViewer
            {
                Content = achados,
                Height = 400,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            }));

            // Empresa da planilha: escolhida entre as cadastradas.
            var cadastradas = ajustes.EmpresasCadastradas();
            _empresas = cadastradas.Select(c => c.Item2).ToList();
            _empresa = new ComboBox
            {
                ItemsSource = cadastradas.Select(c => string.IsNullOrWhiteSpace(c.Item2.Nome) ? $"Empresa {c.Item1 + 1}" : c.Item2.Nome).ToList(),
                SelectedIndex = Math.Max(cadastradas.FindIndex(c => c.Item1 == ajustes.EmpresaPadrao), 0),
                Width = 260,
                HorizontalAlignment = HorizontalAlignment.Left
            };

            // The picker appears only when there is a real choice. With a single company, Exportar
            // still reads it from _empresas.
            if (_empresas.Count > 1)
            {
                miolo.Children.Add(Texto("Empresa no cabeçalho da planilha", "Rotulo", new Thickness(0, 12, 0, 0)));
                miolo.Children.Add(_empresa);
            }

            _erro = Erro();

            var salvar = Botao("Salvar em Excel", false);
            salvar.Click += (_, _) => Exportar();

            var fechar = Botao("Fechar", true);
            // IsCancel lets the Esc key activate this button.
            fechar.IsCancel = true;

            MontarConteudo(miolo,
                Linha(HorizontalAlignment.Right, new Thickness(0, 18, 0, 0), salvar, fechar),
                _erro);
        }

        private void Exportar()
        {
            // The suggested path is split into the file name and the starting folder. When no
            // directory part can be derived, the folder is left empty.
            var dialogo = new SaveFileDialog
            {
                Title = "Salvar relatório",
                Filter = "Planilha do Excel (*.xlsx)|*.xlsx",
                DefaultExt = ".xlsx",
                FileName = Path.GetFileName(_sugestaoDeArquivo),
                InitialDirectory = Path.GetDirectoryName(_sugestaoDeArquivo) ?? string.Empty
            };

            // ShowDialog returns a nullable bool, so any result other than true means nothing is
            // saved.
            if (dialogo.ShowDialog(this) != true)
            {
                return;
            }

            try
            {
                // Clamp keeps the index in range even when the combo has no selection (-1). With
                // no registered companies, the settings' Padrao supplies the company.
                var empresa = _empresas.Count > 0
                    ? _empresas[Math.Clamp(_empresa.SelectedIndex, 0, _empresas.Count - 1)]
                    : _ajustes.Padrao();

                RelatorioExcel.Salvar(_relatorio, empresa, dialogo.FileName);

                // UseShellExecute is required on .NET 8 to open a file by its associated program;
                // without it Process.Start treats the path as an executable and fails. The file is
                // saved even when no program opens it.
                try { Process.Start(new ProcessStartInfo(dialogo.FileName) { UseShellExecute = true }); }
                catch (Exception) { }
            }
            catch (IOException)
            {
                // Any IOException from saving gets this message.
                MostrarErro(_erro, "O arquivo está aberto no Excel. Feche e tente de novo.");
            }
            catch (Exception erro)
            {
                // Other failures show the exception's own message.
                MostrarErro(_erro, "Não foi possível salvar: " + erro.Message);
            }
        }

        private Border Selo(Gravidade gravidade)
        {
            // Atencao and Erro share the "!" symbol and differ only in color. Any other severity
            // gets the "i" badge.
            var (cor, simbolo) = gravidade switch
            {
                Gravidade.Atencao => (Color.FromRgb(232, 179, 75), "!"),
                Gravidade.Erro => (Color.FromRgb(248, 113, 113), "!"),
                _ => (Color.FromRgb(139, 124, 246), "i")
            };

            // An 18×18 border with corner radius 9 forms a circle. Its background is the badge
            // color at alpha 51 of 255 (about 20%), so the full-color symbol stands out against
            // it.
            return new Border
            {
                Width = 18,
                Height = 18,
                CornerRadius = new CornerRadius(9),
                VerticalAlignment = VerticalAlignment.Top,
                Background = new SolidColorBrush(Color.FromArgb(51, cor.R, cor.G, cor.B)),
                Child = new TextBlock
                {
                    Text = simbolo,
                    Foreground = new SolidColorBrush(cor),
                    FontSize = 11,
                    FontWeight = System.Windows.FontWeights.Bold,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };
        }
    }
}
