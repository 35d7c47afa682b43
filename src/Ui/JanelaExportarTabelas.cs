/*
 * Builds a two-column export dialog entirely in code. On the left is a checklist of the project's
 * tables, all checked at the start, with a button that toggles them all. On the right are the
 * sheet layout, the company header option and the destination file. Exportar runs Confirmar, which
 * fills Selecionadas, checks that at least one table and a file are set, remembers the layout
 * choice and closes the window with DialogResult true. Callers then read Selecionadas, Arquivo,
 * IncluirCabecalho, Empresa and Organizacao.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Win32 = Microsoft.Win32;

using System.Windows;
using System.Windows.Controls;

namespace TorvoVik.Ui
{
    /// <summary>Lista de tabelas para exportar para o Excel.</summary>
    public class JanelaExportarTabelas : JanelaMelvevex
    {
        /// <summary>
        /// The order of this array is the combo's item order, and Organizacao maps SelectedIndex
        /// back to the enum through it, so reordering entries changes both together.
        /// </summary>
        private static readonly (OrganizacaoDaPlanilha Itens, string Texto)[] Organizacoes =
        {
            (OrganizacaoDaPlanilha.AbaUnica, "Tudo numa aba, separado por etapa"),
            (OrganizacaoDaPlanilha.AbaPorEtapa, "Uma aba por etapa"),
            (OrganizacaoDaPlanilha.AbaPorTabela, "Uma aba por tabela"),
        };

        /// <summary>
        /// Static, so it is shared by every window in the process. It is written only when
        /// Confirmar succeeds and read when the combo is built, so the next window opens on the
        /// last confirmed layout.
        /// </summary>
        private static OrganizacaoDaPlanilha _ultima = OrganizacaoDaPlanilha.AbaUnica;

        /// <summary>
        /// Keeps each table id with its checkbox in input order. Selecionadas preserves this order.
        /// </summary>
        private readonly List<(long Id, CheckBox Caixa)> _itens = new();
        private readonly TextBlock _arquivo;
        private readonly CheckBox _cabecalho;
        private readonly ComboBox _empresa;
        private readonly ComboBox _organizacao;
        private readonly TextBlock _erro;

        /// <summary>Tabelas marcadas para exportar.</summary>
        public List<long> Selecionadas { get; private set; } = new();

        /// <summary>Arquivo escolhido pelo usuário.</summary>
        public string Arquivo { get; private set; } = string.Empty;

        /// <summary>Se os textos acima de cada tabela devem entrar no arquivo.</summary>
        public bool IncluirCabecalho => _cabecalho.IsChecked == true;

        /// <summary>Índice da empresa escolhida no cadastro.</summary>
        public int Empresa => _empresa.SelectedIndex;

        /// <summary>Forma de agrupar as abas escolhida pelo usuário.</summary>
        public OrganizacaoDaPlanilha Organizacao =>
            Organizacoes[Math.Max(_organizacao.SelectedIndex, 0)].Itens;

        /// <summary>
        /// empresaPadrao is clamped into the range of empresas, so an out-of-range default still
        /// selects a company when any exist.
        /// </summary>
        public JanelaExportarTabelas(IReadOnlyList<TabelaDisponivel> tabelas,
            string sugestaoDeArquivo, IReadOnlyList<string> empresas, int empresaPadrao)
        {
            Title = "Exportar Tabelas para Excel";
            Width = 880;
            Height = 660;
            MinWidth = 780;
            MinHeight = 500;

            // Lista à esquerda.

            var lista = new StackPanel();

            foreach (TabelaDisponivel tabela in tabelas)
            {
                var item = new CheckBox
                {
                    Content = Descrito(tabela.Nome, tabela.Detalhe),
                    IsChecked = true,
                    Margin = new Thickness(0, 4, 0, 4),
                };
                _itens.Add((tabela.Id, item));
                lista.Children.Add(item);
            }

            // With no tables, only this notice is shown, and Confirmar will always stop with the
            // "mark at least one" message.
            if (_itens.Count == 0)
            {
                lista.Children.Add(Texto("O projeto não tem tabelas.", "Secundario"));
            }

            Button marcar = Botao("Marcar / desmarcar todas");
            marcar.HorizontalAlignment = HorizontalAlignment.Left;
            marcar.Margin = new Thickness(0, 8, 0, 8);
            marcar.Click += (_, _) =>
            {
                // If any box is unchecked, all become checked; only when every box is checked are
                // all unchecked. For example, with two of three checked, one click checks all
                // three and the next clears them. With no items the loop does nothing.
                bool todas = _itens.Any(i => i.Caixa.IsChecked != true);
                foreach ((long _, CheckBox caixa) in _itens)
                {
                    caixa.IsChecked = todas;
                }
            };

            var coluna = new StackPanel { Margin = new Thickness(0, 0, 22, 0) };
            coluna.Children.Add(Texto($"Tabelas do projeto ({tabelas.Count})", "Secao"));
            coluna.Children.Add(marcar);
            coluna.Children.Add(Quadro(new ScrollViewer
            {
                Content = lista, Height = 400,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            }));

            // Coluna da direita: organização, cabeçalho e arquivo.
            var opcoes = new StackPanel();

            // If _ultima were missing from the array, FindIndex gives -1 and the combo starts
            // empty; Organizacao then falls back to index 0 through Math.Max.
            _organizacao = new ComboBox
            {
                ItemsSource = Organizacoes.Select(o => o.Texto).ToList(),
                SelectedIndex = Array.FindIndex(Organizacoes, o => o.Itens == _ultima),
            };

            // Without registered companies, the header box starts unchecked and disabled, and the
            // company combo is collapsed with index -1, so Empresa reports -1.
            bool temCadastro = empresas.Count > 0;
            _cabecalho = new CheckBox
            {
                IsChecked = temCadastro,
                IsEnabled = temCadastro,
                Content = Descrito(
                    "Cabeçalho com a empresa e o logo",
                    temCadastro
                        ? "No topo de cada aba."
                        : "Cadastre a empresa em Ajustes Gerais para usar o cabeçalho."),
            };
            // Clamp example: a default of 5 with 3 companies selects index 2, and -1 selects index
            // 0.
            _empresa = new ComboBox
            {
                ItemsSource = empresas.ToList(),
                SelectedIndex = temCadastro
                    ? Math.Clamp(empresaPadrao, 0, empresas.Count - 1)
                    : -1,
                Margin = new Thickness(0, 8, 0, 0),
                Visibility = temCadastro ? Visibility.Visible : Visibility.Collapsed,
            };
            // The company combo is enabled only while the header box is checked. It starts enabled
            // because the header box starts checked whenever companies exist.
            _cabecalho.Checked += (_, _) => _empresa.IsEnabled = true;
            _cabecalho.Unchecked += (_, _) => _empresa.IsEnabled = false;

            Button arquivo = Botao("Escolher arquivo…");
            arquivo.Margin = new Thickness(0);
            arquivo.HorizontalAlignment = HorizontalAlignment.Left;
            // The suggestion is passed so the save dialog can start from it when Arquivo is blank.
            arquivo.Click += (_, _) => Escolher(sugestaoDeArquivo);

            // Arquivo starts as the suggestion, so exporting without opening the picker uses it. A
            // blank suggestion makes Confirmar require a choice.
            Arquivo = sugestaoDeArquivo;
            _arquivo = Texto(Arquivo, "Secundario", new Thickness(0, 6, 0, 0));

            opcoes.Children.Add(Texto("Organização", "Secao", new Thickness(0, 0, 0, 8)));
            opcoes.Children.Add(_organizacao);
            opcoes.Children.Add(Texto(
                "Numa aba só, as tabelas saem uma abaixo da outra, agrupadas em "
                    + "levantamento, demolição e projeto: é o formato para colar no "
                    + "memorial descritivo. A largura cabe numa página A4.",
                "Secundario", new Thickness(0, 8, 0, 0)));
            opcoes.Children.Add(Texto("Empresa", "Secao", new Thickness(0, 20, 0, 8)));
            opcoes.Children.Add(_cabecalho);
            opcoes.Children.Add(_empresa);

            opcoes.Children.Add(Texto("Arquivo", "Secao", new Thickness(0, 20, 0, 8)));
            opcoes.Children.Add(arquivo);
            opcoes.Children.Add(_arquivo);

            var corpo = new Grid();
            // The 1.2 to 1 star widths give the table list about 55% of the width.
            corpo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) });
            corpo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Grid.SetColumn(coluna, 0);
            Grid.SetColumn(opcoes, 1);
            corpo.Children.Add(coluna);
            corpo.Children.Add(opcoes);

            _erro = Erro();

            Button exportar = Botao("Exportar", primario: true);
            exportar.Click += (_, _) => Confirmar();

            Button cancelar = Botao("Cancelar");
            // In a modal window, IsCancel lets Esc or this button close the window with
            // DialogResult false.
            cancelar.IsCancel = true;

            var conteudo = new StackPanel();
            conteudo.Children.Add(corpo);
            MontarConteudo(conteudo, Linha(HorizontalAlignment.Right,
                new Thickness(0, 18, 0, 0), exportar, cancelar), _erro);
        }

        /// <summary>
        /// The file name and folder come from the current Arquivo, or from the suggestion when
        /// Arquivo is blank. The null from GetDirectoryName, as for a bare name, becomes an empty
        /// InitialDirectory.
        /// </summary>
        private void Escolher(string sugestao)
        {
            // Caixa de diálogo própria do Windows: dispensa um diálogo de
            // exportar dentro da interface.
            var dialogo = new Win32.SaveFileDialog
            {
                Title = "Salvar planilha",
                Filter = "Planilha do Excel (*.xlsx)|*.xlsx",
                DefaultExt = ".xlsx",
                FileName = System.IO.Path.GetFileName(
                    string.IsNullOrWhiteSpace(Arquivo) ? sugestao : Arquivo),
                InitialDirectory = System.IO.Path.GetDirectoryName(
                    string.IsNullOrWhiteSpace(Arquivo) ? sugestao : Arquivo) ?? string.Empty,
            };

            // If the user cancels, Arquivo and the displayed path stay unchanged.
            if (dialogo.ShowDialog(this) != true)
            {
                return;
            }

            Arquivo = dialogo.FileName;
            _arquivo.Text = Arquivo;
        }

        private void Confirmar()
        {
            // Hides any previous message before validating again.
            _erro.Visibility = Visibility.Collapsed;
            // Selecionadas is rebuilt on every click, even when validation then fails.
            Selecionadas = _itens.Where(i => i.Caixa.IsChecked == true).Select(i => i.Id).ToList();

            if (Selecionadas.Count == 0)
            {
                MostrarErro(_erro, "Marque pelo menos uma tabela.");
                return;
            }

            if (string.IsNullOrWhiteSpace(Arquivo))
            {
                MostrarErro(_erro, "Escolha o arquivo de destino.");
                return;
            }

            // The layout is remembered only after both checks pass. Setting DialogResult closes
            // the modal window.
            _ultima = Organizacao;
            DialogResult = true;
        }
    }
}
