using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TorvoVik.Ui;

/// <summary>
/// Conjunto unica de icones vetoriais da TorvoVik.
/// </summary>
public static class Icones
{
    /// <summary>
    /// Funcao visual de cada traco do icone.
    /// </summary>
    private enum Tinta
    {
        Base,
        Suave,
        Destaque,
        PreenchidoDestaque,
        Branco
    }

    /// <summary>
    /// Desenho de um icone no espaco de 24 unidades.
    /// </summary>
    /// <param name="Forma">Caminho geometrico no espaco de 24 unidades.</param>
    /// <param name="Tinta">Funcao visual da forma.</param>
    /// <param name="Espessura">Espessura do traco sobre o espaco de 24 unidades.</param>
    /// <param name="Tracejado">Padrao de tracejado do traco.</param>
    private sealed record Traco(
        Geometry Forma,
        Tinta Tinta,
        double Espessura = 1.5,
        double[]? Tracejado = null);

    private static readonly Color Destaque = Color.FromRgb(0x8B, 0x7C, 0xF6);

    private static readonly Color BaseEscuro = Color.FromRgb(0xD6, 0xD7, 0xDB);

    private static readonly Color BaseClaro = Color.FromRgb(0x3F, 0x3F, 0x46);

    /// <summary>
    /// Opacidade aplicada aos icones de acoes indisponiveis no estado atual.
    /// </summary>
    private const double OpacidadeBloqueado = 0.35;

