/*
 * A window where the user lays out several sheets at once. Views from the left-hand list are
 * dragged or double-clicked onto the active sheet in the middle, where they are moved, snapped and
 * rescaled. On confirmation, each sheet that holds views becomes a PranchaMontada in Pranchas.
 * Each placed view keeps its centre in millimetres from the sheet's lower-left corner, with Y
 * growing upward, and its canvas position is derived from that through _escala, _papelX and
 * _papelY, which DesenharFolha recomputes from the chosen title block. After each change, the view
 * list, sheet list, footer and selected-view panel are rebuilt from _disponiveis and the sheets'
 * own lists.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TorvoVik.Modelo;

using Color = System.Windows.Media.Color;
using DataObject = System.Windows.DataObject;
using DragDropEffects = System.Windows.DragDropEffects;
using Line = System.Windows.Shapes.Line;

namespace TorvoVik.Ui;

/// <summary>Monta pranchas com várias vistas, sem abrir uma janela do Revit por folha.</summary>
public class JanelaMontarPranchas : JanelaMelvevex
{
    /// <summary>
    /// Placeholder put first in the view template combo. Index 0 there means no template, so the
    /// real templates sit one index higher than in their own list.
    /// </summary>
    private const string SemModelo = "(nenhum)";
    /// <summary>
    /// Grid step in millimetres, used to round a view centre on each axis that did not snap to a
    /// candidate.
    /// </summary>
    private const double GradeMm = 5;

    /// <summary>
    /// Fixed canvas size in device-independent pixels, set once in the constructor to 700 wide and
    /// 700 × 841 / 1189 ≈ 495 high.
    /// </summary>
    private readonly double _larguraDesenho;
    private readonly double _alturaDesenho;
    /// <summary>
    /// Step in millimetres, used both by the free-place search in PrimeiroLugarLivre and as the gap
    /// between views and rows in Organizar.
    /// </summary>
    private const double PassoBuscaMm = 10;
    private const double A0LarguraMm = 1189;
    private const double A0AlturaMm = 841;

    /// <summary>
    /// Views that sit on no sheet, kept sorted by name. Placing a view removes it from here, and
    /// taking it off a sheet or removing its sheet adds it back.
    /// </summary>
    private readonly List<VistaDisponivel> _disponiveis;
    private readonly IReadOnlyList<CarimboDisponivel> _carimbos;
    private readonly IReadOnlyList<ModeloDeVistaDisponivel> _modelos;
    /// <summary>
    /// Image providers keyed by element id. A null result makes a view show its name and scale
    /// instead, and makes the sheet draw a reserved strip instead of the title block.
    /// </summary>
    private readonly Func<long, ImageSource?> _previewDaVista;
    private readonly Func<long, ImageSource?> _previewDoCarimbo;
    /// <summary>
    /// Sheet numbering pattern; Formatar turns the running counter into a sheet number.
    /// </summary>
    private readonly NumeracaoPranchas _numeracao;
    private readonly double _margemMm;
    /// <summary>
    /// Compared with "À direita", "Embaixo" and "Sem reserva" in AreaUtil and DesenharFolha to
    /// decide where the title block strip is taken off the sheet.
    /// </summary>
    private readonly string _posicaoCarimbo;
    private readonly double _faixaCarimboMm;
    private readonly List<Prancha> _pranchas;
    /// <summary>
    /// Dashed snap guides currently on the canvas, tracked so they can be removed without touching
    /// the paper or the views.
    /// </summary>
    private readonly List<Line> _guias = [];

    private readonly StackPanel _listaVistas;
    private readonly StackPanel _listaPranchas;
    private readonly Canvas _folha;
    private readonly Image _fundoDaFolha;
    private readonly TextBox _numero, _nome;
    private readonly TextBlock _tamanhoDaFolha, _vistaSelecionada;
    private readonly ComboBox _modelo;
    private readonly TextBox _escalaVista;
    private readonly TextBlock _rodape, _erro;
    private readonly ComboBox _carimbo;
    private readonly CheckBox _grade, _preview;

    /// <summary>
    /// Sheet shown on the canvas. The header fields, placement and removal all act on this one.
    /// </summary>
    private Prancha _atual;
    /// <summary>
    /// Selected view, or null (assigned through null!) when there is none. The right-hand panel
    /// edits this view.
    /// </summary>
    private Posicionada _selecionada;
    /// <summary>
    /// View being dragged while it holds mouse capture. MouseMove ignores events for any other
    /// view.
    /// </summary>
    private Posicionada _arrastando;
    /// <summary>
    /// Offset from the view's top-left corner to the grabbed point, so the view does not jump to
    /// put its corner under the cursor.
    /// </summary>
    private Point _deslocamento;
    /// <summary>
    /// Counter for the next new sheet. It only increases, so removing a sheet does not free its
    /// number.
    /// </summary>
    private int _proximoNumero;
    /// <summary>
    /// Pixels per millimetre and the paper rectangle in canvas pixels. All are set by DesenharFolha
    /// and used by every conversion between millimetres and pixels.
    /// </summary>
    private double _escala, _papelX, _papelY, _papelLargura, _papelAltura;
    /// <summary>
    /// Raised while AtualizarPainelDaVista fills the combo and the text box, so the
    /// SelectionChanged this causes does not run AplicarModelo and write back to the view.
    /// </summary>
    private bool _atualizandoPainel;

    /// <summary>
    /// A view placed on a sheet with its own template and scale. XMm and YMm are its centre in
    /// sheet millimetres, with Y upward.
    /// </summary>
    private sealed class Posicionada
    {
        public required VistaDisponivel Vista { get; init; }
        public double XMm { get; set; }
        public double YMm { get; set; }
        public long? ModeloId { get; set; }
        public int Escala { get; set; }
        public Border Visual { get; set; } = null!;

        /// <summary>
        /// Paper size scales by the ratio of the view's current scale to the chosen one. For
        /// example, a view 200 mm wide at 1:100 set to 1:50 becomes 200 × 100 / 50 = 400 mm.
        /// </summary>
        public double LarguraMm => Vista.LarguraMm * Vista.EscalaAtual / Escala;
        public double AlturaMm => Vista.AlturaMm * Vista.EscalaAtual / Escala;
    }

    /// <summary>
    /// A sheet being edited. Number and name are stored trimmed, as typed, and are checked only in
    /// Confirmar.
    /// </summary>
    private sealed class Prancha
    {
        public required string Numero { get; set; }
        public required string Nome { get; set; }
        public List<Posicionada> Vistas { get; } = [];
    }

    /// <summary>Pranchas montadas, cada uma com as suas vistas.</summary>
    public List<PranchaMontada> Pranchas { get; private set; } = [];

    /// <summary>
    /// Builds three columns (available views, the sheet canvas, and the sheet list with the
    /// selected-view panel) above a footer with the create and cancel buttons, then creates the
    /// first sheet.
    /// </summary>
    public JanelaMontarPranchas(IReadOnlyList<VistaDisponivel> vistas, IReadOnlyList<CarimboDisponivel> carimbos,
        IReadOnlyList<ModeloDeVistaDisponivel> modelos, string numeroSugerido, PreferenciasPranchas preferencias,
        Func<long, ImageSource?> previewDaVista, Func<long, ImageSource?> previewDoCarimbo)
    {
        Title = "Montar Pranchas";
        Width = 1280;
        Height = 820;
        MinWidth = 1000;
        MinHeight = 640;

        // Copied into a list so views can be removed and added back without touching the caller's
        // collection.
        _disponiveis = vistas.ToList();
        OrdenarDisponiveis();
        _carimbos = carimbos;
        _modelos = modelos;
        _previewDaVista = previewDaVista;
        _previewDoCarimbo = previewDoCarimbo;
        // A suggestion that cannot be read starts the series at 1.
        _numeracao = NumeracaoPranchas.TentarLer(numeroSugerido, out NumeracaoPranchas lida) ? lida : new("", 1, 1);
        _proximoNumero = _numeracao.Inicio;
        _margemMm = preferencias.MargemMm;
        _posicaoCarimbo = preferencias.PosicaoCarimbo;
        _faixaCarimboMm = preferencias.TamanhoCarimboMm;
        _pranchas = [];
        // The drawing keeps the A0 proportion, so every sheet up to A0 fits it.
        _larguraDesenho = 700;
        _alturaDesenho = 700 * A0AlturaMm / A0LarguraMm;

        // Vistas fora de pranchas
        var filtro = new TextBox();
        // Each keystroke rebuilds the list, using the trimmed text as a case-insensitive name
        // filter.
        filtro.TextChanged += (_, _) => AtualizarListaDeVistas(filtro.Text.Trim());
        _listaVistas = new StackPanel();
        var colunaVistas = new StackPanel { Margin = new Thickness(0, 0, 16, 0) };
        colunaVistas.Children.Add(Texto("Vistas fora de pranchas", "Secao", new Thickness(0, 0, 0, 8)));
        colunaVistas.Children.Add(Rotulado("Filtrar", filtro, new Thickness(0, 0, 0, 8)));
        colunaVistas.Children.Add(Texto("Arraste para a folha, ou clique duas vezes para pôr na prancha ativa.", "Secundario",
            new Thickness(0, 0, 0, 8)));
        colunaVistas.Children.Add(new ScrollViewer { Content = _listaVistas, Height = 560, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });

        // Folha
        _numero = new TextBox();
        _nome = new TextBox();
        _carimbo = new ComboBox { ItemsSource = carimbos.Select(c => c.Nome).ToList() };
        // The last title block used comes back when it is still in the project.
        int indiceCarimbo = carimbos.ToList().FindIndex(c => c.Nome == preferencias.Carimbo);
        // FindIndex gives -1 when the stored name is not among the title blocks, and Math.Max
        // turns that into the first one.
        _carimbo.SelectedIndex = Math.Max(indiceCarimbo, 0);
        var cabecalho = new Grid();
        cabecalho.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110) });
        cabecalho.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        cabecalho.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        var campos = new[]
        {
            Rotulado("Número", _numero, new Thickness(0, 0, 10, 0)), Rotulado("Nome", _nome, new Thickness(0, 0, 10, 0)),
            Rotulado("Carimbo (todas as pranchas)", _carimbo),
        };
        // Puts the number, name and title block fields into the header's three columns, in that
        // order.
        for (int i = 0; i < campos.Length; i++)
        {
            Grid.SetColumn(campos[i], i);
            cabecalho.Children.Add(campos[i]);
        }
        _tamanhoDaFolha = Texto(string.Empty, "Secundario", new Thickness(0, 6, 0, 6));
        // One Image is reused as the title block background on every redraw. With hit testing off,
        // it takes no mouse input.
        _fundoDaFolha = new Image { Stretch = Stretch.Fill, IsHitTestVisible = false };
        // The transparent background makes the whole canvas hit-testable, so drops land anywhere
        // on it and not only on its children. Clipping keeps oversized views within the canvas
        // frame.
        _folha = new Canvas { AllowDrop = true, Background = Brushes.Transparent, ClipToBounds = true };
        _folha.Drop += AoSoltarNaFolha;
        _grade = new CheckBox { Content = "Grade de 5 mm", IsChecked = true, VerticalAlignment = VerticalAlignment.Center };
        _preview = new CheckBox { Content = "Mostrar o desenho das vistas", Margin = new Thickness(16, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        Button organizar = Botao("Organizar", false);
        organizar.Click += (_, _) => Organizar();
        var colunaFolha = new StackPanel();
        colunaFolha.Children.Add(cabecalho);
        colunaFolha.Children.Add(_tamanhoDaFolha);
        colunaFolha.Children.Add(Quadro(_folha));
        colunaFolha.Children.Add(Linha(HorizontalAlignment.Left, new Thickness(0, 10, 0, 0), _grade, _preview, organizar));

        // Pranchas e a vista selecionada
        _listaPranchas = new StackPanel();
        Button nova = Botao("Nova prancha", false);
        nova.Margin = new Thickness(0);
        nova.Click += (_, _) => NovaPrancha();
        Button remover = Botao("Remover", false);
        remover.Click += (_, _) => RemoverPrancha();
        _vistaSelecionada = Texto(string.Empty, "Secundario", new Thickness(0, 0, 0, 8));
        _modelo = new ComboBox();
        _escalaVista = new TextBox();
        var colunaPranchas = new StackPanel { Margin = new Thickness(16, 0, 0, 0) };
        colunaPranchas.Children.Add(Texto("Pranchas", "Secao", new Thickness(0, 0, 0, 8)));
        colunaPranchas.Children.Add(Linha(HorizontalAlignment.Left, new Thickness(0, 0, 0, 8), nova, remover));
        colunaPranchas.Children.Add(new ScrollViewer { Content = _listaPranchas, Height = 300, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        colunaPranchas.Children.Add(Texto("Vista selecionada", "Secao", new Thickness(0, 16, 0, 8)));
        colunaPranchas.Children.Add(_vistaSelecionada);
        colunaPranchas.Children.Add(Rotulado("Modelo de vista", _modelo, new Thickness(0, 0, 0, 8)));
        colunaPranchas.Children.Add(Rotulado("Escala (1:)", _escalaVista));
        colunaPranchas.Children.Add(Texto("Clique duas vezes numa vista da folha para tirá-la da prancha.", "Secundario",
            new Thickness(0, 8, 0, 0)));

        var colunas = new Grid();
        colunas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(260) });
        colunas.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        colunas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        Grid.SetColumn(colunaFolha, 1);
        Grid.SetColumn(colunaPranchas, 2);
        colunas.Children.Add(colunaVistas);
        colunas.Children.Add(colunaFolha);
        colunas.Children.Add(colunaPranchas);

        _rodape = Texto(string.Empty, "Secundario");
        _rodape.VerticalAlignment = VerticalAlignment.Center;
        _erro = Erro();
        Button criar = Botao("Criar pranchas", true);
        criar.Click += (_, _) => Confirmar();
        Button cancelar = Botao("Cancelar", false);
        cancelar.IsCancel = true;
        var rodape = new DockPanel { Margin = new Thickness(0, 14, 0, 0) };
        DockPanel.SetDock(_rodape, Dock.Left);
        rodape.Children.Add(_rodape);
        rodape.Children.Add(Linha(HorizontalAlignment.Right, new Thickness(0), criar, cancelar));
        MontarConteudo(colunas, rodape, _erro);

        // The first sheet is created before the handlers below are attached, so Selecionar fills
        // the number and name boxes with nothing writing them back yet.
        NovaPrancha();
        AtualizarListaDeVistas(string.Empty);

        // Hooked after the first sheet exists, since each handler works on the current sheet.
        _carimbo.SelectionChanged += (_, _) => DesenharFolha();
        _preview.Checked += (_, _) => DesenharFolha();
        _preview.Unchecked += (_, _) => DesenharFolha();
        _modelo.SelectionChanged += (_, _) => AplicarModelo();
        // The scale is applied on focus loss rather than per keystroke, so partial entries such as
        // "5" on the way to "50" are never applied.
        _escalaVista.LostFocus += (_, _) => AplicarEscala();
        // Each edit is stored trimmed on the current sheet, and the sheet list is rebuilt so its
        // label follows the typing.
        _numero.TextChanged += (_, _) =>
        {
            _atual.Numero = _numero.Text.Trim();
            AtualizarListaDePranchas();
        };
        _nome.TextChanged += (_, _) =>
        {
            _atual.Nome = _nome.Text.Trim();
            AtualizarListaDePranchas();
        };
    }

    private void NovaPrancha()
    {
        // Number and name both come from the same counter; for example, counter 3 gives the name
        // "Prancha 3" and the number Formatar produces for 3.
        _atual = new Prancha { Numero = _numeracao.Formatar(_proximoNumero), Nome = $"Prancha {_proximoNumero}" };
        _proximoNumero++;
        _pranchas.Add(_atual);
        Selecionar(_atual);
    }

    private void RemoverPrancha()
    {
        // At least one sheet must remain, because the canvas and every handler work on _atual.
        if (_pranchas.Count == 1)
        {
            MostrarErro(_erro, "É preciso ter pelo menos uma prancha.");
            return;
        }
        // The removed sheet's views go back to the available list before the sheet is dropped and
        // the first sheet becomes current.
        foreach (Posicionada p in _atual.Vistas)
            _disponiveis.Add(p.Vista);
        OrdenarDisponiveis();
        _pranchas.Remove(_atual);
        Selecionar(_pranchas[0]);
        AtualizarListaDeVistas(string.Empty);
    }

    private void Selecionar(Prancha prancha)
    {
        // _atual is set before the text boxes, so their TextChanged handlers store the values on
        // the sheet being selected, not the one being left.
        _atual = prancha;
        _numero.Text = prancha.Numero;
        _nome.Text = prancha.Nome;
        // The previous selection belongs to the other sheet, so it is cleared before the panel is
        // refreshed.
        _selecionada = null!;
        DesenharFolha();
        AtualizarListaDePranchas();
        AtualizarPainelDaVista();
    }

    // ------------------------------------------------------------------ folha

    /// <summary>Carimbo aplicado a todas as pranchas nesta rodada.</summary>
    private CarimboDisponivel CarimboAtual => _carimbos[Math.Max(_carimbo.SelectedIndex, 0)];

    /// <summary>
    /// Recomputes the millimetre-to-pixel mapping from the title block size, then rebuilds the
    /// canvas from scratch: paper, then the background or reserved strip, then each view of the
    /// current sheet. For an A1 sheet of 841 × 594 mm, the A0 scale is about 0.589 px/mm, so the
    /// paper is about 495 × 350 px, placed about 102 px from the left and 73 px from the top.
    /// </summary>
    private void DesenharFolha()
    {
        CarimboDisponivel carimbo = CarimboAtual;
        double encaixe = Math.Min(_larguraDesenho / A0LarguraMm, _alturaDesenho / A0AlturaMm);
        // The 1 mm allowance keeps rounding in the title block size from counting an A0 sheet as
        // larger than A0.
        bool maiorQueAZero = carimbo.LarguraMm > A0LarguraMm + 1 || carimbo.AlturaMm > A0AlturaMm + 1;
        // Sheets up to A0 share one scale, so their relative sizes show. A larger sheet gets its
        // own fit scale, and the size label says it was reduced.
        _escala = maiorQueAZero ? Math.Min(_larguraDesenho / carimbo.LarguraMm, _alturaDesenho / carimbo.AlturaMm) : encaixe;
        _papelLargura = carimbo.LarguraMm * _escala;
        _papelAltura = carimbo.AlturaMm * _escala;
        _papelX = (_larguraDesenho - _papelLargura) / 2;
        _papelY = (_alturaDesenho - _papelAltura) / 2;

        // Clearing also removes the background image, the guides and the old view borders. _guias
        // is emptied to match, and the views get fresh borders below.
        _folha.Children.Clear();
        _guias.Clear();
        _folha.Width = _larguraDesenho;
        _folha.Height = _alturaDesenho;
        _tamanhoDaFolha.Text = maiorQueAZero
            ? $"{carimbo.LarguraMm:0} × {carimbo.AlturaMm:0} mm — maior que A0, o desenho foi reduzido para caber"
            : $"{carimbo.LarguraMm:0} × {carimbo.AlturaMm:0} mm";

        var papel = new Border
        {
            Width = _papelLargura,
            Height = _papelAltura,
            Background = Brushes.White,
            BorderBrush = new SolidColorBrush(Color.FromRgb(154, 156, 163)),
            BorderThickness = new Thickness(1)
        };
        Canvas.SetLeft(papel, _papelX);
        Canvas.SetTop(papel, _papelY);
        _folha.Children.Add(papel);

        // When the preview image exists, it replaces the reserved strip. The strip is drawn only
        // without an image, when a position other than "Sem reserva" is set and the strip size is
        // positive.
        ImageSource? imagem = _previewDoCarimbo(carimbo.Id);
        if (imagem is not null)
        {
            _fundoDaFolha.Source = imagem;
            _fundoDaFolha.Width = _papelLargura;
            _fundoDaFolha.Height = _papelAltura;
            Canvas.SetLeft(_fundoDaFolha, _papelX);
            Canvas.SetTop(_fundoDaFolha, _papelY);
            _folha.Children.Add(_fundoDaFolha);
        }
        else if (_posicaoCarimbo != "Sem reserva" && _faixaCarimboMm > 0)
        {
            var reserva = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(236, 236, 240))
            };
            // "À direita" puts the strip along the right edge at full paper height. Any other
            // position that reaches here draws it along the bottom at full width.
            if (_posicaoCarimbo == "À direita")
            {
                reserva.Width = _faixaCarimboMm * _escala;
                reserva.Height = _papelAltura;
                Canvas.SetLeft(reserva, _papelX + _papelLargura - reserva.Width);
                Canvas.SetTop(reserva, _papelY);
            }
            else
            {
                reserva.Width = _papelLargura;
                reserva.Height = _faixaCarimboMm * _escala;
                Canvas.SetLeft(reserva, _papelX);
                Canvas.SetTop(reserva, _papelY + _papelAltura - reserva.Height);
            }
            _folha.Children.Add(reserva);
        }

        foreach (Posicionada p in _atual.Vistas)
            Desenhar(p);
        AtualizarRodape();
    }

    private void Desenhar(Posicionada p)
    {
        // The border is the view's paper size times _escala, so a change of scale or title block
        // needs a new border.
        var visual = new Border
        {
            Width = p.LarguraMm * _escala,
            Height = p.AlturaMm * _escala,
            BorderBrush = new SolidColorBrush(Color.FromRgb(74, 111, 212)),
            BorderThickness = new Thickness(1.5),
            Cursor = Cursors.SizeAll,
            Child = Conteudo(p)
        };
        // Without the drawing preview, a translucent fill marks the area the view takes.
        if (_preview.IsChecked != true)
            visual.Background = new SolidColorBrush(Color.FromArgb(48, 74, 111, 212));
        // A press selects the view and starts a drag: it records the grab offset and captures the
        // mouse, so moves keep arriving after the pointer leaves the border. Marking it handled
        // keeps the press from reaching the canvas.
        visual.MouseLeftButtonDown += (_, e) =>
        {
            // Duplo clique tira a vista da prancha: quem a colocou por engano
            // não deveria precisar de um botão de lixeira fora da janela.
            if (e.ClickCount == 2)
            {
                TirarDaPrancha(p);
                e.Handled = true;
                return;
            }
            SelecionarVista(p);
            _arrastando = p;
            Point ponto = e.GetPosition(_folha);
            _deslocamento = new Point(ponto.X - Canvas.GetLeft(visual), ponto.Y - Canvas.GetTop(visual));
            visual.CaptureMouse();
            e.Handled = true;
        };
        visual.MouseMove += (_, e) =>
        {
            // Moves count only while this view is the one being dragged and still holds capture.
            if (_arrastando != p || !visual.IsMouseCaptured) return;
            Point ponto = e.GetPosition(_folha);
            // The cursor minus the grab offset is where the top-left corner goes; snapping and
            // clamping follow in DefinirPosicao.
            PosicionarPorCanto(p, ponto.X - _deslocamento.X, ponto.Y - _deslocamento.Y);
        };
        visual.MouseLeftButtonUp += (_, _) =>
        {
            // Releasing ends the drag and removes the snap guides; the final position was already
            // set by the last move.
            visual.ReleaseMouseCapture();
            _arrastando = null!;
            MostrarGuias(null, null);
        };

        // The border is stored on the view before Posicionar and Realcar, which both return early
        // without it.
        p.Visual = visual;
        _folha.Children.Add(visual);
        Posicionar(p);
        Realcar(p);
    }

    /// <summary>Miolo da vista na folha: o desenho, quando há pré-visualização, ou o nome e a escala.</summary>
    private UIElement Conteudo(Posicionada p)
    {
        // The preview provider is asked only when the checkbox is on. With the box off, or a null
        // image, the view shows its name and "1:" followed by its scale.
        ImageSource? imagem = _preview.IsChecked == true ? _previewDaVista(p.Vista.Id) : null;
        var nome = new TextBlock
        {
            Text = p.Vista.Nome,
            FontSize = 9,
            Margin = new Thickness(3, 2, 3, 2),
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Top,
            Foreground = new SolidColorBrush(Color.FromRgb(31, 61, 134))
        };

        if (imagem is null)
        {
            return new StackPanel
            {
                Margin = new Thickness(3, 2, 3, 2),
                Children =
                {
                    nome,
                    new TextBlock { Text = $"1:{p.Escala}", FontSize = 9, Foreground = new SolidColorBrush(Color.FromRgb(90, 107, 140)) }
                }
            };
        }

        var conteudo = new Grid();
        // Uniform stretch keeps the drawing's proportions inside the border.
        conteudo.Children.Add(new Image { Source = imagem, Stretch = Stretch.Uniform });
        // A faixa com o nome da vista fica por cima do próprio desenho, como no
        // detalhe do Revit; é ela que identifica a vista quando elas se encostam.
        nome.Background = new SolidColorBrush(Color.FromArgb(192, 255, 255, 255));
        conteudo.Children.Add(nome);
        return conteudo;
    }

    /// <summary>Coloca o visual da vista na folha a partir do centro guardado em milímetros.</summary>
    private void Posicionar(Posicionada p)
    {
        // A view that has not been drawn yet has no border to move.
        if (p.Visual is null) return;
        // The left edge is the centre minus half the width. Y flips because canvas Y grows
        // downward: top = paper bottom − (centre + half height) × scale. For example, a centre Y
        // of 100 mm, a height of 80 mm and 0.5 px/mm put the top 70 px above the paper bottom.
        Canvas.SetLeft(p.Visual, _papelX + (p.XMm - p.LarguraMm / 2) * _escala);
        Canvas.SetTop(p.Visual, _papelY + _papelAltura - (p.YMm + p.AlturaMm / 2) * _escala);
    }

    /// <summary>Coloca o canto superior esquerdo da imagem da vista num ponto da folha, já encaixando.</summary>
    private void PosicionarPorCanto(Posicionada p, double esquerdaPx, double topoPx)
    {
        // Inverse of Posicionar: turns the corner pixels back into a centre in millimetres before
        // snapping and clamping.
        double xMm = (esquerdaPx - _papelX) / _escala + p.LarguraMm / 2;
        double yMm = (_papelY + _papelAltura - topoPx) / _escala - p.AlturaMm / 2;
        DefinirPosicao(p, xMm, yMm, arrastando: true);
    }

    /// <summary>
    /// Sets a view's centre in millimetres. While dragging, each axis first snaps to nearby edges
    /// and centres; then the grid rounds any axis that did not snap; then the centre is clamped to
    /// the sheet. Drops, redraws and Organizar call it without dragging, so only the grid and the
    /// clamp apply there.
    /// </summary>
    private void DefinirPosicao(Posicionada p, double xMm, double yMm, bool arrastando = false)
    {
        double? cruzadoX = null, cruzadoY = null;
        if (arrastando)
        {
            // Six screen pixels converted to millimetres, so the snap distance feels the same at
            // any sheet size. At 0.589 px/mm it is about 10.2 mm.
            double tolerancia = 6 / _escala;
            (xMm, cruzadoX) = Encaixar(xMm, CandidatosX(p), tolerancia);
            (yMm, cruzadoY) = Encaixar(yMm, CandidatosY(p), tolerancia);
        }
        if (_grade.IsChecked == true)
        {
            // A grade guia o eixo onde nada é encostado; o que casa em linha com
            // outra vista, ou com a área dos desenhos, fica na medida ali.
            if (cruzadoX is null) xMm = Math.Round(xMm / GradeMm) * GradeMm;
            // Rounds to the 5 mm step; for example, 123.4 / 5 = 24.68 rounds to 25, giving 125 mm.
            if (cruzadoY is null) yMm = Math.Round(yMm / GradeMm) * GradeMm;
        }
        CarimboDisponivel carimbo = CarimboAtual;
        // The clamp keeps the view's edges on the whole sheet, not the useful area: on an 841 mm
        // sheet, a 400 mm view centres between 200 and 641. Math.Max keeps the upper bound from
        // falling below the lower one, which Math.Clamp rejects; a view wider than the sheet gets
        // its left edge pinned at zero.
        p.XMm = Math.Clamp(xMm, p.LarguraMm / 2, Math.Max(p.LarguraMm / 2, carimbo.LarguraMm - p.LarguraMm / 2));
        p.YMm = Math.Clamp(yMm, p.AlturaMm / 2, Math.Max(p.AlturaMm / 2, carimbo.AlturaMm - p.AlturaMm / 2));
        Posicionar(p);
        if (arrastando)
            MostrarGuias(cruzadoX, cruzadoY);
    }

    /// <summary>Valores da vista atual em que o seu eixo vertical pode se encostar, e a cruz que aparece nesse caso.</summary>
    private List<(double Valor, double Cruzado)> CandidatosX(Posicionada p)
    {
        // Each entry pairs the centre the view would take with the X where the guide is drawn.
        // With another view centred at 300 mm and 200 mm wide, and this view 100 mm wide, the five
        // centres are 300, 250, 350, 450 and 150.
        var candidatos = new List<(double, double)>();
        double meia = p.LarguraMm / 2;
        foreach (Posicionada outra in _atual.Vistas)
        {
            if (outra == p) continue;
            double outraMeia = outra.LarguraMm / 2;
            candidatos.Add((outra.XMm, outra.XMm));                       // no prumo da outra
            candidatos.Add((outra.XMm - outraMeia + meia, outra.XMm - outraMeia)); // encosta na esquerda dela
            candidatos.Add((outra.XMm + outraMeia - meia, outra.XMm + outraMeia)); // encosta na direita dela
            // Side by side: this view's left edge on the other's right edge, then, below, its
            // right edge on the other's left edge.
            candidatos.Add((outra.XMm + outraMeia + meia, outra.XMm + outraMeia));
            candidatos.Add((outra.XMm - outraMeia - meia, outra.XMm - outraMeia));
        }
        (double esquerda, double direita, _, _) = AreaUtil();
        // The sheet's centre line, then this view's left or right edge on the useful area's edge.
        candidatos.Add((CarimboAtual.LarguraMm / 2, CarimboAtual.LarguraMm / 2));
        candidatos.Add((esquerda + meia, esquerda));
        candidatos.Add((direita - meia, direita));
        return candidatos;
    }

    private List<(double Valor, double Cruzado)> CandidatosY(Posicionada p)
    {
        // Same candidates as CandidatosX along Y, where the edges are bottom and top and the last
        // two use the useful area's bottom and top.
        var candidatos = new List<(double, double)>();
        double meia = p.AlturaMm / 2;
        foreach (Posicionada outra in _atual.Vistas)
        {
            if (outra == p) continue;
            double outraMeia = outra.AlturaMm / 2;
            candidatos.Add((outra.YMm, outra.YMm));
            candidatos.Add((outra.YMm - outraMeia + meia, outra.YMm - outraMeia));
            candidatos.Add((outra.YMm + outraMeia - meia, outra.YMm + outraMeia));
            candidatos.Add((outra.YMm + outraMeia + meia, outra.YMm + outraMeia));
            candidatos.Add((outra.YMm - outraMeia - meia, outra.YMm - outraMeia));
        }
        (_, _, double embaixo, double cima) = AreaUtil();
        candidatos.Add((CarimboAtual.AlturaMm / 2, CarimboAtual.AlturaMm / 2));
        candidatos.Add((embaixo + meia, embaixo));
        candidatos.Add((cima - meia, cima));
        return candidatos;
    }

    /// <summary>Ajusta o valor ao candidato mais perto, se estiver a até tolerância dele.</summary>
    private static (double Valor, double? Cruzado) Encaixar(double valor, List<(double Valor, double Cruzado)> candidatos, double tolerancia)
    {
        (double Valor, double Cruzado) melhor = default;
        // MaxValue marks that no candidate came within tolerance. Because the test is strictly
        // less, the first of several equally close candidates wins.
        double distancia = double.MaxValue;
        foreach ((double candidato, double cruzado) in candidatos)
        {
            double d = Math.Abs(valor - candidato);
            if (d <= tolerancia && d < distancia)
            {
                distancia = d;
                melhor = (candidato, cruzado);
            }
        }
        // With no hit, the value comes back unchanged with a null guide, which also tells
        // DefinirPosicao to apply the grid on that axis.
        return distancia == double.MaxValue ? (valor, null) : (melhor.Valor, melhor.Cruzado);
    }

    /// <summary>Uma reta tracejada por eixo que encostou; sem cruz, não há nada para guiar.</summary>
    private void MostrarGuias(double? xMm, double? yMm)
    {
        // Removes only the previous guides, leaving the paper and the views. Called with two
        // nulls, it just clears them.
        foreach (Line guia in _guias)
            _folha.Children.Remove(guia);
        _guias.Clear();

        var cor = new SolidColorBrush(Color.FromRgb(139, 124, 246));
        if (xMm is double x)
        {
            // Millimetres converted to canvas pixels; the line spans the full paper height.
            double px = _papelX + x * _escala;
            Guia(px, _papelY, px, _papelY + _papelAltura, cor);
        }
        if (yMm is double y)
        {
            // Y flipped as in Posicionar, because canvas Y grows downward; the line spans the full
            // paper width.
            double py = _papelY + _papelAltura - y * _escala;
            Guia(_papelX, py, _papelX + _papelLargura, py, cor);
        }
    }

    private void Guia(double x1, double y1, double x2, double y2, Brush cor)
    {
        // The guide has hit testing off, so it never takes mouse events away from the view being
        // dragged.
        var guia = new Line
        {
            X1 = x1,
            Y1 = y1,
            X2 = x2,
            Y2 = y2,
            Stroke = cor,
            StrokeThickness = 1,
            StrokeDashArray = [4, 3],
            IsHitTestVisible = false
        };
        _guias.Add(guia);
        _folha.Children.Add(guia);
    }

    private void SelecionarVista(Posicionada p)
    {
        // Every border on the sheet is restyled, so the previously selected view loses its
        // highlight.
        _selecionada = p;
        foreach (Posicionada outra in _atual.Vistas)
            Realcar(outra);
        AtualizarPainelDaVista();
    }

    private void Realcar(Posicionada p)
    {
        if (p.Visual is null) return;
        // The selected view gets a thicker border in the guide colour; the others get the normal
        // thin one.
        bool selecionada = p == _selecionada;
        p.Visual.BorderBrush = new SolidColorBrush(selecionada ? Color.FromRgb(139, 124, 246) : Color.FromRgb(74, 111, 212));
        p.Visual.BorderThickness = new Thickness(selecionada ? 2.5 : 1.5);
    }

    // --------------------------------------------------------- painel da vista

    private void AtualizarPainelDaVista()
    {
        // The flag covers the whole refresh and is dropped in finally, so the early return for no
        // selection clears it too.
        _atualizandoPainel = true;
        try
        {
            // With no selection, both controls are emptied and disabled so nothing can be applied.
            if (_selecionada is null)
            {
                _vistaSelecionada.Text = "Nenhuma vista selecionada";
                _modelo.ItemsSource = null;
                _modelo.IsEnabled = false;
                _escalaVista.Text = string.Empty;
                _escalaVista.IsEnabled = false;
                return;
            }

            Posicionada p = _selecionada;
            _vistaSelecionada.Text = p.Vista.Nome + " · " + p.Vista.Detalhe;

            // Only the templates the view permits are listed, after the placeholder.
            var modelos = ModelosDe(p.Vista);
            _modelo.ItemsSource = new[] { SemModelo }.Concat(modelos.Select(m => m.Nome)).ToList();
            _modelo.IsEnabled = true;
            // A stored template id maps to its index plus one. An id not among the permitted ones
            // makes FindIndex return -1, which gives index 0 and shows the placeholder.
            _modelo.SelectedIndex = p.ModeloId is long id
                ? modelos.FindIndex(m => m.Id == id) + 1
                : 0;

            _escalaVista.Text = p.Escala.ToString(CultureInfo.InvariantCulture);
            // A template with a forced scale locks the scale box; AplicarModelo has already copied
            // that scale to the view.
            _escalaVista.IsEnabled = ModeloSelecionado(p)?.EscalaForcada is null;
        }
        finally
        {
            _atualizandoPainel = false;
        }
    }

    private List<ModeloDeVistaDisponivel> ModelosDe(VistaDisponivel vista)
        => _modelos.Where(m => vista.ModelosPermitidos.Contains(m.Id)).ToList();

    private ModeloDeVistaDisponivel? ModeloSelecionado(Posicionada p)
        => p.ModeloId is long id ? _modelos.FirstOrDefault(m => m.Id == id) : null;

    private void AplicarModelo()
    {
        // Acts only on user changes to the combo, and only with a view selected.
        if (_atualizandoPainel || _selecionada is null) return;
        var modelos = ModelosDe(_selecionada.Vista);
        // Index 0 (the placeholder) or -1 clears the template. Higher indices map back through the
        // permitted list, offset by the placeholder.
        _selecionada.ModeloId = _modelo.SelectedIndex > 0 ? modelos[_modelo.SelectedIndex - 1].Id : null;
        // A forced scale overrides the view's own, which changes its paper size; hence the redraw.
        if (ModeloSelecionado(_selecionada)?.EscalaForcada is int forcada)
            _selecionada.Escala = forcada;
        RedesenharVista(_selecionada);
        // The refresh then locks or unlocks the scale box for the new template.
        AtualizarPainelDaVista();
    }

    private void AplicarEscala()
    {
        if (_atualizandoPainel || _selecionada is null) return;
        // Accepts only integers in invariant culture from 1 to 5000. Anything else shows the
        // error, and the panel refresh puts back the view's current scale.
        if (!int.TryParse(_escalaVista.Text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int escala)
            || escala is < 1 or > 5000)
        {
            MostrarErro(_erro, "A escala deve ser um número inteiro, por exemplo 50 para 1:50.");
            AtualizarPainelDaVista();
            return;
        }
        // A valid entry hides any earlier error before the new size is drawn.
        _erro.Visibility = Visibility.Collapsed;
        _selecionada.Escala = escala;
        RedesenharVista(_selecionada);
    }

    /// <summary>Reconstrói o visual da vista, mantendo o ponto onde o centro dela está.</summary>
    private void RedesenharVista(Posicionada p)
    {
        // The old border is removed so Desenhar can add one with the new size and content.
        if (p.Visual is not null)
            _folha.Children.Remove(p.Visual);
        Desenhar(p);
        // Re-running placement with the same centre re-applies the grid and the clamp, since the
        // new size may push the view past the sheet edge.
        DefinirPosicao(p, p.XMm, p.YMm);
    }

    // ------------------------------------------------------------ disponíveis

    private void OrdenarDisponiveis()
        => _disponiveis.Sort((a, b) => string.Compare(a.Nome, b.Nome, StringComparison.CurrentCultureIgnoreCase));

    /// <summary>
    /// Rebuilds the left list from _disponiveis in sorted order. Each item places its view on the
    /// current sheet on double-click, or at the drop point when dragged onto the canvas.
    /// </summary>
    private void AtualizarListaDeVistas(string filtro)
    {
        _listaVistas.Children.Clear();
        foreach (VistaDisponivel vista in _disponiveis)
        {
            if (filtro.Length > 0 && !vista.Nome.Contains(filtro, StringComparison.CurrentCultureIgnoreCase))
                continue;

            var linha = new StackPanel();
            linha.Children.Add(new TextBlock { Text = vista.Nome, TextTrimming = TextTrimming.CharacterEllipsis });
            linha.Children.Add(Texto($"{vista.Detalhe} · {vista.LarguraMm:0} × {vista.AlturaMm:0} mm", "Secundario"));

            var item = new Border
            {
                Child = linha,
                Padding = new Thickness(8, 6, 8, 6),
                Margin = new Thickness(0, 0, 0, 6),
                CornerRadius = new CornerRadius(5),
                BorderThickness = new Thickness(1),
                Cursor = Cursors.Hand
            };
            item.SetResourceReference(Border.BackgroundProperty, "Campo");
            item.SetResourceReference(Border.BorderBrushProperty, "Borda");
            // Per-item copies, so each item's handlers keep their own view and press point.
            VistaDisponivel arrastada = vista;
            Point inicio = default;
            item.PreviewMouseLeftButtonDown += (_, e) =>
            {
                // The press point is recorded in window coordinates, to measure how far the mouse
                // has moved before a drag starts.
                inicio = e.GetPosition(null);
                // Duplo clique coloca na folha já ativa, como no Revit.
                if (e.ClickCount == 2)
                {
                    ColocarNaPrancha(arrastada, null);
                    e.Handled = true;
                }
            };
            item.MouseMove += (_, e) =>
            {
                if (e.LeftButton != MouseButtonState.Pressed) return;
                Vector desvio = e.GetPosition(null) - inicio;
                // A drag starts only after the mouse moves past the system minimum drag distance
                // on either axis, so plain clicks and double-clicks do not start one.
                if (Math.Abs(desvio.X) < SystemParameters.MinimumHorizontalDragDistance
                    && Math.Abs(desvio.Y) < SystemParameters.MinimumVerticalDragDistance) return;
                // The view travels with its type as the data key, which AoSoltarNaFolha reads
                // back.
                DragDrop.DoDragDrop(item, new DataObject(typeof(VistaDisponivel), arrastada), DragDropEffects.Copy);
            };
            _listaVistas.Children.Add(item);
        }
        // An empty result, from the filter or from every view being placed, shows a message
        // instead of a blank list.
        if (_listaVistas.Children.Count == 0)
            _listaVistas.Children.Add(Texto("Nenhuma vista disponível.", "Secundario"));
    }

    // ------------------------------------------------------------ pranchas

    private void AoSoltarNaFolha(object remetente, DragEventArgs e)
    {
        // Drops carrying anything other than a view are ignored.
        if (e.Data.GetData(typeof(VistaDisponivel)) is not VistaDisponivel vista) return;
        Point ponto = e.GetPosition(_folha);
        // The drop point is converted to sheet millimetres with Y flipped and becomes the view's
        // centre. For example, with the paper left edge at 102 px and 0.589 px/mm, a drop at x =
        // 397 px gives (397 − 102) / 0.589 ≈ 501 mm.
        ColocarNaPrancha(vista, ((ponto.X - _papelX) / _escala, (_papelY + _papelAltura - ponto.Y) / _escala));
    }

    /// <summary>Põe uma vista na prancha ativa; sem ponto, ela cai no primeiro espaço que cabe, como no Revit.</summary>
    private void ColocarNaPrancha(VistaDisponivel vista, (double X, double Y)? ponto)
    {
        // The placement starts from the view's current template and scale, so its paper size
        // equals the view's own until changed.
        var posicionada = new Posicionada { Vista = vista, ModeloId = vista.ModeloAtualId, Escala = vista.EscalaAtual };
        // The view is added to the sheet before drawing; PrimeiroLugarLivre and the candidate
        // lists skip it by reference.
        _atual.Vistas.Add(posicionada);
        _disponiveis.Remove(vista);

        ComEspera(() =>
        {
            Desenhar(posicionada);
            (double x, double y) = ponto ?? PrimeiroLugarLivre(posicionada);
            DefinirPosicao(posicionada, x, y);
            SelecionarVista(posicionada);
        });
        // Both lists are rebuilt, so the view leaves the left list and is counted on its sheet.
        AtualizarListaDeVistas(string.Empty);
        AtualizarListaDePranchas();
    }

    /// <summary>Varre a folha em linhas até achar um lugar da vista que não bata em outra.</summary>
    private (double X, double Y) PrimeiroLugarLivre(Posicionada nova)
    {
        (double esquerda, double direita, double embaixo, double cima) = AreaUtil();
        // The search starts at the useful area's top-left, with centres inset by half the view's
        // size. It moves right in 10 mm steps, then down a row.
        double meia = nova.LarguraMm / 2;
        double alturaMeia = nova.AlturaMm / 2;
        for (double y = cima - alturaMeia; y >= embaixo + alturaMeia; y -= PassoBuscaMm)
        for (double x = esquerda + meia; x <= direita - meia; x += PassoBuscaMm)
        {
            // A spot is free when, against each other view, the centres are at least half the
            // summed widths apart in X or half the summed heights apart in Y, so touching edges
            // count as free.
            bool encosta = _atual.Vistas.All(o => o == nova
                || Math.Abs(o.XMm - x) >= (o.LarguraMm + nova.LarguraMm) / 2
                || Math.Abs(o.YMm - y) >= (o.AlturaMm + nova.AlturaMm) / 2);
            if (encosta)
                return (x, y);
        }
        // With no free spot, or a useful area smaller than the view, the view goes to the useful
        // area's centre.
        return ((esquerda + direita) / 2, (embaixo + cima) / 2);
    }

    /// <summary>Área útil da folha atual, descontado a margem e o carimbo; o Y cresce de baixo para cima, como no Revit.</summary>
    private (double Esquerda, double Direita, double Embaixo, double Cima) AreaUtil()
    {
        CarimboDisponivel carimbo = CarimboAtual;
        // The margin comes off all four sides; the strip comes off the right or the bottom only
        // for those two positions. For example, an 841 mm sheet with a 10 mm margin and a 180 mm
        // strip on the right leaves 10 to 651 mm across.
        double esquerda = _margemMm, direita = carimbo.LarguraMm - _margemMm;
        double embaixo = _margemMm, cima = carimbo.AlturaMm - _margemMm;
        if (_posicaoCarimbo == "À direita")
            direita -= _faixaCarimboMm;
        else if (_posicaoCarimbo == "Embaixo")
            embaixo += _faixaCarimboMm;
        return (esquerda, direita, embaixo, cima);
    }

    private void TirarDaPrancha(Posicionada p)
    {
        // The double-click handler passes its captured view; a null one is ignored.
        if (p is null) return;
        _atual.Vistas.Remove(p);
        _disponiveis.Add(p.Vista);
        OrdenarDisponiveis();
        // A removed selection is cleared, so the panel does not keep editing a view that is off
        // the sheet.
        if (p == _selecionada)
            _selecionada = null!;
        // The canvas is rebuilt without the view, then the lists, footer and panel are refreshed.
        DesenharFolha();
        AtualizarListaDeVistas(string.Empty);
        AtualizarListaDePranchas();
        AtualizarPainelDaVista();
    }

    private void AtualizarListaDePranchas()
    {
        _listaPranchas.Children.Clear();
        foreach (Prancha prancha in _pranchas)
        {
            var linha = new DockPanel();
            // Each entry shows the sheet's view count on the right, with number and name on the
            // left.
            var contagem = Texto(prancha.Vistas.Count.ToString(), "Secundario");
            DockPanel.SetDock(contagem, Dock.Right);
            linha.Children.Add(contagem);
            linha.Children.Add(new TextBlock { Text = prancha.Numero + " — " + prancha.Nome, TextTrimming = TextTrimming.CharacterEllipsis });

            // The current sheet gets a thicker border and the selection resources; clicking any
            // entry selects its sheet.
            bool atual = prancha == _atual;
            var entrada = new Border
            {
                Padding = new Thickness(9, 7, 9, 7),
                Margin = new Thickness(0, 0, 0, 6),
                CornerRadius = new CornerRadius(5),
                BorderThickness = new Thickness(atual ? 2 : 1),
                Cursor = Cursors.Hand,
                Child = linha
            };
            entrada.SetResourceReference(Border.BackgroundProperty, atual ? "Selecao" : "Campo");
            entrada.SetResourceReference(Border.BorderBrushProperty, atual ? "Destaque" : "Borda");
            // Per-entry copy, so each click selects its own sheet.
            Prancha alvo = prancha;
            entrada.MouseLeftButtonUp += (_, _) => Selecionar(alvo);
            _listaPranchas.Children.Add(entrada);
        }
        AtualizarRodape();
    }

    private void AtualizarRodape()
    {
        // Totals over all sheets, plus the views still available.
        int posicionadas = _pranchas.Sum(p => p.Vistas.Count);
        _rodape.Text = $"{_pranchas.Count} prancha(s) · {posicionadas} vista(s) posicionada(s) · {_disponiveis.Count} fora";
    }

    /// <summary>Empilha as vistas sem sobreposição, da esquerda para a direita dentro da área útil e de cima para baixo.</summary>
    private void Organizar()
    {
        (double esquerda, double direita, double embaixo, double cima) = AreaUtil();
        // x and y track the top-left corner of the next slot, starting at the useful area's
        // top-left.
        double x = esquerda, y = cima;
        double alturaDaLinha = 0;
        foreach (Posicionada p in _atual.Vistas)
        {
            // A view wraps only when it is not first in its row and would pass the right edge, so
            // a view wider than the area still gets a row. For example, in 10 to 651 mm, a 300 mm
            // view spans 10 to 310, the next slot starts at 320, and a 400 mm view there would
            // reach 720, so it wraps. The next row starts below the tallest view plus 10 mm.
            if (x > esquerda && x + p.LarguraMm > direita)
            {
                x = esquerda;
                y -= alturaDaLinha + PassoBuscaMm;
                alturaDaLinha = 0;
            }
            // The centre goes through grid rounding and the clamp, so final positions can differ
            // slightly from the packing.
            DefinirPosicao(p, x + p.LarguraMm / 2, y - p.AlturaMm / 2);
            x += p.LarguraMm + PassoBuscaMm;
            alturaDaLinha = Math.Max(alturaDaLinha, p.AlturaMm);
            // Overflow below the useful area only shows the error; the views stay placed, clamped
            // to the sheet.
            if (y - alturaDaLinha < embaixo)
                MostrarErro(_erro, "As vistas não cabem todas nesta prancha; mova algumas para outra.");
        }
    }

    private void Confirmar()
    {
        _erro.Visibility = Visibility.Collapsed;
        // Sheets with no views are dropped silently; only sheets with views are checked and
        // returned.
        List<Prancha> comVista = _pranchas.Where(p => p.Vistas.Count > 0).ToList();
        if (comVista.Count == 0)
        {
            MostrarErro(_erro, "Arraste pelo menos uma vista para uma prancha.");
            return;
        }
        if (comVista.Any(p => string.IsNullOrWhiteSpace(p.Numero)))
        {
            MostrarErro(_erro, "Toda prancha precisa de número.");
            return;
        }
        // The comparison ignores case, so "A-01" and "a-01" clash; only the first clash found is
        // reported.
        List<IGrouping<string, Prancha>> repetidas = comVista.GroupBy(p => p.Numero, StringComparer.OrdinalIgnoreCase)
            .Where(g => g.Count() > 1).ToList();
        if (repetidas.Count > 0)
        {
            MostrarErro(_erro, $"O número \"{repetidas[0].Key}\" está em mais de uma prancha.");
            return;
        }

        // The single title block id goes to every returned sheet.
        long carimboId = CarimboAtual.Id;
        Pranchas = comVista
            .Select(p => new PranchaMontada(p.Numero, string.IsNullOrWhiteSpace(p.Nome) ? p.Numero : p.Nome, carimboId,
                p.Vistas.Select(v => new VistaNaPrancha(v.Vista.Id, v.XMm, v.YMm, v.ModeloId, v.Escala)).ToList()))
            .ToList();
        // Setting DialogResult closes a window shown with ShowDialog and returns true, with
        // Pranchas already filled.
        DialogResult = true;
    }

    /// <summary>Cursor de espera enquanto a folha é desenhada, coisa lenta em projeto grande.</summary>
    private static void ComEspera(Action acao)
    {
        // finally restores the default cursor even if the action throws.
        Mouse.OverrideCursor = Cursors.Wait;
        try { acao(); }
        finally { Mouse.OverrideCursor = null; }
    }

    private StackPanel Rotulado(string rotulo, Control campo, Thickness? margem = null)
    {
        // Stacks the label above the control, with zero margin unless one is given.
        var painel = new StackPanel { Margin = margem ?? new Thickness(0) };
        painel.Children.Add(Texto(rotulo, "Rotulo"));
        painel.Children.Add(campo);
        return painel;
    }
}
