using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;

namespace TorvoVik.Ui;

/// <summary>Base de toda janela: carrega o tema, some da barra e nasce centralizada no Revit.</summary>
public class JanelaMelvevex : Window
{
    /// <summary>
    /// Every derived window runs this before its own constructor body, so the sizes a subclass sets
    /// are the ones CaberNaTela later trims.
    /// </summary>
    protected JanelaMelvevex()
    {
        // The theme is merged before the resource references below, so "Fundo" and "Texto" resolve
        // from it; CarregarTema always returns a dictionary holding them.
        Resources.MergedDictionaries.Add(CarregarTema());
        SetResourceReference(BackgroundProperty, "Fundo");
        SetResourceReference(ForegroundProperty, "Texto");
        FontFamily = new FontFamily("Segoe UI");
        FontSize = 13;
        ShowInTaskbar = false;
        UseLayoutRounding = true;
        SnapsToDevicePixels = true;
        TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);

        // Com o Revit como dono, as duas janelas andam e fecham juntas.
        var revit = Process.GetCurrentProcess().MainWindowHandle;
        // With no main window handle, the owner stays unset and the window centres on the screen
        // instead.
        if (revit != IntPtr.Zero)
        {
            new WindowInteropHelper(this).Owner = revit;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        else
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        // The interop handle and the final Width, Height, Left and Top exist only from
        // SourceInitialized on, so the title bar and the fit to the screen wait for it.
        SourceInitialized += (_, _) =>
        {
            BarraDeTituloEscura();
            CaberNaTela();
        };
    }

    /// <summary>Reduz a janela quando pede mais espaço do que o monitor oferece.</summary>
    /// <remarks>
    /// Sem isso o WPF impõe o MinWidth/MinHeight no nascimento, mesmo estourando a área de
    /// trabalho. Chamado no SourceInitialized.
    /// </remarks>
    private void CaberNaTela()
    {
        var area = SystemParameters.WorkArea;
        // MinWidth and MinHeight are lowered first, because WPF would otherwise push the new Width
        // and Height back up to the minimum. Example: MinWidth 720 on a 640-wide work area becomes
        // 640.
        MinWidth = Math.Min(MinWidth, area.Width);
        MinHeight = Math.Min(MinHeight, area.Height);
        if (Width > area.Width) Width = area.Width;
        if (Height > area.Height) Height = area.Height;

        // Se o canto ficou fora da área de trabalho atual, a janela nascia cortada. Volta para
        // dentro da área.
        if (Left < area.Left) Left = area.Left;
        // Only the top-left corner is pulled in; a window that is still too wide after the trim is
        // not moved back from the right edge.
        if (Top < area.Top) Top = area.Top;
    }

    /// <summary>Texto com wrap, estilo e margem opcionais.</summary>
    protected TextBlock Texto(string texto, string? estilo = null, Thickness? margem = null)
    {
        var bloco = new TextBlock { Text = texto, TextWrapping = TextWrapping.Wrap };
        // FindResource throws when the style key is missing, so estilo must be a key the theme
        // defines.
        if (estilo != null) bloco.Style = (Style)FindResource(estilo);
        if (margem.HasValue) bloco.Margin = margem.Value;
        return bloco;
    }

    /// <summary>Botão no tema; o primário leva o roxo Destaque.</summary>
    protected Button Botao(string texto, bool primario = false)
    {
        var botao = new Button { Content = texto, MinWidth = 96, Margin = new Thickness(8, 0, 0, 0) };
        if (primario)
        {
            botao.Style = (Style)FindResource("BotaoPrimario");
            // IsDefault lets Enter trigger the primary button, so a window should hold only one
            // primary button.
            botao.IsDefault = true;
        }

        return botao;
    }

    /// <summary>Título em negrito com a explicação embaixo, alinhado à esquerda.</summary>
    protected StackPanel Descrito(string titulo, string descricao)
    {
        var linha = new StackPanel();
        linha.Children.Add(new TextBlock
        {
            Text = titulo, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap,
        });
        linha.Children.Add(Texto(descricao, "Secundario", margem: new Thickness(0, 2, 0, 0)));
        return linha;
    }

    // A escolha é guardada em memória e volta marcada na próxima vez que algum comando as
    // oferecer. As janelas são recriadas a cada uso, então sem isso a marcação reaparecia no
    // padrão a cada abertura.
    private static TorvoVik.Modelo.ModoCotasInternas _ultimaInternas
        = TorvoVik.Modelo.ModoCotasInternas.PorAmbiente;