    /// <summary>
    /// Desenhos originais dos icones, mantidos no espaco de 24 unidades.
    /// </summary>
    private static readonly Dictionary<Icone, Traco[]> Desenhos = new()
    {
        [Icone.CotarPlanta] =
        [
            new Traco(Ret(4, 9, 16, 11, 1.5), Tinta.Base),
            new Traco(G("M8 9 H16 M8 15 H16"), Tinta.Suave),
            new Traco(G("M4 17 H20 L18 14.5 M4 17 L6 14.5"), Tinta.Destaque)
        ],
        [Icone.CotarSelecao] =
        [
            new Traco(Ret(3, 9.5, 18, 11, 1.5), Tinta.Suave, 1.5, [1.6, 1.4]),
            new Traco(G("M7 13 L17 13"), Tinta.Base, 2.2),
            new Traco(G("M12 5.2 L8.3 9 H15.7 M12 5.2 V18.8 M12 18.8 L8.3 15 H15.7"), Tinta.Destaque)
        ],
        [Icone.CotarEmMassa] =
        [
            new Traco(Ret(3, 8, 8, 11, 1.5), Tinta.Suave),
            new Traco(Ret(12.5, 8, 8, 11, 1.5), Tinta.Base),
            new Traco(G("M12.5 12 L8.5 15 L12.5 18"), Tinta.Destaque)
        ],
        [Icone.CotarCortes] =
        [
            new Traco(G("M2.5 16 L21.5 7.5 V13 L2.5 21.5 Z"), Tinta.Base),
            new Traco(G("M2.5 21.5 L21.5 13 M7 18.25 L9.2 19.2 M13 15.5 L15.2 16.45 M18.8 12.8 L21.1 13.8"), Tinta.Destaque)
        ],
        [Icone.ModelarPdf] =
        [
            new Traco(G("M6 2.5 H16 L20.5 7 V19 A2.5 2.5 0 0 1 18 21.5 H6 A2.5 2.5 0 0 1 3.5 19 V5 A2.5 2.5 0 0 1 6 2.5 Z M16 2.5 V7 H20.5"), Tinta.Suave),
            new Traco(G("M6.2 17.2 L9.5 13.8 L11.8 16.1 L14.2 11.8 C14.5 11.2 15.4 11.1 15.8 11.7 L18.2 15.3"), Tinta.Destaque, 2.2)
        ],
        [Icone.PisoAutomatico] =
        [
            new Traco(G("M3 14 L12 8.5 L21 14 L12 19.5 Z"), Tinta.Suave),
            new Traco(G("M9 16.35 L12 18.2 L15 16.35 M8.3 14.9 L15.7 14.9"), Tinta.Destaque, 2.6),
            new Traco(G("M13.2 6.3 L14.5 7.7 L17.2 5.8 M17 3.8 H21 V7.8"), Tinta.Base, 1.2)
        ],
        [Icone.ForroAutomatico] =
        [
            new Traco(G("M3 13 L12 18.7 L21 13 L12 7.3 Z"), Tinta.Suave),
            new Traco(G("M9 14.9 L12 13.2 L15 14.9 M8.3 13.85 L15.7 13.85"), Tinta.Destaque, 2.6),
            new Traco(G("M13.2 6.3 L14.5 7.7 L17.2 5.8 M17 3.8 H21 V7.8"), Tinta.Base, 1.2)
        ],
        [Icone.ExtrairFamilias] =
        [
            new Traco(G("M12 3 L20 7.5 V16.5 L12 21 L4 16.5 V7.5 Z"), Tinta.Base),
            new Traco(G("M12 11.4 L20 7.5 M12 11.4 V21 M12 11.4 L4 7.5 M18 5.5 L14.8 7.4 V10.2 L18 8.3 Z"), Tinta.Destaque, 2.0)
        ],
        [Icone.Biblioteca] =
        [
            new Traco(Ret(3.5, 3.5, 7, 7, 1.5), Tinta.Base),
            new Traco(Ret(13.5, 3.5, 7, 7, 1.5), Tinta.Base),
            new Traco(Ret(3.5, 13.5, 7, 7, 1.5), Tinta.Base),
            new Traco(Ret(13.5, 13.5, 7, 7, 1.5), Tinta.Destaque, 2.0)
        ],
        [Icone.CriarCortes] =
        [
            new Traco(Ret(6.5, 4.5, 11, 15, 1.5), Tinta.Base),
            new Traco(G("M9 6.8 H15 M9 9.7 H15 M9 12.6 H15"), Tinta.Destaque, 1.5, [1.5, 1.3]),
            new Traco(Circ(3, 12, 1.8), Tinta.PreenchidoDestaque),
            new Traco(Circ(21, 12, 1.8), Tinta.PreenchidoDestaque)
        ],
        [Icone.CriarElevacoes] =
        [
            new Traco(G("M2.5 17.5 L11.5 8.5 L21.5 18.5"), Tinta.Base),
            new Traco(G("M2.5 17.5 V20.5 M10.2 7.2 V20.5"), Tinta.Suave),
            new Traco(G("M11.5 8.5 V20.5 M16.8 13.3 H20.6 M18.7 11.4 V15.2"), Tinta.Destaque)
        ],
        [Icone.Padroes] =
        [
            new Traco(G("M5 3.5 H19 A1.5 1.5 0 0 1 20.5 5 V19 A1.5 1.5 0 0 1 19 20.5 H5 A1.5 1.5 0 0 1 3.5 19 V5 A1.5 1.5 0 0 1 5 3.5 Z"), Tinta.Base),
            new Traco(Circ(8.5, 6.5, 2.1), Tinta.PreenchidoDestaque),
            new Traco(Circ(15.5, 12, 2.1), Tinta.PreenchidoDestaque),
            new Traco(Circ(10.5, 17.5, 2.1), Tinta.PreenchidoDestaque)
        ],
        [Icone.CriarVistas] =
        [
            new Traco(Ret(7.5, 3.5, 12.5, 12.5, 1.5), Tinta.Suave),
            new Traco(Ret(4, 7.5, 12.5, 12.5, 1.5), Tinta.Base),
            new Traco(G("M8 12 L11.6 14.7 L8 17.4 M15.2 12 L11.6 14.7 L15.2 17.4"), Tinta.Destaque)
        ],
        [Icone.CriarPranchas] =
        [
            new Traco(Ret(2.5, 5, 19, 14, 1.5), Tinta.Base),
            new Traco(G("M11.2 4.2 V5.8 M2.8 11 H21.2"), Tinta.Suave),
            new Traco(Ret(5, 7.5, 5, 4, 0.8), Tinta.Destaque),
            new Traco(Ret(11, 7.5, 3, 4, 0.8), Tinta.Destaque),
            new Traco(Ret(5, 13, 9, 3.5, 0.8), Tinta.Destaque)
        ],
        [Icone.MontarPranchas] =
        [
            new Traco(Ret(2.5, 5, 19, 14, 1.5), Tinta.Base),
            new Traco(G("M2.8 11 H21.2"), Tinta.Suave),
            new Traco(Ret(5, 7.5, 6, 4.5, 0.8), Tinta.Destaque),
            new Traco(G("M12.5 14.7 H19 M15.7 11.5 L19 14.7 L15.7 17.8"), Tinta.Destaque)
        ],
        [Icone.GerarTabelas] =
        [
            new Traco(Ret(3.5, 4.5, 17, 15, 1.5), Tinta.Base),
            new Traco(Ret(3.5, 4.5, 17, 4, 1.5), Tinta.PreenchidoDestaque),
            new Traco(G("M3.5 13 H20.5 M9.5 8.5 V19.5 M15 8.5 V19.5"), Tinta.Suave)
        ],
        [Icone.PublicarPranchas] =
        [
            new Traco(Ret(3.5, 6.5, 14, 13, 1.5), Tinta.Base),
            new Traco(G("M7 11.5 L9.7 14.2 L14.5 9.2"), Tinta.Suave),
            new Traco(G("M15.5 3.5 V10.5 M12.8 7.3 L15.5 10 L18.2 7.3"), Tinta.Destaque, 1.8)
        ],
        [Icone.ExportarTabelas] =
        [
            new Traco(Ret(3.5, 4.5, 13, 15, 1.5), Tinta.Base),
            new Traco(G("M3.5 12.5 H16.5 M10.2 8.1 V17.9 M15 8.1 V17.9"), Tinta.Suave),
            new Traco(G("M15.5 3.5 V10.5 M12.8 7.3 L15.5 10 L18.2 7.3"), Tinta.Destaque, 1.8)
        ],
        [Icone.Auditoria] =
        [
            new Traco(G("M6 3 H18 V20 L15 18.2 L12 20 L9 18.2 L6 20 Z"), Tinta.Base),
            new Traco(G("M8.3 8 H15.7 M8.3 11.3 H15.7"), Tinta.Suave),
            new Traco(Circ(15.5, 15.5, 4), Tinta.Destaque),
            new Traco(G("M17.4 17.4 L21.2 21.2"), Tinta.Destaque, 1.8)
        ],
        [Icone.LimparProjeto] =
        [
            new Traco(G("M8.5 9 V18.5 M12 9 V18.5 M15.5 9 V18.5"), Tinta.Base),
            new Traco(G("M4.5 5.5 H19.5 M9.5 5.5 V4.3 H14.5 V5.5 M6.3 9 H17.7 L17.1 20.1 H6.9 Z"), Tinta.Suave),
            new Traco(G("M14.5 10.8 L20.7 16.4 M16.8 17.5 L20.7 13.6"), Tinta.Destaque)
        ],
        [Icone.VerificarNormas] =
        [
            new Traco(G("M12 3 L5 5.8 V11 C5 15.9 8.1 20.3 12 21.8 C15.9 20.3 19 15.9 19 11 V5.8 Z"), Tinta.Base),
            new Traco(G("M8.8 12.7 L11.1 15 L15.7 10.1"), Tinta.Destaque, 2.2)
        ],
        [Icone.Ajustes] =
        [
            new Traco(Circ(12, 12, 3.2), Tinta.Base),
            new Traco(G("M12 3 V5.3 M12 18.7 V21 M21 12 H18.7 M5.3 12 H3"), Tinta.Base),
            new Traco(G("M17.7 6.3 L16.1 7.9 M7.9 16.1 L6.3 17.7 M17.7 17.7 L16.1 16.1 M7.9 7.9 L6.3 6.3"), Tinta.Suave),
            new Traco(Circ(12, 12, 1.2), Tinta.PreenchidoDestaque)
        ],
        [Icone.RenomearEsquadrias] =
        [
            new Traco(Ret(3.5, 3.5, 9, 17, 1.5), Tinta.Base),
            new Traco(Circ(10.2, 12.5, 0.9), Tinta.Suave),
            new Traco(Ret(14, 8.5, 6.5, 5, 1), Tinta.Destaque),
            new Traco(G("M17.8 12.6 L16.5 11.3 M16.4 12.8 L15.1 11.5 M15.6 13 L14.3 11.7"), Tinta.Destaque)
        ],
        [Icone.Atualizar] =
        [
            new Traco(G("M20.2 9.8 A8.2 8.2 0 0 0 5.4 8.4 M3.8 14.2 A8.2 8.2 0 0 0 18.6 15.6"), Tinta.Base, 1.7),
            new Traco(G("M20.2 9.8 V4.8 H15.2 M3.8 14.2 V19.2 H8.8"), Tinta.Base),
            new Traco(G("M19.5 4.8 L20.2 9.8 L15.2 9.8"), Tinta.Destaque, 2.2),
            new Traco(G("M4.5 19.2 L3.8 14.2 L8.8 14.2"), Tinta.Destaque, 2.2)
        ],
        [Icone.Conta] =
        [
            new Traco(Circ(11, 8.5, 3.5), Tinta.Base),
            new Traco(G("M4.5 19.5 V18 A6.5 6.5 0 0 1 17.5 18 V19.5"), Tinta.Base),
            new Traco(Circ(19, 5.5, 2.2), Tinta.PreenchidoDestaque)
        ],
        [Icone.Logo] =
        [
            new Traco(Ret(1, 1, 22, 22, 6), Tinta.PreenchidoDestaque),
            new Traco(G("M17.8 15.5 A5.45 5.45 0 1 1 18.3 9.2"), Tinta.Branco, 2.0)
        ]
    };

