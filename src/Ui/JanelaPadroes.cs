/*
 * Editor for the default view setup of each view type: rows are built from Copiar() of each
 * current type, edited in a DataGrid bound two-way, and Salvar builds Resultado as a new Padroes
 * from Copiar() of the rows that have a name. The combo box columns offer project names plus any
 * values already saved in the rows. Each button that reads or changes the rows calls
 * FinalizarEdicao first, so a cell still being typed in is committed before the collection is
 * touched.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TorvoVik.Modelo;

namespace TorvoVik.Ui
{
    /// <summary>Tela de configuração do MV Padrão de cada tipo de vista.</summary>
    public class JanelaPadroes : JanelaMelvevex
    {
        /// <summary>
        /// An ObservableCollection, so Remove, Clear and Add in the button handlers show in the
        /// grid at once; rows typed into the blank last line are also added here.
        /// </summary>
        private readonly ObservableCollection<TipoVista> _tipos;
        private readonly DataGrid _grade;

        /// <summary>
        /// Stays null unless Salvar runs.
        /// </summary>
        public Padroes Resultado { get; private set; }

        public JanelaPadroes(Padroes atuais, IReadOnlyList<string> modelos,
            IReadOnlyList<string> fases)
        {
            Title = "Definir MV Padrão";
            Width = 1040; Height = 560;
            MinWidth = 720; MinHeight = 380;

            _tipos = new ObservableCollection<TipoVista>(
                atuais.Tipos.Select(t => t.Copiar()));

            // Option lists start with a placeholder, then project names, then saved values the
            // project lacks, so a row whose saved model is not in the project still shows it.
            // Example: modelos ["A", "B"] and saved ["B", "C", ""] give ["(nenhum)", "A", "B",
            // "C"].
            var opcoesMv = ComExtras("(nenhum)", modelos, _tipos.Select(t => t.ModeloDeVista));
            var opcoesFase = ComExtras("(padrão)", fases, _tipos.Select(t => t.Fase));

            _grade = new DataGrid
            {
                AutoGenerateColumns = false,
                ItemsSource = _tipos,
                CanUserAddRows = true,
                CanUserDeleteRows = true,
                SelectionMode = DataGridSelectionMode.Single,
                HeadersVisibility = DataGridHeadersVisibility.Column,
                RowHeight = 32,
                Margin = new Thickness(0, 14, 0, 14)
            };

            _grade.Columns.Add(new DataGridTextColumn
            {
                Header = "Tipo",
                Binding = DuasVias("Nome"),
                Width = new DataGridLength(1.1, DataGridLengthUnitType.Star)
            });
            _grade.Columns.Add(new DataGridComboBoxColumn
            {
                Header = "Categoria",
                ItemsSource = Categorias.Todas,
                SelectedItemBinding = DuasVias("Categoria"),
                Width = new DataGridLength(0.8, DataGridLengthUnitType.Star)
            });
            _grade.Columns.Add(new DataGridComboBoxColumn
            {
                Header = "Modelo de vista",
                ItemsSource = opcoesMv,
                SelectedItemBinding = DuasVias("ModeloDeVista"),
                Width = new DataGridLength(1.4, DataGridLengthUnitType.Star)
            });
            _grade.Columns.Add(new DataGridComboBoxColumn
            {
                Header = "Fase",
                ItemsSource = opcoesFase,
                SelectedItemBinding = DuasVias("Fase"),
                Width = new DataGridLength(0.8, DataGridLengthUnitType.Star)
            });
            _grade.Columns.Add(new DataGridTextColumn
            {
                Header = "Nome gerado",
                Binding = DuasVias("PadraoNome"),
                Width = new DataGridLength(1.6, DataGridLengthUnitType.Star)
            });

            var aviso = new StackPanel();
            aviso.Children.Add(Texto("Modelo de vista (MV) padrão de cada tipo de vista", "Titulo",
                new Thickness(0, 0, 0, 6)));
            aviso.Children.Add(Texto(
                "Marcadores no nome: {NIVEL} = nome do nível, {CAIXA} = nome da caixa de escopo. "
                + "Tipos sem {CAIXA} são criados uma vez por nível, sem recorte. Vistas 3D não usam nível.\n"
                + "Para adicionar um tipo, preencha a última linha em branco. Para "
                + "remover, selecione e tecle Delete.",
                "Secundario"));
            aviso.Children.Add(Texto("Arquivo: " + Padroes.Caminho, "Secundario",
                new Thickness(0, 4, 0, 0)));

            var remover = Botao("Remover selecionado", false);
            remover.Margin = new Thickness(0, 0, 8, 0);
            remover.Click += (a, b) =>
            {
                FinalizarEdicao();
                // The blank new-row placeholder is not a TipoVista, so with it selected nothing is
                // removed.
                if (_grade.SelectedItem is TipoVista tipo) _tipos.Remove(tipo);
            };
            var iniciais = Botao("Restaurar iniciais", false);
            iniciais.Margin = new Thickness(0);
            iniciais.Click += (a, b) =>
            {
                FinalizarEdicao();
                // Replaces every row, discarding edits; nothing is kept until Salvar sets
                // Resultado.
                _tipos.Clear();
                foreach (var tipo in Padroes.Iniciais().Tipos) _tipos.Add(tipo);
            };

            var salvar = Botao("Salvar", true);
            salvar.Click += (a, b) => Salvar();
            var cancelar = Botao("Cancelar", false);
            cancelar.IsCancel = true;

            var linhaAcoes = Linha(HorizontalAlignment.Left, new Thickness(0), remover, iniciais);
            var linhaFinal = Linha(HorizontalAlignment.Right, new Thickness(0), salvar, cancelar);

            var rodape = new DockPanel();
            DockPanel.SetDock(linhaAcoes, Dock.Left);
            rodape.Children.Add(linhaAcoes);
            rodape.Children.Add(linhaFinal);

            // O conteúdo ocupa toda a janela. DockPanel, porque o DataGrid
            // preenche todo o espaço sobrando entre a legenda de cima e os
            // botões de baixo.
            var corpo = new DockPanel { Margin = new Thickness(20, 18, 20, 16) };
            DockPanel.SetDock(aviso, Dock.Top);
            DockPanel.SetDock(rodape, Dock.Bottom);
            corpo.Children.Add(aviso);
            corpo.Children.Add(rodape);
            // Added last so that, as the DockPanel's last child, it takes the space left by the
            // top and bottom docked parts.
            corpo.Children.Add(_grade);
            Content = corpo;
        }

        private void Salvar()
        {
            FinalizarEdicao();
            Resultado = new Padroes
            {
                Tipos = _tipos.Where(t => !string.IsNullOrWhiteSpace(t.Nome))
                              .Select(t => t.Copiar()).ToList()
            };
            DialogResult = true;
        }

        /// <summary>
        /// Confirma a célula em edição antes de fazer qualquer leitura da
        /// grade: sem isto, clicar em Salvar descartaria o último valor digitado.
        /// </summary>
        private void FinalizarEdicao()
        {
            // The cell is committed first so its value reaches the bound TipoVista, then the row
            // edit is ended so that value is part of the committed row.
            _grade.CommitEdit(DataGridEditingUnit.Cell, true);
            _grade.CommitEdit(DataGridEditingUnit.Row, true);
        }

        private static List<string> ComExtras(string primeiro, IEnumerable<string> doProjeto,
            IEnumerable<string> salvos)
        {
            var lista = new List<string> { primeiro };
            lista.AddRange(doProjeto);
            // Blank names and names already in the list are skipped, and Distinct drops repeats
            // among the saved values; comparison is exact and case-sensitive.
            lista.AddRange(salvos.Where(s => !string.IsNullOrWhiteSpace(s) && !lista.Contains(s)).Distinct());
            return lista;
        }

        private static Binding DuasVias(string caminho)
        {
            // PropertyChanged pushes each change to the TipoVista as it happens rather than when
            // the cell loses focus.
            return new Binding(caminho) { Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
        }
    }
}
