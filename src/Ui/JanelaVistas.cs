/*
 * Builds a modal dialog that asks which view types to create and whether they come from
 * wall-detected blocks or from ticked scope boxes. The constructor assembles the controls and
 * keeps each checkbox paired with its key or id. Results reach the caller only through the three
 * public properties, which Confirmar fills when "Criar" is clicked. The dialog closes with a true
 * result only if the choices pass validation, so the caller should read the properties after that
 * true result.
 */
using System.Windows;
using System.Windows.Controls;

namespace TorvoVik.Ui
{
    /// <summary>Pergunta de uma vez quais tipos de vista criar e se eles saem dos
    /// blocos detectados pelas paredes ou das caixas de escopo marcadas.</summary>
    public class JanelaVistas : JanelaMelvevex
    {
        private readonly RadioButton _porCaixas;
        /// <summary>
        /// Each option key stays paired with its own checkbox, so Confirmar reads the ticked keys
        /// without depending on their position in the panel.
        /// </summary>
        private readonly List<(string chave, CheckBox caixa)> _opcoes = new();
        private readonly List<(long id, CheckBox caixa)> _caixas = new();

        /// <summary>
        /// These start empty and are filled by Confirmar on every "Criar" click, including a click
        /// that then fails validation and leaves the window open.
        /// </summary>
        public HashSet<string> OpcoesSelecionadas { get; private set; } = new();
        public bool UsarCaixasDeEscopo { get; private set; }
        public List<long> CaixasSelecionadas { get; private set; } = new();
        private readonly TextBlock _erro;

        public JanelaVistas(
            string titulo,
            string pergunta,
            IEnumerable<(string chave, string nome, string descricao, bool marcada)> opcoes,
            IEnumerable<(long id, string nome)> caixasDeEscopo)
        {
            Title = titulo;
            Width = 490;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;

            var conteudo = new StackPanel();

            var listaOpcoes = opcoes.ToList();
            if (listaOpcoes.Count > 0)
            {
                // A null question falls back to "Opções". The whole options section, separator
                // included, is skipped when no options are given.
                conteudo.Children.Add(Texto(pergunta ?? "Opções", "Titulo", new Thickness(0, 0, 0, 14)));

                foreach (var (chave, nome, descricao, marcada) in listaOpcoes)
                {
                    var caixa = new CheckBox
                    {
                        Content = Descrito(nome, descricao),
                        IsChecked = marcada,
                        Margin = new Thickness(0, 0, 0, 12),
                    };
                    _opcoes.Add((chave, caixa));
                    conteudo.Children.Add(caixa);
                }

                conteudo.Children.Add(new Separator { Margin = new Thickness(0, 4, 0, 16) });
            }

            var caixasLista = caixasDeEscopo.ToList();
            conteudo.Children.Add(Texto("Criar para", "Secao", new Thickness(0, 0, 0, 12)));

            var porBloco = new RadioButton
            {
                GroupName = "origem",
                IsChecked = true,
                Content = Descrito("Blocos detectados pelas paredes da vista", "Agrupa automaticamente as paredes próximas."),
                Margin = new Thickness(0, 0, 0, 12),
            };
            conteudo.Children.Add(porBloco);

            // With no scope boxes this radio button is disabled and never checked, so
            // UsarCaixasDeEscopo can only become true when at least one box exists.
            _porCaixas = new RadioButton
            {
                GroupName = "origem",
                IsEnabled = caixasLista.Count > 0,
                Content = Descrito(
                    "Caixas de escopo",
                    caixasLista.Count == 0
                        ? "Nenhuma caixa de escopo neste projeto."
                        : "Uma série de vistas para cada caixa marcada."),
            };
            conteudo.Children.Add(_porCaixas);

            if (caixasLista.Count > 0)
            {
                var lista = new StackPanel();
                foreach (var (id, nome) in caixasLista)
                {
                    var caixa = new CheckBox { Content = nome, IsChecked = true, Margin = new Thickness(0, 4, 0, 4) };
                    _caixas.Add((id, caixa));
                    lista.Children.Add(caixa);
                }
                var rolagem = new ScrollViewer
                {
                    Content = lista,
                    MaxHeight = 180,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                };

                var quadro = Quadro(rolagem);
                quadro.Margin = new Thickness(26, 10, 0, 0);
                // The box list starts disabled because the block radio button is the initial
                // choice. Only the Checked and Unchecked handlers below enable or disable it.
                quadro.IsEnabled = false;

                var alternar = Botao("Marcar / desmarcar todas", false);
                alternar.HorizontalAlignment = HorizontalAlignment.Left;
                alternar.Margin = new Thickness(26, 8, 0, 0);
                alternar.IsEnabled = false;
                alternar.Click += (_, _) =>
                {
                    // Ticks every box if any box is unticked, and clears all of them only when all
                    // are ticked. With 2 of 3 ticked, one click ticks all 3 and a second click
                    // clears all 3.
                    var marcar = _caixas.Any(c => c.caixa.IsChecked != true);
                    foreach (var (_, caixa) in _caixas) caixa.IsChecked = marcar;
                };

                _porCaixas.Checked += (_, _) => { quadro.IsEnabled = true; alternar.IsEnabled = true; };
                // Picking the block option unchecks this radio button through the shared "origem"
                // group, which raises Unchecked and disables the list again.
                _porCaixas.Unchecked += (_, _) => { quadro.IsEnabled = false; alternar.IsEnabled = false; };

                conteudo.Children.Add(quadro);
                conteudo.Children.Add(alternar);
            }

            _erro = Erro();

            var criar = Botao("Criar", true);
            // The flag is fixed when the window is built. If no options were offered, Confirmar
            // accepts an empty OpcoesSelecionadas.
            criar.Click += (_, _) => Confirmar(listaOpcoes.Count > 0);
            var cancelar = Botao("Cancelar", false);
            // IsCancel lets Esc or this button close the modal dialog with a false result, so the
            // properties are never filled.
            cancelar.IsCancel = true;

            MontarConteudo(conteudo,
                Linha(HorizontalAlignment.Right, new Thickness(0, 18, 0, 0), criar, cancelar),
                _erro);
        }

        private void Confirmar(bool exigeOpcao)
        {
            OpcoesSelecionadas = _opcoes.Where(o => o.caixa.IsChecked == true).Select(o => o.chave).ToHashSet();
            UsarCaixasDeEscopo = _porCaixas.IsChecked == true;
            // In block mode the ticked boxes are ignored and the list is emptied, so callers never
            // get ids when UsarCaixasDeEscopo is false.
            CaixasSelecionadas = UsarCaixasDeEscopo
                ? _caixas.Where(c => c.caixa.IsChecked == true).Select(c => c.id).ToList()
                : new List<long>();

            // The option rule is checked first, so only one message shows at a time. Example: no
            // type ticked and scope mode with zero boxes shows only the first message.
            var problema = exigeOpcao && OpcoesSelecionadas.Count == 0
                ? "Marque pelo menos um tipo de vista."
                : UsarCaixasDeEscopo && CaixasSelecionadas.Count == 0
                    ? "Marque pelo menos uma caixa de escopo."
                    : null;
            // Returning before DialogResult is set keeps the window open so the user can correct
            // the choices and click again.
            if (problema != null) { MostrarErro(_erro, problema); return; }

            DialogResult = true;
        }
    }
}