    /// <summary>
    /// Gera um icone vetorial nitido no tema e tamanho indicados.
    /// </summary>
    /// <param name="icone">Icone a desenhar.</param>
    /// <param name="tamanho">Lado efetivo do icone em pixels.</param>
    /// <param name="temaEscuro">Indica se o tema do explorador esta escuro.</param>
    /// <param name="bloqueado">Indica se a acao esta indisponivel no estado atual.</param>
    /// <returns>Imagem renderizada e congelada.</returns>
    public static BitmapSource Gerar(Icone icone, int tamanho, bool temaEscuro,
        bool bloqueado = false)
    {
        DrawingVisual visual = new();
        using (DrawingContext dc = visual.RenderOpen())
        {
            // Opacidade reduzida so no estado indisponivel.
            if (bloqueado)
            {
                dc.PushOpacity(OpacidadeBloqueado);
            }

            dc.PushTransform(new ScaleTransform(tamanho / 24d, tamanho / 24d));
            foreach (Traco traco in Desenhos[icone])
            {
                Desenhar(dc, traco, temaEscuro, bloqueado);
            }

            dc.Pop();
            if (bloqueado)
            {
                dc.Pop();
            }
        }

        // Renderizacao em dobro do lado logico, a 192 dpi, cobre DPI 200%.
        RenderTargetBitmap bitmap = new(
            tamanho * 2,
            tamanho * 2,
            192,
            192,
            PixelFormats.Pbgra32);
        bitmap.Render(visual);
        bitmap.Freeze();
        return bitmap;
    }

