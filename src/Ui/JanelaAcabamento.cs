/*
 * A WPF dialog where the user picks the rooms that get a finishing element, one type from the list
 * the caller supplies, and a height in metres, with titles and labels built from the finishing
 * name. The constructor builds two columns: a filterable, scrollable checkbox list of rooms and a
 * parameter column with the type combo and the height box. Clicking the create button runs
 * Confirmar, which validates the input, fills Tipo, AlturaMetros and Ambientes, stores the type
 * and height in the static Ultimos under the name and sets DialogResult to true. The caller should
 * read those properties only after that true result.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TorvoVik.Ui
{
    /// <summary>
    /// Janela comum aos acabamentos criados por ambiente (rodapé, sanca de forro...):
    /// o nome do acabamento muda os textos e a altura inicial, o resto é igual.
    /// </summary>
    public class JanelaAcabamento : JanelaMelvevex
    {
        // Os tipos vêm do comando que abriu a janela, e a chave de "Ultimos[_nome]" evita
        // que escolher um acabamento lembre o tipo de outro da próxima vez.
        private readonly string                              _nome;
        private readonly List<(long Id, string Nome)>        _tipos;
        private readonly ComboBox                            _tipo;
        private readonly TextBox                             _altura;
        private readonly TextBlock                           _erro;
        /// <summary>
        /// Holds one entry per incoming room, in the same order as the ambientes argument; the
        /// filter handler depends on index i meaning the same room in both lists.
        /// </summary>
        private readonly List<(long Id, CheckBox Caixa)>     _ambientes = new();

        /// <summary>
        /// Tipo, AlturaMetros and Ambientes are set only in Confirmar, so before a successful
        /// confirm they hold 0, 0 and an empty list.
        /// </summary>
        public long   Tipo          { get; private set; }
        public double AlturaMetros  { get; private set; }
        public List<long> Ambientes { get; private set; } = new();

        public JanelaAcabamento(string nome,
                                List<(long Id, string Nome)> tipos, long tipoPadrao,
                                IReadOnlyList<AmbienteParaAcabar> ambientes, double alturaInicial)
        {
            _nome  = nome;
            _tipos = tipos;

            Title   = $"{nome} Automático";
            Width   = 820;
            Height  = 640;
            MinWidth  = 760;
            MinHeight = 480;

            // ----- TIPOS E ALTURA: começam pela última escolha feita para este acabamento
            if (!Ultimos.TryGetValue(nome, out var lembrado))
                lembrado = (tipoPadrao, alturaInicial);

            // FindIndex returns -1 when the remembered or default type is not in the current list,
            // and the combo then falls back to the first type.
            int indice = tipos.FindIndex(t => t.Id == lembrado.Tipo);
            _tipo = new ComboBox
            {
                ItemsSource   = tipos.Select(t => t.Nome).ToList(),
                SelectedIndex = indice >= 0 ? indice : 0
            };
            _altura = new TextBox
            {
                Text = lembrado.Altura.ToString("0.00", CultureInfo.GetCultureInfo("pt-BR"))
            };

            // The lowercased name fills the labels, so "Rodapé" yields "Tipo de rodapé" and the
            // button "Criar rodapés".
            string caixa = nome.ToLower();

            // ------------------------------------------------------ Coluna dos ambientes
            var lista = new StackPanel();
            foreach (var a in ambientes)
            {
                var caixaAmbiente = new CheckBox
                {
                    Content   = Descrito(a.Nome, a.Detalhe),
                    IsChecked = a.Marcado,
                    Margin    = new Thickness(0, 4, 0, 4)
                };
                _ambientes.Add((a.Id, caixaAmbiente));
                lista.Children.Add(caixaAmbiente);
            }

            // Filtro por nome ou nível: um projeto de varios pavimentos tem dezenas de
            // ambientes e assim se marcam os de um pavimento de uma vez.
            var filtro = new TextBox();
            filtro.TextChanged += (_, _) =>
            {
                string busca = filtro.Text.Trim();
                for (int i = 0; i < _ambientes.Count; i++)
                {
                    // Reads the room by position from the original list and its checkbox from
                    // _ambientes at the same index.
                    var a = ambientes[i];
                    // An empty search shows every room; otherwise a room stays visible when its
                    // name or detail contains the text, ignoring case.
                    bool mostra = busca.Length == 0
                                  || a.Nome.Contains(busca, System.StringComparison.CurrentCultureIgnoreCase)
                                  || a.Detalhe.Contains(busca, System.StringComparison.CurrentCultureIgnoreCase);
                    _ambientes[i].Caixa.Visibility = mostra ? Visibility.Visible : Visibility.Collapsed;
                }
            };

            var marcarVisiveis = Botao("Marcar / desmarcar visíveis", false);
            marcarVisiveis.HorizontalAlignment = HorizontalAlignment.Left;
            marcarVisiveis.Margin = new Thickness(0, 8, 0, 8);
            marcarVisiveis.Click += (_, _) =>
            {
                var visiveis = _ambientes.Where(a => a.Caixa.Visibility == Visibility.Visible).ToList();
                // If any visible box is unchecked or indeterminate, every visible box gets
                // checked; only when all of them are already checked does the click uncheck them.
                // Hidden rooms keep their state.
                bool todos = visiveis.Any(a => a.Caixa.IsChecked != true);
                foreach (var a in visiveis) a.Caixa.IsChecked = todos;
            };

            var coluna = new StackPanel { Margin = new Thickness(0, 0, 22, 0) };
            coluna.Children.Add(Texto($"Ambientes do projeto ({ambientes.Count})", "Secao",
                new Thickness(0, 0, 0, 8)));
            coluna.Children.Add(Texto("Filtrar por nome ou nível", "Rotulo"));
            coluna.Children.Add(filtro);
            coluna.Children.Add(marcarVisiveis);

            // A lista fica num painel de altura fixa com barra própria, para a janela
            // não crescer além do monitor.
            var rolagem = new ScrollViewer
            {
                Content = lista,
                Height  = 340,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            coluna.Children.Add(Quadro(rolagem));

            // ---------------------------------------------------- Coluna dos parâmetros
            var parametros = new StackPanel();
            parametros.Children.Add(Texto($"{nome} a criar", "Secao",
                new Thickness(0, 0, 0, 12)));
            parametros.Children.Add(Texto($"Tipo de {caixa}", "Rotulo"));
            parametros.Children.Add(_tipo);
            parametros.Children.Add(Texto("Altura acima do nível (m)", "Rotulo",
                new Thickness(0, 14, 0, 0)));
            parametros.Children.Add(_altura);
            parametros.Children.Add(Texto(
                $"Sai um {caixa} em cada ambiente marcado, seguindo o contorno dele pela face " +
                $"das paredes, com os furos de pilar. A altura é medida a partir do nível de " +
                $"cada ambiente.",
                "Secundario", new Thickness(0, 14, 0, 0)));
            parametros.Children.Add(Texto(
                $"Rodar de novo num ambiente substitui o {caixa} que o TORVOVIK criou ali antes. " +
                $"O que foi modelado à mão não é alterado.",
                "Secundario", new Thickness(0, 10, 0, 0)));

            var linhaConteudo = new Grid();
            // The 1.3 to 1.0 star ratio gives the room column about 57% of the width.
            linhaConteudo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.3, GridUnitType.Star) });
            linhaConteudo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
            Grid.SetColumn(coluna,      0);
            Grid.SetColumn(parametros,  1);
            linhaConteudo.Children.Add(coluna);
            linhaConteudo.Children.Add(parametros);

            _erro = Erro();

            var criar    = Botao($"Criar {caixa}s", true);
            criar.Click += (_, _) => Confirmar();
            var cancelar = Botao("Cancelar", false);
            cancelar.IsCancel = true;

            var conteudo = new StackPanel();
            conteudo.Children.Add(linhaConteudo);
            MontarConteudo(conteudo,
                Linha(HorizontalAlignment.Right, new Thickness(0, 18, 0, 0), criar, cancelar),
                _erro);
        }

        private void Confirmar()
        {
            // Hides the message from an earlier failed attempt so that a corrected retry starts
            // without it.
            _erro.Visibility = Visibility.Collapsed;
            // Rebuilt from the checkboxes on every attempt, whether or not the rest of the
            // validation passes.
            Ambientes = _ambientes
                .Where(a => a.Caixa.IsChecked == true)
                .Select(a => a.Id)
                .ToList();
            if (Ambientes.Count == 0)
            {
                MostrarErro(_erro, "Marque pelo menos um ambiente.");
                return;
            }
            // The comma becomes a dot before the invariant parse, so "2,70" gives 2.70. Negative
            // heights are accepted, and any value whose magnitude is over 100 is rejected with the
            // same message as unreadable text.
            if (!double.TryParse(_altura.Text.Trim().Replace(',', '.'), NumberStyles.Float,
                                 CultureInfo.InvariantCulture, out double altura)
                || System.Math.Abs(altura) > 100)
            {
                MostrarErro(_erro, "Informe a altura em metros, por exemplo 2,70.");
                return;
            }
            // Max turns a SelectedIndex of -1, meaning no selection, into the first type.
            Tipo         = _tipos[System.Math.Max(_tipo.SelectedIndex, 0)].Id;
            AlturaMetros = altura;
            // Stored under the exact name string, so the next dialog opened with the same name
            // starts from this type and height.
            Ultimos[_nome] = (Tipo, altura);
            // Setting DialogResult closes a dialog opened with ShowDialog and makes the call
            // return true.
            DialogResult = true;
        }

        // Última escolha (tipo e altura) de cada acabamento, enquanto o programa estiver aberto.
        private static readonly Dictionary<string, (long Tipo, double Altura)> Ultimos = new();
    }
}
