/*
 * Collects which sections and elevations to dimension and which dimension chains and annotations
 * to add. The constructor pairs each VistaParaCotar with a checkbox, builds the chain and detail
 * options, and wires the confirm button to Confirmar. Confirmar validates the choices, copies the
 * checked ids into Vistas and closes with DialogResult true. The caller then reads Vistas and the
 * boolean properties, which read the controls live. The three detail boxes start from the static
 * _ultimas, which only a successful Confirmar updates, so they carry over between openings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TorvoVik.Ui
{
    /// <summary>
    /// Diálogo da função Cotar Cortes e Elevações: marca cortes, decide a cadeia de cotas
    /// e toda a parte de detalhamento. Lembra as últimas escolhas de detalhamento.
    /// </summary>
    public class JanelaCotarCortes : JanelaMelvevex
    {
        /// <summary>
        /// These strings serve as both the combo box items and the values the side properties
        /// compare against: Ambos makes both true, Esquerda makes only CotarEsquerda true, and
        /// Direita makes only CotarDireita true.
        /// </summary>
        public const string Ambos = "Dos dois lados";
        public const string Esquerda = "Só à esquerda";
        public const string Direita = "Só à direita";

        /// <summary>
        /// Static, so it outlives each dialog; it starts all false, so the detail boxes are
        /// unchecked on the first opening. Only the three detail options are remembered; the wall
        /// and total-height chains start checked every time.
        /// </summary>
        private static (bool elevacao, bool ambientes, bool esquadrias) _ultimas;

        /// <summary>
        /// Holds each checkbox with its view id, in the order of the vistas argument; Confirmar and
        /// the toggle button read it.
        /// </summary>
        private readonly List<(long id, CheckBox caixa)> _vistas = new List<(long, CheckBox)>();
        private readonly ComboBox _lado;
        private readonly CheckBox _paredes;
        private readonly CheckBox _geral;
        private readonly CheckBox _elevacao;
        private readonly CheckBox _ambientes;
        private readonly CheckBox _esquadrias;
        private readonly TextBlock _erro;

        /// <summary>Ids das vistas a cotar, em ordem de criação.</summary>
        public List<long> Vistas { get; private set; } = new List<long>();
        /// <summary>
        /// The item list is fixed and SelectedIndex is set to 0 in the constructor, so an item is
        /// selected from the start.
        /// </summary>
        public bool CotarEsquerda => (string)_lado.SelectedItem! != Direita;
        public bool CotarDireita => (string)_lado.SelectedItem! != Esquerda;
        public bool CotarParedes => _paredes.IsChecked == true;
        public bool CadeiaGeral => _geral.IsChecked == true;
        public bool ElevacaoDePonto => _elevacao.IsChecked == true;
        public bool TagAmbientes => _ambientes.IsChecked == true;
        public bool TagEsquadrias => _esquadrias.IsChecked == true;

        public JanelaCotarCortes(IReadOnlyList<VistaParaCotar> vistas, long? vistaAtual = null)
        {
            Title = "Cotar Cortes e Elevações";
            Width = 820;
            Height = 720;
            MinWidth = 760;
            MinHeight = 480;

            var lista = new StackPanel();
            foreach (var vista in vistas)
            {
                var caixa = new CheckBox
                {
                    Content = Descrito(vista.Nome, vista.Detalhe),
                    IsChecked = vista.Id == vistaAtual,
                    Margin = new Thickness(0, 4, 0, 4),
                };
                _vistas.Add((vista.Id, caixa));
                lista.Children.Add(caixa);
            }
            // The empty message replaces the list; the toggle button then has nothing to change.
            if (_vistas.Count == 0)
                lista.Children.Add(Texto("Nenhum corte ou elevação no projeto.", "Secundario"));

            var marcarTodas = Botao("Marcar / desmarcar todos", false);
            marcarTodas.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            marcarTodas.Margin = new Thickness(0, 8, 0, 8);
            marcarTodas.Click += (_, _) =>
            {
                // If every box is checked, the click unchecks them all; otherwise it checks them
                // all. With 2 of 5 checked, one click checks all 5 and the next click unchecks
                // them.
                var tudo = _vistas.All(v => v.caixa.IsChecked == true);
                foreach (var (_, caixa) in _vistas) caixa.IsChecked = !tudo;
            };

            var esquerda = new StackPanel { Margin = new Thickness(0, 0, 22, 0) };
            esquerda.Children.Add(Texto($"Cortes e elevações ({vistas.Count})", "Secao", new Thickness(0, 0, 0, 8)));
            esquerda.Children.Add(marcarTodas);
            esquerda.Children.Add(Quadro(new ScrollViewer
            {
                Content = lista,
                Height = 360,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            }));

            // Starts on Ambos, so both sides are dimensioned unless the user changes it.
            _lado = new ComboBox { ItemsSource = new List<string> { Ambos, Esquerda, Direita }, SelectedIndex = 0 };
            _paredes = new CheckBox
            {
                Content = Descrito("Cadeia nas paredes externas",
                    "Do lado de fora da parede: piso, forro, laje (fundo e topo) e telhado ou topo da parede."),
                IsChecked = true,
                Margin = new Thickness(0, 0, 0, 8),
            };
            _geral = new CheckBox
            {
                Content = Descrito("Altura total", "Uma segunda cadeia, mais afastada, do piso ao topo."),
                IsChecked = true,
                Margin = new Thickness(0, 0, 0, 4),
            };
            // These boxes take their initial state from the last confirmed choices.
            _elevacao = Detalhe("Elevação de ponto no piso", "Uma em cada piso que o corte atravessa.", _ultimas.elevacao);
            _ambientes = Detalhe("Identificador de ambiente", "Nos ambientes que o corte atravessa.", _ultimas.ambientes);
            _esquadrias = Detalhe("Tags de porta e janela", "Nas esquadrias cortadas; na elevação, nas visíveis.", _ultimas.esquadrias);

            var direita = new StackPanel();
            direita.Children.Add(Texto("Cota vertical", "Secao", new Thickness(0, 0, 0, 10)));
            direita.Children.Add(Texto("De baixo para cima, só com o que o plano de corte atravessa, "
                + "afastadas pela distância de snap do estilo de cota.", "Secundario", new Thickness(0, 0, 0, 14)));
            direita.Children.Add(_paredes);
            direita.Children.Add(_geral);
            direita.Children.Add(Rotulado("Lados", _lado, new Thickness(0, 12, 0, 0)));
            direita.Children.Add(Texto("Detalhamento", "Secao", new Thickness(0, 18, 0, 10)));
            direita.Children.Add(_elevacao);
            direita.Children.Add(_ambientes);
            direita.Children.Add(_esquadrias);

            var grade = new Grid();
            // The left column gets 1.3 of 2.3 shares, about 57% of the width, and the right column
            // gets the rest.
            grade.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.3, GridUnitType.Star) });
            grade.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Grid.SetColumn(esquerda, 0);
            Grid.SetColumn(direita, 1);
            grade.Children.Add(esquerda);
            grade.Children.Add(direita);

            _erro = Erro();
            var confirmar = Botao("Cotar", true);
            confirmar.Click += (_, _) => Confirmar();
            var cancelar = Botao("Cancelar", false);
            cancelar.IsCancel = true;

            var raiz = new StackPanel();
            raiz.Children.Add(grade);
            MontarConteudo(raiz, Linha(System.Windows.HorizontalAlignment.Right,
                    new Thickness(0, 18, 0, 0), confirmar, cancelar),
                _erro);
        }

        private void Confirmar()
        {
            // The error is hidden first, so an earlier message does not remain once the new input
            // passes.
            _erro.Visibility = Visibility.Collapsed;
            // Vistas is replaced on each attempt and keeps the order of _vistas.
            Vistas = _vistas.Where(v => v.caixa.IsChecked == true).Select(v => v.id).ToList();
            if (Vistas.Count == 0)
            {
                MostrarErro(_erro, "Marque pelo menos um corte ou elevação.");
                return;
            }
            // At least one of the five options must produce output; the side choice alone is not
            // enough.
            if (!(CotarParedes || CadeiaGeral || ElevacaoDePonto || TagAmbientes || TagEsquadrias))
            {
                MostrarErro(_erro, "Marque pelo menos uma cota ou um detalhamento.");
                return;
            }
            // Saved only after both checks pass, so a rejected or cancelled dialog leaves the
            // remembered choices unchanged.
            _ultimas = (ElevacaoDePonto, TagAmbientes, TagEsquadrias);
            DialogResult = true;
        }

        /// <summary>
        /// Checkbox with a title and description, starting from the given state.
        /// </summary>
        private CheckBox Detalhe(string titulo, string descricao, bool marcado) => new CheckBox
        {
            Content = Descrito(titulo, descricao),
            IsChecked = marcado,
            Margin = new Thickness(0, 0, 0, 8),
        };

        /// <summary>
        /// Places the label above the field; without a margin it uses zero.
        /// </summary>
        private StackPanel Rotulado(string rotulo, Control campo, Thickness? margem = null) => new StackPanel
        {
            Margin = margem ?? new Thickness(0),
            Children = { Texto(rotulo, "Rotulo"), campo },
        };
    }
}