    /// <summary>
    /// Desenha um traco do icone com seu tracejado proprio, na cor da tinta.
    /// </summary>
    /// <param name="dc">Contexto de desenho.</param>
    /// <param name="traco">Traco a desenhar.</param>
    /// <param name="temaEscuro">Indica o tema escuro.</param>
    /// <param name="bloqueado">Indica se o icone representa uma acao indisponivel.</param>
    private static void Desenhar(DrawingContext dc, Traco traco, bool temaEscuro,
        bool bloqueado)
    {
        Color baseCor = temaEscuro ? BaseEscuro : BaseClaro;
        Color destaque = bloqueado ? baseCor : Destaque;
        Color cor = traco.Tinta switch
        {
            Tinta.Base => baseCor,
            Tinta.Suave => Color.FromArgb(0x73, baseCor.R, baseCor.G, baseCor.B),
            Tinta.Branco => Colors.White,
            _ => destaque
        };

        SolidColorBrush pincel = new(cor);
        pincel.Freeze();

        if (traco.Tinta == Tinta.PreenchidoDestaque)
        {
            dc.DrawGeometry(pincel, null, traco.Forma);
            return;
        }

        Pen pena = new(pincel, traco.Espessura)
        {
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round,
            LineJoin = PenLineJoin.Round
        };
        if (traco.Tracejado is not null)
        {
            pena.DashStyle = new DashStyle(traco.Tracejado, 0);
            pena.DashCap = PenLineCap.Flat;
        }
        pena.Freeze();
        dc.DrawGeometry(null, pena, traco.Forma);
    }

    /// <summary>
    /// Interpreta os dados SVG e congela o caminho para uso multithread.
    /// </summary>
    /// <param name="dados">Dados de caminho no mini-idioma de `Geometry.Parse`.</param>
    /// <returns>Caminho geometrico congelado.</returns>
    private static Geometry G(string dados)
    {
        Geometry geometria = Geometry.Parse(dados);
        geometria.Freeze();
        return geometria;
    }

    /// <summary>
    /// Cria um retangulo arredondado congelado.
    /// </summary>
    /// <param name="x">Posicao horizontal em unidades de 24.</param>
    /// <param name="y">Posicao vertical em unidades de 24.</param>
    /// <param name="largura">Largura em unidades de 24.</param>
    /// <param name="altura">Altura em unidades de 24.</param>
    /// <param name="raio">Raio dos cantos em unidades de 24.</param>
    /// <returns>Retangulo arredondado congelado.</returns>
    private static Geometry Ret(double x, double y, double largura, double altura,
        double raio = 1.5)
    {
        RectangleGeometry retangulo = new(new Rect(x, y, largura, altura), raio, raio);
        retangulo.Freeze();
        return retangulo;
    }

    /// <summary>
    /// Cria um circulo congelado.
    /// </summary>
    /// <param name="cx">Centro horizontal em unidades de 24.</param>
    /// <param name="cy">Centro vertical em unidades de 24.</param>
    /// <param name="raio">Raio do circulo.</param>
    /// <returns>Elipse circular congelada.</returns>
    private static Geometry Circ(double cx, double cy, double raio)
    {
        EllipseGeometry circulo = new(new Point(cx, cy), raio, raio);
        circulo.Freeze();
        return circulo;
    }
}