    /// <summary>
    /// Três opções de cotas internas em botões de rádio.
    /// Entrega o painel e uma leitura da escolha, para a janela juntar no Ok.
    /// </summary>
    protected StackPanel EscolhaCotasInternas(out System.Func<TorvoVik.Modelo.ModoCotasInternas> ler)
    {
        // The last choice is stored only when the reader runs, so a cancelled dialog leaves the
        // previous choice in place.
        var painel = new StackPanel();
        var opcoes = new List<(TorvoVik.Modelo.ModoCotasInternas, RadioButton)>();

        void Opcao(TorvoVik.Modelo.ModoCotasInternas modo, string titulo, string descricao)
        {
            // GroupName makes the three buttons exclusive even if a caller places them under
            // different parents.
            var botao = new RadioButton
            {
                GroupName = "internas",
                Content = Descrito(titulo, descricao),
                Margin = new Thickness(0, 0, 0, 12),
                IsChecked = modo == _ultimaInternas,
            };
            opcoes.Add((modo, botao));
            painel.Children.Add(botao);
        }

        Opcao(TorvoVik.Modelo.ModoCotasInternas.PorAmbiente, "Vão livre de cada ambiente",
            "Largura e comprimento por dentro, de parede a parede. Precisa de ambientes colocados.");
        Opcao(TorvoVik.Modelo.ModoCotasInternas.Cadeias, "Cadeias atravessando a planta",
            "Uma cadeia por fileira de ambientes, com as espessuras das paredes.");
        Opcao(TorvoVik.Modelo.ModoCotasInternas.Nenhuma, "Nenhuma", "Só as cotas por fora da construção.");

        ler = () =>
        {
            // With none checked, FirstOrDefault gives a default tuple, and Item1 is then the
            // enum's zero value rather than the previous choice.
            _ultimaInternas = opcoes.FirstOrDefault(o => o.Item2.IsChecked == true).Item1;
            return _ultimaInternas;
        };
        return painel;
    }

    /// <summary>O fundo elevado com a borda, onde mora cada bloco do conteúdo.</summary>
    protected Border Quadro(UIElement conteudo)
    {
        var quadro = new Border
        {
            Child = conteudo,
            CornerRadius = new CornerRadius(6),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(10, 6, 10, 6),
        };
        quadro.SetResourceReference(Border.BackgroundProperty, "FundoElevado");
        quadro.SetResourceReference(Border.BorderBrushProperty, "Borda");
        return quadro;
    }

    /// <summary>Fileira horizontal de itens, com o alinhamento e a margem dados.</summary>
    protected static StackPanel Linha(HorizontalAlignment alinhamento, Thickness margem,
        params UIElement?[] itens)
    {
        var linha = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = alinhamento, Margin = margem };
        foreach (var item in itens)
        {
            if (item != null) linha.Children.Add(item);
        }

