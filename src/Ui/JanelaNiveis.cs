/*
 * Dialog where the user ticks which exterior dimension layers to draw (1, 2, 3) and picks the
 * interior dimension mode; the caller reads Selecionados and Internas after DialogResult becomes
 * true. The constructor builds three check boxes with layers 1 and 2 pre-ticked, adds the interior
 * choice through a helper that returns a reader delegate, and wires Cotar to Confirmar, which
 * validates and fills both properties.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TorvoVik.Modelo;

namespace TorvoVik.Ui
{
    /// <summary>Escolha dos níveis a cotar e do modo das cotas internas.</summary>
    public class JanelaNiveis : JanelaMelvevex
    {
        private readonly CheckBox _n1;
        private readonly CheckBox _n2;
        private readonly CheckBox _n3;
        private readonly TextBlock _erro;
        /// <summary>
        /// Handed back through the out parameter of EscolhaCotasInternas and called only in
        /// Confirmar, so the interior mode is read at confirmation time, not when the window is
        /// built.
        /// </summary>
        private readonly System.Func<ModoCotasInternas> _lerInternas;

        public ModoCotasInternas Internas { get; private set; }

        /// <summary>
        /// Starts empty and is replaced only by a successful Confirmar, so after a cancel the
        /// caller still sees an empty list.
        /// </summary>
        public List<int> Selecionados { get; private set; } = new List<int>();

        public JanelaNiveis()
        {
            Title = "Cotar Planta";
            Width = 470;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;

            _n1 = Opcao("Nível 1 — Estrutura externa",
                "Apenas a dimensão total de cada fachada.");
            _n2 = Opcao("Nível 2 — Paredes da fachada",
                "Cada parede que encosta na fachada, com as espessuras. Ignora portas e janelas.");
            _n3 = Opcao("Nível 3 — Esquadrias",
                "Larguras e posições de portas e janelas.");
            _n1.IsChecked = true;
            _n2.IsChecked = true;
            _erro = Erro();

            var cotar = Botao("Cotar", true);
            cotar.Click += (a, b) => Confirmar();
            var cancelar = Botao("Cancelar", false);
            // Closing by Cancel or Esc never runs Confirmar, so Internas keeps its default value.
            cancelar.IsCancel = true;

            var conteudo = new StackPanel();
            conteudo.Children.Add(Texto("Por fora da construção", "Titulo",
                new Thickness(0, 0, 0, 16)));
            conteudo.Children.Add(_n1);
            conteudo.Children.Add(_n2);
            conteudo.Children.Add(_n3);
            conteudo.Children.Add(Texto("Por dentro da construção", "Titulo",
                new Thickness(0, 10, 0, 16)));
            conteudo.Children.Add(EscolhaCotasInternas(out _lerInternas));

            MontarConteudo(conteudo,
                Linha(HorizontalAlignment.Right, new Thickness(0, 16, 0, 0), cotar, cancelar),
                _erro);
        }

        private CheckBox Opcao(string titulo, string descricao)
        {
            return new CheckBox
            {
                Content = Descrito(titulo, descricao),
                Margin = new Thickness(0, 0, 0, 14)
            };
        }

        private void Confirmar()
        {
            var selecionados = new List<int>();
            // The list is built from layer 3 down to 1: all three ticked gives [3, 2, 1]; only 1
            // and 3 ticked gives [3, 1].
            if (_n3.IsChecked == true) selecionados.Add(3);
            if (_n2.IsChecked == true) selecionados.Add(2);
            if (_n1.IsChecked == true) selecionados.Add(1);
            // Returning without setting DialogResult keeps the dialog open so the user can correct
            // the choice.
            if (selecionados.Count == 0) { MostrarErro(_erro, "Marque pelo menos uma camada."); return; }
            Selecionados = selecionados;
            Internas = _lerInternas();
            // Set last, because it closes the dialog and the caller reads the two properties
            // filled just above.
            DialogResult = true;
        }
    }
}
