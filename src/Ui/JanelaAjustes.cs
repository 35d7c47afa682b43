/*
 * A WPF settings dialog that edits the AjustesGerais object it receives, and changes it directly
 * rather than a copy. It covers company profiles, numeric limits for the norm check, the family
 * library folder and the tab-colouring option. A list of four groups on the left swaps which panel
 * the scroll area on the right shows. Every company is edited through one shared set of text
 * boxes. Trocar writes them into the outgoing company with Guardar before Mostrar loads the next
 * one, and _trocando silences the event handlers while code fills controls. Confirmar validates
 * and stores the norm limits, saves the shown company and closes the dialog with DialogResult
 * true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using TorvoVik.Modelo;

namespace TorvoVik.Ui
{
    /// <summary>Janela de Ajustes Gerais: empresas, normas e biblioteca.</summary>
    public class JanelaAjustes : JanelaMelvevex
    {
        private readonly AjustesGerais _ajustes;
        /// <summary>
        /// Index into Empresas of the company whose data currently fills the shared text boxes.
        /// </summary>
        private int _atual;
        /// <summary>
        /// Index of the company marked as default; it is copied to EmpresaPadrao only in Confirmar.
        /// </summary>
        private int _padrao;
        private readonly ComboBox _qual;
        private readonly CheckBox _ehPadrao;
        /// <summary>
        /// True while code fills the combo or the fields, so the SelectionChanged and
        /// Checked/Unchecked handlers ignore changes that did not come from the user.
        /// </summary>
        private bool _trocando;

        /// <summary>
        /// These boxes belong to no single company: their contents are those of company _atual
        /// until Guardar copies them back.
        /// </summary>
        private readonly TextBox _empresa, _cnpj, _responsavel, _registro, _telefone, _email, _site;
        private readonly TextBlock _logo;
        private readonly Image _amostraLogo = new Image { Stretch = Stretch.Uniform, Height = 54, HorizontalAlignment = HorizontalAlignment.Left };
        private readonly TextBox _cor;
        private readonly Border _amostraCor;

        private readonly TextBox _peDireito, _larguraPorta, _larguraPortaBanheiro, _larguraCorredor,
            _areaDormitorio, _areaBanheiro, _ladoMinimo;
        private readonly TextBlock _erro;
        private readonly TextBlock _pastaBiblioteca;
        private readonly CheckBox _colorirAbas;
        /// <summary>
        /// Logo path of the shown company, held here until Guardar stores it; empty means no logo.
        /// </summary>
        private string _caminhoLogo = string.Empty;

        /// <summary>
        /// Stays null unless Confirmar passes validation, in which case it is the same object that
        /// was passed in.
        /// </summary>
        public AjustesGerais Resultado { get; private set; }

        /// <param name="grupoInicial">
        /// Grupo aberto ao entrar (0 = Empresas, 1 = Biblioteca de famílias).
        /// </param>
        public JanelaAjustes(AjustesGerais ajustes, int grupoInicial = 0)
        {
            _ajustes = ajustes;
            Title = "Ajustes Gerais";
            Width = 900; Height = 700; MinWidth = 780; MinHeight = 520;
            // Both start at the saved default, so the dialog opens on that company; EmpresaPadrao
            // must be a valid index into Empresas, because Mostrar and the combo use it directly.
            _atual = _padrao = ajustes.EmpresaPadrao;

            _empresa = Campo(""); _cnpj = Campo("");
            _responsavel = Campo(""); _registro = Campo("");
            _telefone = Campo(""); _email = Campo(""); _site = Campo("");

            _qual = new ComboBox();
            _qual.SelectionChanged += (_, _) => Trocar();
            _ehPadrao = new CheckBox { Content = "Usar esta empresa como padrão nos documentos", Margin = new Thickness(0, 8, 0, 0) };
            // Checking the box makes the shown company the default.
            _ehPadrao.Checked += (_, _) => { if (!_trocando) _padrao = _atual; };
            // The box cannot be cleared on the default company: unchecking it there re-checks it,
            // so the default only moves when another company is checked.
            _ehPadrao.Unchecked += (_, _) => { if (!_trocando && _padrao == _atual) _ehPadrao.IsChecked = true; };

            var painelEmpresa = new StackPanel();
            painelEmpresa.Children.Add(Texto("Empresas", "Secao", new Thickness(0, 0, 0, 6)));
            painelEmpresa.Children.Add(Texto("Cadastre até 3. Na hora de gerar um documento você escolhe qual usar.",
                "Secundario", new Thickness(0, 0, 0, 10)));
            painelEmpresa.Children.Add(_qual);
            painelEmpresa.Children.Add(_ehPadrao);
            painelEmpresa.Children.Add(Rotulado("Nome da empresa", _empresa, new Thickness(0, 14, 0, 0)));
            painelEmpresa.Children.Add(Rotulado("CNPJ", _cnpj, new Thickness(0, 10, 0, 0)));
            painelEmpresa.Children.Add(Rotulado("Responsável técnico", _responsavel, new Thickness(0, 10, 0, 0)));
            painelEmpresa.Children.Add(Rotulado("CREA / CAU", _registro, new Thickness(0, 10, 0, 0)));
            painelEmpresa.Children.Add(Rotulado("Telefone", _telefone, new Thickness(0, 10, 0, 0)));
            painelEmpresa.Children.Add(Rotulado("E-mail", _email, new Thickness(0, 10, 0, 0)));
            painelEmpresa.Children.Add(Rotulado("Site", _site, new Thickness(0, 10, 0, 0)));

            painelEmpresa.Children.Add(Texto("Logo", "Secao", new Thickness(0, 20, 0, 8)));
            _logo = Texto("Nenhum arquivo escolhido.", "Secundario");
            var logoEscolher = Botao("Escolher imagem…", false); logoEscolher.Margin = new Thickness(0);
            logoEscolher.HorizontalAlignment = HorizontalAlignment.Left;
            logoEscolher.Click += (_, _) => EscolherLogo();
            var logoRemover = Botao("Remover", false);
            // Clears only the pending path and the preview; the company itself changes when
            // Guardar runs on switch or save.
            logoRemover.Click += (_, _) => { _caminhoLogo = ""; _logo.Text = "Nenhum arquivo escolhido."; _amostraLogo.Source = null; };
            painelEmpresa.Children.Add(Linha(HorizontalAlignment.Left, new Thickness(0), logoEscolher, logoRemover));
            painelEmpresa.Children.Add(_logo);
            painelEmpresa.Children.Add(_amostraLogo);

            painelEmpresa.Children.Add(Texto("Cor dos relatórios", "Secao", new Thickness(0, 20, 0, 8)));
            _amostraCor = new Border { Width = 40, Height = 28, CornerRadius = new CornerRadius(5), BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 10, 0) };
            _amostraCor.SetResourceReference(Border.BorderBrushProperty, "BordaForte");
            _cor = new TextBox { Width = 120, VerticalAlignment = VerticalAlignment.Center };
            // Each keystroke re-parses the text so the swatch follows the typed colour.
            _cor.TextChanged += (_, _) => AtualizarCor();
            painelEmpresa.Children.Add(Linha(HorizontalAlignment.Left, new Thickness(0), _amostraCor, _cor));

            // Fields are filled first, then the combo is built; AtualizarLista sets SelectedIndex
            // under _trocando, so Trocar does not fire during construction.
            Mostrar(_atual);
            AtualizarLista();

            // Campo(double) formats in the current culture with up to two decimals, and Confirmar
            // accepts that comma form back.
            _peDireito = Campo(ajustes.PeDireitoMinimoM);
            _larguraPorta = Campo(ajustes.LarguraPortaMinimaM);
            _larguraPortaBanheiro = Campo(ajustes.LarguraPortaBanheiroMinimaM);
            _larguraCorredor = Campo(ajustes.LarguraCorredorMinimaM);
            _areaDormitorio = Campo(ajustes.AreaMinimaDormitorioM2);
            _areaBanheiro = Campo(ajustes.AreaMinimaBanheiroM2);
            _ladoMinimo = Campo(ajustes.LadoMinimoAmbienteM);

            var painelNormas = new StackPanel();
            painelNormas.Children.Add(Texto("Verificação de normas", "Secao", new Thickness(0, 0, 0, 10)));
            painelNormas.Children.Add(Texto("Limites usados pela ferramenta Verificar Normas. Os valores iniciais seguem "
                + "a NBR 9050 e os códigos de obra mais comuns; confira o código do seu município antes de usar em aprovação.",
                "Secundario", new Thickness(0, 0, 0, 12)));
            painelNormas.Children.Add(Rotulado("Pé-direito mínimo (m)", _peDireito));
            painelNormas.Children.Add(Rotulado("Largura mínima de porta (m)", _larguraPorta, new Thickness(0, 10, 0, 0)));
            painelNormas.Children.Add(Rotulado("Largura mínima de porta de banheiro (m)", _larguraPortaBanheiro, new Thickness(0, 10, 0, 0)));
            painelNormas.Children.Add(Rotulado("Largura mínima de corredor (m)", _larguraCorredor, new Thickness(0, 10, 0, 0)));
            painelNormas.Children.Add(Rotulado("Área mínima de dormitório (m²)", _areaDormitorio, new Thickness(0, 10, 0, 0)));
            painelNormas.Children.Add(Rotulado("Área mínima de banheiro (m²)", _areaBanheiro, new Thickness(0, 10, 0, 0)));
            painelNormas.Children.Add(Rotulado("Menor lado de ambiente (m)", _ladoMinimo, new Thickness(0, 10, 0, 0)));

            // Biblioteca de famílias: pasta, zip e importar.
            _pastaBiblioteca = Texto("", "Secundario", new Thickness(0, 0, 0, 8));
            MostrarPastaDaBiblioteca();
            var escolher = Botao("Escolher pasta…", false); escolher.Margin = new Thickness(0);
            escolher.Click += (_, _) =>
            {
                // With no folder yet a fresh picker opens; otherwise the current path is handed to
                // Trocar. A null result leaves everything as it was.
                var pasta = string.IsNullOrWhiteSpace(_ajustes.PastaBiblioteca)
                    ? PastaDaBiblioteca.Escolher(null)
                    : PastaDaBiblioteca.Trocar(_ajustes.PastaBiblioteca);
                if (pasta == null) return;                              // cancelou no diálogo
                // Written to the settings object at once, not on Save.
                _ajustes.PastaBiblioteca = pasta;
                MostrarPastaDaBiblioteca();
            };
            var compactar = Botao("Compactar (.zip)", false);
            compactar.Click += (_, _) => { if (TemPastaDaBiblioteca()) PastaDaBiblioteca.Compactar(_ajustes.PastaBiblioteca); };
            var importar = Botao("Importar (.zip)", false);
            importar.Click += (_, _) =>
            {
                if (TemPastaDaBiblioteca()) PastaDaBiblioteca.Importar(_ajustes.PastaBiblioteca);
                // Runs even when the folder check fails, so the label is refreshed and shows new
                // family and category counts after an import.
                MostrarPastaDaBiblioteca();
            };

            var painelBiblioteca = new StackPanel();
            painelBiblioteca.Children.Add(Texto("Biblioteca de famílias", "Secao", new Thickness(0, 0, 0, 8)));
            painelBiblioteca.Children.Add(Texto("Pasta onde o Extrair Famílias guarda as famílias, uma subpasta por "
                + "categoria, e de onde o Minha Biblioteca lê. Compactar gera um .zip para levar a biblioteca a outro "
                + "computador; lá, use Importar.", "Secundario", new Thickness(0, 0, 0, 10)));
            painelBiblioteca.Children.Add(_pastaBiblioteca);
            painelBiblioteca.Children.Add(Linha(HorizontalAlignment.Left, new Thickness(0), escolher, compactar, importar));

            _colorirAbas = new CheckBox
            {
                IsChecked = ajustes.ColorirAbas,
                Content = Descrito("Colorir as abas por arquivo",
                    "Com dois ou mais arquivos abertos, as abas de vista de cada projeto ou família ganham uma cor. "
                   + "A aba ativa fica com a cor cheia e as outras do mesmo arquivo, com a cor mais apagada."),
            };
            var painelInterface = new StackPanel();
            painelInterface.Children.Add(Texto("Interface do Revit", "Secao", new Thickness(0, 0, 0, 10)));
            painelInterface.Children.Add(_colorirAbas);
            painelInterface.Children.Add(Texto("Gratuito, não precisa de login. Vale assim que você salvar, sem "
                + "reiniciar o Revit. Se você já usa outro plugin que colore as abas, deixe ligado em um só.",
                "Secundario", new Thickness(0, 12, 0, 0)));

            // Grupos, cada um com o seu conjunto de campos.
            var grupos = new (string Rotulo, string Dica, FrameworkElement Painel)[]
            {
                ("Empresas", "Cabeçalho dos documentos", painelEmpresa),
                ("Biblioteca de famílias", "Pasta, compactar e importar", painelBiblioteca),
                ("Verificação de normas", "Limites do Verificar Normas", painelNormas),
                ("Interface do Revit", "Abas coloridas por arquivo", painelInterface),
            };

            var area = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Padding = new Thickness(0, 0, 6, 0),
            };

            // Mostra o painel do grupo à direita e destaca o item escolhido na lista.
            var itens = new List<Border>();
            // Captures area and itens; the loop below fills itens before the first call.
            void Selecionar(int indice)
            {
                area.Content = grupos[indice].Painel;
                area.ScrollToTop();
                for (int i = 0; i < itens.Count; i++)
                {
                    // The selected item uses the "Selecao" resource by reference, so it follows
                    // theme changes; the others go transparent.
                    if (i == indice) itens[i].SetResourceReference(Border.BackgroundProperty, "Selecao");
                    else itens[i].Background = Brushes.Transparent;
                }
            }

            // Cada item é um Border com o rótulo e a dica dentro e clique na borda.
            var lista = new StackPanel { Width = 230, Margin = new Thickness(0, 0, 24, 0) };
            for (int i = 0; i < grupos.Length; i++)
            {
                // Copy of the loop variable so each click handler keeps its own group index
                // instead of the final value of i.
                int indice = i;
                var item = new Border
                {
                    Child = Descrito(grupos[i].Rotulo, grupos[i].Dica),
                    Padding = new Thickness(12, 9, 12, 10),
                    Margin = new Thickness(0, 0, 0, 4),
                    CornerRadius = new CornerRadius(6),
                    Background = Brushes.Transparent,
                    Cursor = System.Windows.Input.Cursors.Hand,
                };
                item.MouseLeftButtonUp += (_, _) => Selecionar(indice);
                itens.Add(item);
                lista.Children.Add(item);
            }
            // Clamping keeps bad values usable: -1 opens Empresas and 9 opens Interface do Revit.
            Selecionar(Math.Clamp(grupoInicial, 0, grupos.Length - 1));

            _erro = Erro();

            var salvar = Botao("Salvar", true);
            salvar.Click += (_, _) => Confirmar();
            var cancelar = Botao("Cancelar", false); cancelar.IsCancel = true;
            var rodape = Linha(HorizontalAlignment.Right, new Thickness(0, 18, 0, 0), salvar, cancelar);

            var raiz = new DockPanel { Margin = new Thickness(22, 20, 22, 18) };
            // DockPanel docks children in the order they are added: footer first, then the error
            // line above it, the list on the left, and area, added last, filling the rest.
            DockPanel.SetDock(rodape, Dock.Bottom);
            DockPanel.SetDock(_erro, Dock.Bottom);
            DockPanel.SetDock(lista, Dock.Left);
            raiz.Children.Add(rodape);
            raiz.Children.Add(_erro);
            raiz.Children.Add(lista);
            raiz.Children.Add(area);
            Content = raiz;
        }

        private void AtualizarLista()
        {
            _trocando = true;
            // Labels read, for example, "1 · em branco  (padrão)" for a blank default in slot 0,
            // "2 · sem nome" for a filled company with no name, or the number and name otherwise.
            _qual.ItemsSource = _ajustes.Empresas
                .Select((e, i) => $"{i + 1} · {(e.Vazia ? "em branco" : string.IsNullOrWhiteSpace(e.Nome) ? "sem nome" : e.Nome)}"
                    + (i == _padrao ? "  (padrão)" : ""))
                .ToList();
            // Replacing ItemsSource clears the selection, so it is restored to the shown company
            // while _trocando stops Trocar from reacting.
            _qual.SelectedIndex = _atual;
            _trocando = false;
        }

        private void Trocar()
        {
            // Ignores code-driven changes, the -1 index seen while the list is rebuilt, and
            // picking the company already shown.
            if (_trocando || _qual.SelectedIndex < 0 || _qual.SelectedIndex == _atual) return;
            // The outgoing company must be saved before Mostrar overwrites the boxes, or its edits
            // are lost. The list is rebuilt afterwards so a renamed company shows its new name.
            Guardar(_atual);
            _atual = _qual.SelectedIndex;
            Mostrar(_atual);
            AtualizarLista();
        }

        private void Guardar(int posicao)
        {
            var e = _ajustes.Empresas[posicao];
            // All text is trimmed; an empty colour box falls back to "#8B7CF6".
            e.Nome = _empresa.Text.Trim(); e.Cnpj = _cnpj.Text.Trim();
            e.Responsavel = _responsavel.Text.Trim(); e.Registro = _registro.Text.Trim();
            e.Telefone = _telefone.Text.Trim(); e.Email = _email.Text.Trim(); e.Site = _site.Text.Trim();
            e.CaminhoLogo = _caminhoLogo;
            e.CorDestaque = string.IsNullOrWhiteSpace(_cor.Text) ? "#8B7CF6" : _cor.Text.Trim();
        }

        private void Mostrar(int posicao)
        {
            var e = _ajustes.Empresas[posicao];
            // Keeps the IsChecked assignment below from reaching the default-checkbox handlers as
            // if the user had clicked.
            _trocando = true;
            _empresa.Text = e.Nome; _cnpj.Text = e.Cnpj;
            _responsavel.Text = e.Responsavel; _registro.Text = e.Registro;
            _telefone.Text = e.Telefone; _email.Text = e.Email; _site.Text = e.Site;
            _cor.Text = e.CorDestaque;
            _ehPadrao.IsChecked = posicao == _padrao;
            _caminhoLogo = e.CaminhoLogo;
            // Only the file name is displayed; the full path stays in _caminhoLogo.
            _logo.Text = string.IsNullOrWhiteSpace(_caminhoLogo) ? "Nenhum arquivo escolhido." : System.IO.Path.GetFileName(_caminhoLogo);
            MostrarLogo(_caminhoLogo);
            _trocando = false;
            // Called explicitly because the swatch must match even when assigning the colour text
            // raised no TextChanged, for example when two companies share the same colour.
            AtualizarCor();
        }

        private void MostrarPastaDaBiblioteca()
        {
            var pasta = _ajustes.PastaBiblioteca;
            // Three states: no folder, a folder missing on this machine, or the path plus family
            // and category counts from Biblioteca.
            _pastaBiblioteca.Text = string.IsNullOrWhiteSpace(pasta)
                ? "Nenhuma pasta escolhida."
                : !System.IO.Directory.Exists(pasta)
                    ? pasta + "\n(pasta não encontrada neste computador)"
                    : $"{pasta}\n{Biblioteca.Familias(pasta).Count} família(s) em {Biblioteca.Categorias(pasta).Count} categoria(s)";
        }

        /// <summary>Zip e importar precisam da pasta; sem ela, mostra o aviso e devolve false.</summary>
        private bool TemPastaDaBiblioteca()
        {
            // Only checks that a path is set, not that the folder exists; a whitespace-only path
            // counts as none.
            if (!string.IsNullOrWhiteSpace(_ajustes.PastaBiblioteca)) return true;
            MostrarErro(_erro, "Escolha primeiro a pasta da biblioteca.");
            return false;
        }

        private void EscolherLogo()
        {
            // CheckFileExists rejects typed names of files that do not exist; cancelling leaves
            // the current logo untouched.
            var d = new OpenFileDialog { Title = "Logo da empresa", Filter = "Imagens (*.png;*.jpg;*.jpeg;*.bmp)|*.png;*.jpg;*.jpeg;*.bmp", CheckFileExists = true };
            if (d.ShowDialog(this) != true) return;
            _caminhoLogo = d.FileName;
            _logo.Text = System.IO.Path.GetFileName(d.FileName);
            MostrarLogo(d.FileName);
        }

        private void MostrarLogo(string caminho)
        {
            // An empty or missing path clears the preview; any decode failure in the try block
            // does the same instead of throwing.
            if (string.IsNullOrWhiteSpace(caminho) || !System.IO.File.Exists(caminho)) { _amostraLogo.Source = null; return; }
            try
            {
                var bmp = new System.Windows.Media.Imaging.BitmapImage();
                bmp.BeginInit();
                // OnLoad reads the whole image at EndInit so the file is not held open, and Freeze
                // makes the bitmap immutable.
                bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bmp.UriSource = new Uri(caminho);
                bmp.EndInit(); bmp.Freeze();
                _amostraLogo.Source = bmp;
            }
            catch (Exception) { _amostraLogo.Source = null; }
        }

        private void AtualizarCor()
        {
            // ColorConverter accepts forms such as "#RRGGBB", "#AARRGGBB" or named colours; text
            // that fails to parse, such as a half-typed "#8B7", turns the swatch transparent.
            try { _amostraCor.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(_cor.Text.Trim())); }
            catch (Exception) { _amostraCor.Background = Brushes.Transparent; }
        }

        private void Confirmar()
        {
            // Hides any earlier message before validating again.
            _erro.Visibility = Visibility.Collapsed;
            // Each row pairs a box with the name used in the error message and a setter that
            // writes the value into _ajustes.
            var normas = new (TextBox Campo, string Rotulo, Action<double> Guardar)[]
            {
                (_peDireito, "pé-direito mínimo", v => _ajustes.PeDireitoMinimoM = v),
                (_larguraPorta, "largura mínima de porta", v => _ajustes.LarguraPortaMinimaM = v),
                (_larguraPortaBanheiro, "largura mínima de porta de banheiro", v => _ajustes.LarguraPortaBanheiroMinimaM = v),
                (_larguraCorredor, "largura mínima de corredor", v => _ajustes.LarguraCorredorMinimaM = v),
                (_areaDormitorio, "área mínima de dormitório", v => _ajustes.AreaMinimaDormitorioM2 = v),
                (_areaBanheiro, "área mínima de banheiro", v => _ajustes.AreaMinimaBanheiroM2 = v),
                (_ladoMinimo, "menor lado de ambiente", v => _ajustes.LadoMinimoAmbienteM = v),
            };
            foreach (var (campo, rotulo, guardar) in normas)
            {
                // Commas become dots and the text is parsed with the invariant culture, so "2,50"
                // and "2.50" both give 2.5, while "1.234,5" becomes "1.234.5" and fails. Negative
                // values are rejected and zero is accepted.
                if (!double.TryParse(campo.Text.Trim().Replace(',', '.'),
                    System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) || v < 0)
                {
                    MostrarErro(_erro, $"O valor de \"{rotulo}\" deve ser um número, por exemplo 2,50.");
                    campo.Focus();
                    // Stops at the first bad field and focuses it; fields before it have already
                    // been written to _ajustes.
                    return;
                }
                guardar(v);
            }

            // The shown company is saved only here or in Trocar; companies left earlier were
            // stored when the user switched away from them.
            Guardar(_atual);
            _ajustes.EmpresaPadrao = _padrao;
            _ajustes.ColorirAbas = _colorirAbas.IsChecked == true;
            Resultado = _ajustes;
            // Setting DialogResult closes the modal window and returns true to the caller; Cancel,
            // being IsCancel, closes it without this.
            DialogResult = true;
        }

        private static TextBox Campo(string texto) => new() { Text = texto };
        /// <summary>
        /// "0.##" rounds to two decimals and drops trailing zeros: 2.5 shows as "2,5" under a
        /// comma-decimal culture, and 2.499 also shows as "2,5".
        /// </summary>
        private static TextBox Campo(double valor) => new() { Text = valor.ToString("0.##", System.Globalization.CultureInfo.CurrentCulture) };

        private StackPanel Rotulado(string rotulo, Control campo, Thickness? margem = null)
        {
            // With no margin given the block has zero margin.
            var p = new StackPanel { Margin = margem ?? new Thickness(0) };
            p.Children.Add(Texto(rotulo, "Rotulo"));
            p.Children.Add(campo);
            return p;
        }
    }
}