        return linha;
    }

    /// <summary>Monta conteúdo com rolagem + rodapé no padrão das telas de configuração.</summary>
    protected void MontarConteudo(UIElement conteudo, UIElement rodape, UIElement? erro = null,
        Thickness? margem = null)
    {
        var casca = new DockPanel
        {
            Margin = margem ?? new Thickness(22, 20, 22, 18),
            LastChildFill = true,
        };
        // DockPanel lays out children in the order they are added, so the footer is added first
        // and takes the bottom edge, the error line sits above it, and the scroller added last
        // fills what is left.
        DockPanel.SetDock(rodape, Dock.Bottom);
        casca.Children.Add(rodape);
        if (erro != null)
        {
            DockPanel.SetDock(erro, Dock.Bottom);
            casca.Children.Add(erro);
        }

        casca.Children.Add(new ScrollViewer
        {
            Content = conteudo,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
        });
        Content = casca;
    }

    /// <summary>Linha de erro escondida; quem chama mostra com o texto certo.</summary>
    protected TextBlock Erro()
    {
        var bloco = Texto(string.Empty, margem: new Thickness(0, 12, 0, 0));
        bloco.SetResourceReference(TextBlock.ForegroundProperty, "Erro");
        bloco.Visibility = Visibility.Collapsed;
        return bloco;
    }

    protected static void MostrarErro(TextBlock alvo, string mensagem)
    {
        alvo.Text = mensagem;
        alvo.Visibility = Visibility.Visible;
    }

    /// <summary>Tema XAML do assembly; se faltar, o mínimo embutido — a janela nunca nasce nua.</summary>
    private static ResourceDictionary CarregarTema()
    {
        try
        {
            using var xaml = typeof(JanelaMelvevex).Assembly.GetManifestResourceStream("TorvoVik.Ui.Tema.xaml");
            // A stream that is not found returns null instead of throwing, and this also falls
            // through to the minimal theme.
            if (xaml != null) return (ResourceDictionary)XamlReader.Load(xaml);
        }
        catch (Exception)
        {
            // Tema ausente ou corrompido: cai no mínimo abaixo.
        }

        return TemaMinimo();
    }

    // Tema mínimo embutido, com as cores do DESIGN.md.
    private static ResourceDictionary TemaMinimo()
    {
        var tema = new ResourceDictionary();
        void Cor(string chave, string hex)
        {
            // Freezing makes the brushes read-only and shareable, since the same dictionary feeds
            // every window that falls back to it.
            var pincel = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
            pincel.Freeze();
            tema[chave] = pincel;
        }

        Style Texto(double tamanho, FontWeight peso, string cor)
        {
            var estilo = new Style(typeof(TextBlock));
            estilo.Setters.Add(new Setter(TextBlock.FontSizeProperty, tamanho));
            estilo.Setters.Add(new Setter(TextBlock.FontWeightProperty, peso));
            // tema[cor] is read when the style is built, so the colour passed in must already be
            // registered by Cor above.
            estilo.Setters.Add(new Setter(TextBlock.ForegroundProperty, tema[cor]));
            estilo.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
            return estilo;
        }

        Cor("Fundo", "#1E1F22");
        Cor("FundoElevado", "#26272B");
        Cor("Campo", "#2A2B30");
        Cor("CampoHover", "#313238");
        Cor("Borda", "#3A3C42");
        Cor("BordaForte", "#4A4C53");
        Cor("Texto", "#E4E5E9");
        Cor("TextoSecundario", "#9A9CA3");
        Cor("Destaque", "#8B7CF6");
        Cor("DestaqueHover", "#9D90F8");
        Cor("DestaquePressionado", "#7A6AE8");
        Cor("DestaqueTexto", "#B3A8FA");
        Cor("Selecao", "#332D5C");
        Cor("Erro", "#F87171");
        Cor("Sucesso", "#34D399");

        tema["Titulo"] = Texto(15, FontWeights.SemiBold, "Texto");
        tema["Secao"] = Texto(13, FontWeights.SemiBold, "Texto");
        tema["Secundario"] = Texto(12, FontWeights.Normal, "TextoSecundario");
        tema["Rotulo"] = Texto(12, FontWeights.Normal, "TextoSecundario");
        tema["Link"] = Texto(12, FontWeights.Normal, "DestaqueTexto");

        var botao = new Style(typeof(Button));
        botao.Setters.Add(new Setter(BackgroundProperty, tema["Destaque"]));
        botao.Setters.Add(new Setter(ForegroundProperty, Brushes.White));
        botao.Setters.Add(new Setter(PaddingProperty, new Thickness(14, 6, 14, 6)));
        tema["BotaoPrimario"] = botao;
        return tema;
    }

    // A barra de título do Windows nasce branca sobre janela escura; pede ao DWM o modo escuro.
    private void BarraDeTituloEscura()
    {
        var janela = new WindowInteropHelper(this).Handle;
        int escuro = 1;
        // A nonzero HRESULT means the attribute was refused, so the older id is tried next; a
        // failure there is ignored and the title bar stays light.
        if (DwmSetWindowAttribute(janela, DWMWA_USE_IMMERSIVE_DARK_MODE, ref escuro, 4) != 0)
        {
            // Builds antigos do Windows 10 usam o atributo pré-20H1.
            DwmSetWindowAttribute(janela, DWMWA_USE_IMMERSIVE_DARK_MODE_OLD, ref escuro, 4);
        }
    }

    private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;
    private const int DWMWA_USE_IMMERSIVE_DARK_MODE_OLD = 19;

    [System.Runtime.InteropServices.DllImport("dwmapi.dll")]
    private static extern int DwmSetWindowAttribute(IntPtr hwnd, int atributo,
        ref int valor, int tamanho);
}
