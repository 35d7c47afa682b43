/*
 * Builds a dialog where the user checks several floor plans and one set of dimension layers that
 * applies to all of them. The left column holds one check box per incoming view, plus a text
 * filter and a toggle that act only on the boxes currently visible. The right column holds the
 * three outer layers and the inner-dimension choice. Confirmar validates the choices and fills
 * Camadas and Internas and sets DialogResult only when at least one plan and one layer are
 * checked, so callers should read the results after a true result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TorvoVik.Modelo;

namespace TorvoVik.Ui
{
    /// <summary>
    /// Cota várias plantas em uma única execução. As camadas escolhidas valem para todas as
    /// plantas marcadas; cada planta usa o espaçamento do estilo de cota e a própria escala.
    /// </summary>
    public class JanelaCotarEmMassa : JanelaMelvevex
    {
        /// <summary>
        /// Ids of the checked plans, in the order the views were passed in.
        /// </summary>
        public List<long> Vistas { get; private set; } = new();
        /// <summary>
        /// Layer numbers chosen, listed from 3 down to 1.
        /// </summary>
        public List<int> Camadas { get; private set; } = new();
        public ModoCotasInternas Internas { get; private set; }

        /// <summary>
        /// One entry per incoming view, at the same index as in the constructor's list; the filter
        /// handler depends on this to read each name by index.
        /// </summary>
        private readonly List<(long Id, CheckBox Caixa)> _vistas = new();
        private readonly CheckBox _n1, _n2, _n3;
        private readonly TextBlock _erro;
        /// <summary>
        /// Reader handed back by EscolhaCotasInternas, called only on a successful confirmation.
        /// </summary>
        private readonly Func<ModoCotasInternas> _lerInternas;

        public JanelaCotarEmMassa(IReadOnlyList<VistaParaCotar> vistas)
        {
            Title = "Cotar em Massa";
            Width = 820; Height = 720;
            MinWidth = 760; MinHeight = 500;

            // --- as plantas (lado esquerdo)
            var lista = new StackPanel();
            foreach (var vista in vistas)
            {
                var caixa = new CheckBox
                {
                    Content = Descrito(vista.Nome, vista.Detalhe),
                    Margin = new Thickness(0, 4, 0, 4),
                };
                _vistas.Add((vista.Id, caixa));
                lista.Children.Add(caixa);
            }
            // With no views nothing can be checked, so Confirmar always shows the plan error.
            if (_vistas.Count == 0)
                lista.Children.Add(Texto("Nenhuma planta baixa no projeto.", "Secundario"));

            var filtro = new TextBox();
            filtro.TextChanged += (_, _) =>
            {
                // A blank term shows every plan; otherwise a plan stays visible when its name
                // contains the term, ignoring case under the current culture, e.g. "sup" keeps
                // "Pavimento Superior". Hiding a box does not uncheck it.
                var termo = filtro.Text.Trim();
                for (var i = 0; i < _vistas.Count; i++)
                    _vistas[i].Caixa.Visibility = termo.Length == 0
                        || vistas[i].Nome.Contains(termo, StringComparison.CurrentCultureIgnoreCase)
                        ? Visibility.Visible : Visibility.Collapsed;
            };

            var marcarTodas = Botao("Marcar / desmarcar visíveis", false);
            marcarTodas.HorizontalAlignment = HorizontalAlignment.Left;
            marcarTodas.Margin = new Thickness(0, 8, 0, 8);
            marcarTodas.Click += (_, _) =>
            {
                // Havendo algo visível desmarcado, marca tudo — do contrário, desmarca.
                var visiveis = _vistas.Where(v => v.Caixa.Visibility == Visibility.Visible).ToList();
                // An indeterminate box also counts as unchecked. With three visible boxes, two
                // checked, a click checks all three; the next click unchecks all three. Hidden
                // boxes are left alone.
                var marcar = visiveis.Any(v => v.Caixa.IsChecked != true);
                foreach (var vis in visiveis) vis.Caixa.IsChecked = marcar;
            };

            var plantas = new StackPanel { Margin = new Thickness(0, 0, 22, 0) }; // respiro antes das camadas
            plantas.Children.Add(Texto($"Plantas do projeto ({vistas.Count})", "Secao", new Thickness(0, 0, 0, 8)));
            plantas.Children.Add(Texto("Filtrar", "Rotulo"));
            plantas.Children.Add(filtro);
            plantas.Children.Add(marcarTodas);

            var rolagem = new ScrollViewer
            {
                Content = lista,
                Height = 360,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
            plantas.Children.Add(Quadro(rolagem));

            // --- as camadas, aplicadas a todas as plantas marcadas (lado direito)
            _n1 = Opcao("Nível 1 — Estrutura externa", "Apenas a dimensão total de cada fachada.");
            _n2 = Opcao("Nível 2 — Paredes da fachada", "Cada parede que encosta na fachada, sem portas e janelas.");
            _n3 = Opcao("Nível 3 — Esquadrias", "Larguras e posições de portas e janelas.");
            _n1.IsChecked = true;
            _n2.IsChecked = true;

            var camadas = new StackPanel();
            camadas.Children.Add(Texto("Por fora da construção", "Secao", new Thickness(0, 0, 0, 12)));
            camadas.Children.Add(_n1);
            camadas.Children.Add(_n2);
            camadas.Children.Add(_n3);
            camadas.Children.Add(Texto("Por dentro da construção", "Secao", new Thickness(0, 6, 0, 12)));
            camadas.Children.Add(EscolhaCotasInternas(out _lerInternas));
            camadas.Children.Add(Texto(
                "As mesmas camadas do Cotar Planta, aplicadas em todas as plantas marcadas. Cada planta usa"
                + " o espaçamento do estilo de cota e a própria escala.", "Secundario", new Thickness(0, 8, 0, 0)));

            // --- duas colunas: plantas à esquerda, camadas à direita
            var duasColunas = new Grid();
            // Star widths split the space 1.3 to 1.0, about 57% for the plan list.
            duasColunas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.3, GridUnitType.Star) });
            duasColunas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
            Grid.SetColumn(plantas, 0);
            Grid.SetColumn(camadas, 1);
            duasColunas.Children.Add(plantas);
            duasColunas.Children.Add(camadas);

            _erro = Erro();
            var confirmar = Botao("Cotar", true);
            confirmar.Click += (_, _) => Confirmar();
            var cancelar = Botao("Cancelar", false);
            // Esc or this button closes the dialog without running Confirmar.
            cancelar.IsCancel = true;

            var conteudo = new StackPanel();
            conteudo.Children.Add(duasColunas);
            MontarConteudo(conteudo, Linha(HorizontalAlignment.Right, new Thickness(0, 18, 0, 0), confirmar, cancelar), _erro);
        }

        private CheckBox Opcao(string titulo, string descricao) => new()
        {
            Content = Descrito(titulo, descricao),
            Margin = new Thickness(0, 0, 0, 14),
        };

        private void Confirmar()
        {
            _erro.Visibility = Visibility.Collapsed;
            // Reads every box, visible or not, so a checked plan hidden by the filter is still
            // included.
            Vistas = _vistas.Where(v => v.Caixa.IsChecked == true).Select(v => v.Id).ToList();
            // On failure the dialog stays open and DialogResult is not set.
            if (Vistas.Count == 0) { MostrarErro(_erro, "Marque pelo menos uma planta."); return; }

            // Layers go in from 3 down to 1; with levels 1 and 3 checked, Camadas becomes [3, 1].
            var camadas = new List<int>();
            if (_n3.IsChecked == true) camadas.Add(3);
            if (_n2.IsChecked == true) camadas.Add(2);
            if (_n1.IsChecked == true) camadas.Add(1);
            if (camadas.Count == 0) { MostrarErro(_erro, "Marque pelo menos uma camada de cota."); return; }

            Camadas = camadas;
            Internas = _lerInternas();
            DialogResult = true;
        }
    }
}
