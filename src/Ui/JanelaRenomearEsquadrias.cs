/*
 * Builds a WPF dialog that collects options for renumbering door and window type marks and keeps a
 * live preview together with the Marcas map of type id to new mark. Each change to a combo box,
 * text box or the check box calls Recalcular. Recalcular validates the numeric fields through
 * LerNumeros, then runs Processar once for doors and once for windows. Both runs add preview lines
 * and entries to the same fresh dictionary. Confirmar validates again, checks prefixes,
 * recalculates and sets DialogResult true only when Marcas has entries, so callers should read
 * Marcas and the option properties after a true result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TorvoVik.Modelo;

namespace TorvoVik.Ui
{
    /// <summary>
    /// Renumera as marcas de tipo das portas e janelas do projeto. A janela só recolhe
    /// as opções e mostra a pré-visualização.
    /// </summary>
    public class JanelaRenomearEsquadrias : JanelaMelvevex
    {
        private readonly IReadOnlyList<EsquadriaTipo> _portas;
        private readonly IReadOnlyList<EsquadriaTipo> _janelas;
        private readonly ComboBox _escopoPortas;
        private readonly ComboBox _escopoJanelas;
        private readonly ComboBox _ordem;
        private readonly TextBox _prefixoPorta;
        private readonly TextBox _prefixoJanela;
        private readonly TextBox _digitos;
        private readonly TextBox _inicio;
        private readonly CheckBox _limpar;
        private readonly TextBlock _resumo;
        private readonly TextBlock _erro;
        private readonly StackPanel _previa = new StackPanel();

        /// <summary>Selecionado: "Todas as carregadas", "Somente as usadas no projeto" ou "Não renomear".</summary>
        public string  EscopoPortas   => (string)_escopoPortas.SelectedItem;
        public string  EscopoJanelas  => (string)_escopoJanelas.SelectedItem;
        public string  Ordem          => (string)_ordem.SelectedItem;
        public string  PrefixoPorta   => _prefixoPorta.Text.Trim();
        public string  PrefixoJanela  => _prefixoJanela.Text.Trim();
        /// <summary>
        /// Digitos and Inicio start from the preferences and change only when LerNumeros succeeds,
        /// so while a text box holds invalid input they keep the last valid values.
        /// </summary>
        public int     Digitos        { get; private set; }
        public int     Inicio         { get; private set; }
        public bool    LimparNaoUsadas => _limpar.IsChecked == true;
        /// <summary>Id do tipo -> marca nova. Marca vazia apaga a marca anterior.</summary>
        public Dictionary<long, string> Marcas { get; private set; } = new Dictionary<long, string>();

        public JanelaRenomearEsquadrias(IReadOnlyList<EsquadriaTipo> portas,
                                        IReadOnlyList<EsquadriaTipo> janelas,
                                        PreferenciasEsquadrias preferencias)
        {
            _portas  = portas;
            _janelas = janelas;
            Digitos  = preferencias.Digitos;
            Inicio   = preferencias.Inicio;

            Title     = "Renomear Esquadrias";
            Width     = 880;
            Height    = 700;
            MinWidth  = 820;
            MinHeight = 520;

            // Combo falls back to the first item when the saved preference text is not one of the
            // listed options.
            _escopoPortas  = Combo(EscoposEsquadria.Todos, preferencias.EscopoPortas);
            _escopoJanelas = Combo(EscoposEsquadria.Todos, preferencias.EscopoJanelas);
            _ordem         = Combo(OrdensEsquadria.Todas,  preferencias.Ordem);
            _prefixoPorta  = new TextBox { Text = preferencias.PrefixoPorta };
            _prefixoJanela = new TextBox { Text = preferencias.PrefixoJanela };
            _digitos       = new TextBox { Text = preferencias.Digitos.ToString(CultureInfo.InvariantCulture) };
            _inicio        = new TextBox { Text = preferencias.Inicio.ToString(CultureInfo.InvariantCulture) };
            _limpar        = new CheckBox
            {
                IsChecked = preferencias.LimparNaoUsadas,
                Margin    = new Thickness(0, 16, 0, 0),
                Content   = Descrito("Apagar a marca de tipo das famílias não usadas",
                                     "Evita o aviso de marcas de tipo duplicadas quando só as usadas são renumeradas."),
            };

            // Handlers are attached only after every control already holds its preference value,
            // so building the controls triggers no recalculation; the explicit Recalcular call at
            // the end of the constructor produces the first preview.
            foreach (var combo in new[] { _escopoPortas, _escopoJanelas, _ordem })
                combo.SelectionChanged += (_, _) => Recalcular();
            foreach (var caixa in new[] { _prefixoPorta, _prefixoJanela, _digitos, _inicio })
                caixa.TextChanged += (_, _) => Recalcular();
            _limpar.Checked   += (_, _) => Recalcular();
            _limpar.Unchecked += (_, _) => Recalcular();

            var opcoes = new StackPanel { Margin = new Thickness(0, 0, 22, 0) };

            opcoes.Children.Add(Texto("Portas", "Secao", new Thickness(0, 0, 0, 8)));
            // A type counts as in use when Instancias is above zero, the same test Processar
            // applies for the used-only scope.
            opcoes.Children.Add(Texto($"{portas.Count} tipo(s) carregado(s), {portas.Count(p => p.Instancias > 0)} em uso",
                                      "Secundario", new Thickness(0, 0, 0, 6)));
            opcoes.Children.Add(_escopoPortas);
            opcoes.Children.Add(Rotulado("Prefixo", _prefixoPorta, new Thickness(0, 10, 0, 0)));

            opcoes.Children.Add(Texto("Janelas", "Secao", new Thickness(0, 22, 0, 8)));
            opcoes.Children.Add(Texto($"{janelas.Count} tipo(s) carregado(s), {janelas.Count(j => j.Instancias > 0)} em uso",
                                      "Secundario", new Thickness(0, 0, 0, 6)));
            opcoes.Children.Add(_escopoJanelas);
            opcoes.Children.Add(Rotulado("Prefixo", _prefixoJanela, new Thickness(0, 10, 0, 0)));

            opcoes.Children.Add(Texto("Numeração", "Secao", new Thickness(0, 22, 0, 8)));
            var linha = new Grid();
            linha.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            linha.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var campoDigitos = Rotulado("Dígitos", _digitos, new Thickness(0, 0, 10, 0));
            var campoInicio  = Rotulado("Começar em", _inicio, new Thickness(0));
            Grid.SetColumn(campoDigitos, 0);
            Grid.SetColumn(campoInicio, 1);
            linha.Children.Add(campoDigitos);
            linha.Children.Add(campoInicio);
            opcoes.Children.Add(linha);
            opcoes.Children.Add(Rotulado("Ordem", _ordem, new Thickness(0, 12, 0, 0)));
            opcoes.Children.Add(_limpar);

            var previa = new StackPanel();
            previa.Children.Add(Texto("Como vai ficar", "Secao", new Thickness(0, 0, 0, 8)));
            var arrasto = new ScrollViewer { Content = _previa, Height = 420, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            previa.Children.Add(Quadro(arrasto));
            // Recalcular fills this summary with counts or with a validation message, and
            // Confirmar reuses that message as its error text.
            _resumo = Texto(string.Empty, "Secundario", new Thickness(0, 8, 0, 0));
            previa.Children.Add(_resumo);

            var miolo = new Grid();
            miolo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            miolo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) });
            Grid.SetColumn(opcoes, 0);
            Grid.SetColumn(previa, 1);
            miolo.Children.Add(opcoes);
            miolo.Children.Add(previa);

            _erro = Erro();
            var confirmar = Botao("Renomear", true);
            confirmar.Click += (_, _) => Confirmar();
            var cancelar = Botao("Cancelar", false);
            // With IsCancel set, WPF closes the modal dialog with a false result on this button or
            // Esc, so it needs no click handler.
            cancelar.IsCancel = true;

            var conteudo = new StackPanel();
            conteudo.Children.Add(miolo);
            MontarConteudo(conteudo, Linha(HorizontalAlignment.Right, new Thickness(0, 18, 0, 0), new UIElement[] { confirmar, cancelar }), _erro);
            Recalcular();
        }

        private void Recalcular()
        {
            _previa.Children.Clear();
            // A new dictionary on every pass keeps entries from earlier option sets out; if the
            // numbers are invalid it returns with Marcas empty and the preview cleared.
            Marcas = new Dictionary<long, string>();
            if (!LerNumeros())
                return;

            int renomeadas = Processar(_portas, EscopoPortas, PrefixoPorta, "PORTAS");
            renomeadas    += Processar(_janelas, EscopoJanelas, PrefixoJanela, "JANELAS");
            // Empty values are the marks to be erased, so they are counted apart from the renamed
            // types returned by Processar.
            int limpezas   = Marcas.Count(m => m.Value.Length == 0);
            _resumo.Text   = $"{renomeadas} tipo(s) renomeado(s)"
                           + (limpezas > 0 ? $" · {limpezas} marca(s) apagada(s)" : string.Empty);
            if (_previa.Children.Count == 0)
                _previa.Children.Add(Texto("Nada a renomear com as opções atuais.", "Secundario"));
        }

        /// <summary>
        /// Returns how many types received a new mark; cleared types are not counted. Any scope
        /// text other than the two checked labels is treated as used only. Numbering restarts at
        /// Inicio for each call, so doors and windows each begin at the same number.
        /// </summary>
        private int Processar(IReadOnlyList<EsquadriaTipo> tipos, string escopo, string prefixo, string titulo)
        {
            if (escopo == "Não renomear")
                return 0;

            var selecionados = escopo == "Todas as carregadas"
                ? tipos.ToList()
                : tipos.Where(t => t.Instancias > 0).ToList();
            if (selecionados.Count == 0)
                return 0;

            var ordenados = Ordenar(selecionados);
            // The first heading gets no top margin and later headings get 14, so the window
            // heading is spaced only when a door section precedes it.
            _previa.Children.Add(Texto(titulo, "Secao",
                new Thickness(0, _previa.Children.Count == 0 ? 0 : 14, 0, 6)));

            int numero = Inicio;
            foreach (var tipo in ordenados)
            {
                // PadLeft only widens: with prefix P, Digitos 2 and Inicio 1, three types give
                // P01, P02, P03, but number 105 stays P105.
                string marca = prefixo + numero.ToString(CultureInfo.InvariantCulture).PadLeft(Digitos, '0');
                // The indexer assignment overwrites an existing entry for the same Id instead of
                // throwing.
                Marcas[tipo.Id] = marca;
                numero++;

                string antiga = string.IsNullOrWhiteSpace(tipo.MarcaAtual) ? "sem marca" : tipo.MarcaAtual;
                _previa.Children.Add(Texto(
                    $"{marca}  ←  {tipo.Familia} : {tipo.Tipo}   ({antiga}, {tipo.Instancias} no projeto)",
                    "Secundario", new Thickness(0, 2, 0, 2)));
            }

            // Tipo sem uso, quando as usadas são renumeradas, fica com marca repetida. Oferece
            // apagar a marca antiga em vez de deixar o aviso de duplicata assombrar o arquivo.
            if (escopo == "Somente as usadas no projeto" && LimparNaoUsadas)
            {
                // Only unused types that still carry a non-blank mark are cleared, since blank
                // ones need no change; this runs only after at least one used type was selected,
                // because of the earlier early return.
                foreach (var tipo in tipos.Where(t => t.Instancias == 0 && !string.IsNullOrWhiteSpace(t.MarcaAtual)).ToList())
                {
                    Marcas[tipo.Id] = string.Empty;
                    _previa.Children.Add(Texto(
                        $"(apagar {tipo.MarcaAtual})  ←  {tipo.Familia} : {tipo.Tipo}   (sem uso)",
                        "Secundario", new Thickness(0, 2, 0, 2)));
                }
            }
            return selecionados.Count;
        }

        private List<EsquadriaTipo> Ordenar(List<EsquadriaTipo> tipos)
        {
            // Any Ordem other than the width label falls to name order. The width order breaks
            // ties with the default culture-sensitive, case-sensitive comparison, while the name
            // order ignores case.
            return Ordem == "Por largura (da menor para a maior)"
                ? tipos.OrderBy(t => t.LarguraMm).ThenBy(t => t.Familia)
                       .ThenBy(t => t.Tipo).ToList()
                : tipos.OrderBy(t => t.Familia, StringComparer.CurrentCultureIgnoreCase)
                       .ThenBy(t => t.Tipo, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        private bool LerNumeros()
        {
            // NumberStyles.Integer accepts surrounding whitespace and a leading sign; the range
            // check limits padding to 1 through 4 digits. The message goes to _resumo rather than
            // the error area.
            if (!int.TryParse(_digitos.Text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int digitos) || digitos < 1 || digitos > 4)
            {
                _resumo.Text = "Dígitos deve ser um número de 1 a 4.";
                return false;
            }
            // Leading zeros are accepted, so "007" starts numbering at 7; negative values are
            // rejected.
            if (!int.TryParse(_inicio.Text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int inicio) || inicio < 0)
            {
                _resumo.Text = "\"Começar em\" deve ser um número inteiro a partir de 0.";
                return false;
            }
            Digitos = digitos;
            Inicio  = inicio;
            return true;
        }

        private void Confirmar()
        {
            // The previous error is hidden first so that only the outcome of this attempt is
            // shown.
            _erro.Visibility = Visibility.Collapsed;
            if (!LerNumeros())
            {
                MostrarErro(_erro, _resumo.Text);
                return;
            }
            // The preview accepts a blank prefix, so this is the only step that requires one, and
            // only for a group that is actually being renamed.
            if (EscopoPortas != "Não renomear" && PrefixoPorta.Length == 0)
            {
                MostrarErro(_erro, "Digite o prefixo das portas, por exemplo P.");
                return;
            }
            if (EscopoJanelas != "Não renomear" && PrefixoJanela.Length == 0)
            {
                MostrarErro(_erro, "Digite o prefixo das janelas, por exemplo J.");
                return;
            }
            // Recalculating here makes Marcas match the current inputs exactly before the dialog
            // closes.
            Recalcular();
            // Marcas is empty only when neither group selected any type, because clearing entries
            // are added only after a selection exists.
            if (Marcas.Count == 0)
            {
                MostrarErro(_erro, "Nada a renomear com as opções atuais.");
                return;
            }
            // Setting DialogResult closes a window shown with ShowDialog and returns true to the
            // caller.
            DialogResult = true;
        }

        private static ComboBox Combo(IReadOnlyList<string> itens, string selecionado)
        {
            // SelectedItem returns the selected string from this list, which the public properties
            // cast back to string.
            var combo = new ComboBox { ItemsSource = itens.ToList() };
            int indice = itens.ToList().IndexOf(selecionado);
            combo.SelectedIndex = indice >= 0 ? indice : 0;
            return combo;
        }

        /// <summary>
        /// Stacks a label above the control and applies the margin to the whole block, so the pair
        /// is spaced as a unit.
        /// </summary>
        private StackPanel Rotulado(string rotulo, Control campo, Thickness margem)
        {
            var bloco = new StackPanel { Margin = margem };
            bloco.Children.Add(Texto(rotulo, "Rotulo"));
            bloco.Children.Add(campo);
            return bloco;
        }
    }
}
