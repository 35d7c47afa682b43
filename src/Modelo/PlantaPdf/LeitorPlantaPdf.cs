using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Graphics;

namespace TorvoVik.Modelo.PlantaPdf;

/// <summary>
/// Lê uma planta PDF vetorial de CAD e devolve paredes + aberturas.
///
/// Como funciona:
///  - As paredes cortadas são polígonos preenchidos com cor escura; cada par de arestas paralelas
///    à distância de uma espessura de parede vira uma faixa, reconduzida ao eixo da parede.
///  - Portas/janelas podem ter etiquetas "850x2100" / "1200x2100/720"; o vão entre faixas
///    alinhadas é a abertura correspondente.
///
/// A escala vem das cotas do desenho, ou é informada por quem chama.
/// </summary>
public static class LeitorPlantaPdf
{
    /// <summary>
    /// One point is 1/72 inch, about 0.3528 mm.
    /// </summary>
    private const double MmPorPonto = 25.4 / 72.0;

    /// <summary>Espessura de parede de interesse: entre 6 cm e 45 cm.</summary>
    private const double EspessuraMin = 0.06;
    private const double EspessuraMax = 0.45;

    /// <summary>Faixa de vão válido entre duas faixas alinhadas.</summary>
    private const double VaoMin = 0.45;
    private const double VaoMax = 3.60;

    /// <summary>
    /// Only a comma decimal with exactly two digits matches, such as "3,50"; "3.50" does not.
    /// </summary>
    private static readonly Regex Cota = new(@"^\d+,\d{2}$", RegexOptions.Compiled);

    private static readonly Regex EtiquetaEsquadria =
        new(@"^(\d+(?:,\d+)?)x(\d+(?:,\d+)?)(?:/(\d+(?:,\d+)?))?$", RegexOptions.Compiled);

    public static int ContarPaginas(string caminho)
    {
        using var doc = PdfDocument.Open(caminho);
        return doc.NumberOfPages;
    }

    public static LeituraPdf Ler(string caminho, int numeroPagina = 1, double? escalaInformada = null)
    {
        using var doc = PdfDocument.Open(caminho);
        // Page numbers start at 1.
        if (numeroPagina < 1 || numeroPagina > doc.NumberOfPages)
            throw new ArgumentException($"O PDF tem {doc.NumberOfPages} página(s).");

        Page pagina = doc.GetPage(numeroPagina);
        var avisos = new List<string>();

        // Traços (linhas desenhadas). Usados para classificar vãos e estimar a escala.
        List<Segmento> tracos = Tracos(pagina);
        List<Word> palavras = pagina.GetWords().ToList();

        bool escalaDetectada = escalaInformada == null;
        // A scale given by the caller skips detection. Without it and without at least three
        // readable dimensions, reading stops here.
        double escala = escalaInformada
                        ?? EstimarEscala(palavras, tracos, avisos)
                        ?? throw new InvalidOperationException(
                            "Não encontrei cotas legíveis para calcular a escala. Informe a escala do desenho.");

        // 1 ponto PDF = 1/72 pol. sobre o papel; na escala E, metros reais por ponto = (25,4/72)·E/1000.
        double mPorPt = MmPorPonto * escala / 1000.0;

        // Paredes cortadas: polígonos preenchidos com cor escura.
        List<List<P2>> poligonos = PoligonosEscuros(pagina);
        if (poligonos.Count == 0)
            throw new InvalidOperationException(
                "Não encontrei paredes preenchidas no PDF. A leitura funciona com PDF vetorial exportado do " +
                "CAD/Revit, com as paredes cortadas preenchidas (hachura sólida). PDF escaneado não tem vetores para ler.");

        List<Etiqueta> etiquetas = LerEtiquetas(palavras);
        var verticesEscuros = poligonos.SelectMany(p => p).ToList();

        var faixasBrutas = DetectarFaixas(poligonos, mPorPt);
        List<Faixa> faixas = ManterDesenhoPrincipal(faixasBrutas, mPorPt, avisos);
        (List<Faixa> paredes, List<Vao> vaos) = UnirELocalizarAberturas(faixas, tracos, verticesEscuros, etiquetas, mPorPt);

        // Encontros em T/L: o fim de uma parede que topa em outra perpendicular tende a parar antes
        // do encontro, deixando um buraco no canto. Estende até o encontro.
        ConectarEncontros(paredes, mPorPt);

        List<P2> todosOsPontos = paredes.SelectMany(f => new[] { f.Ponto(f.T0), f.Ponto(f.T1) }).ToList();
        if (todosOsPontos.Count == 0)
            throw new InvalidOperationException("Nenhuma parede foi reconhecida no PDF.");

        // Origem no canto inferior esquerdo: o modelo fica entre x [0..], y [0..].
        var origem = new P2(todosOsPontos.Min(p => p.X), todosOsPontos.Min(p => p.Y));

        // This shifts a point to the origin and converts it from points to metres.
        P2 Mm(P2 pt) => (pt - origem) * mPorPt;

        List<ParedePdf> paredesMm = paredes.Select(f => new ParedePdf(
                Mm(f.Ponto(f.T0)), Mm(f.Ponto(f.T1)),
                f.Espessura * mPorPt))
            .ToList();

        List<AberturaPdf> aberturasMm = vaos.Select(v => new AberturaPdf(
                v.Parede,
                Mm(paredes[v.Parede].Ponto(v.T)),
                v.Largura * mPorPt,
                v.Tipo,
                v.Etiqueta?.Largura,
                v.Etiqueta?.Altura,
                v.Etiqueta?.Peitoril,
                v.Etiqueta?.Texto))
            .ToList();

        avisos.Add($"Paredes: {paredesMm.Count}; portas: {aberturasMm.Count(a => a.Tipo == TipoAbertura.Porta)}; " +
                   $"janelas: {aberturasMm.Count(a => a.Tipo == TipoAbertura.Janela)}.");

        return new LeituraPdf(escala, escalaDetectada, paredesMm, aberturasMm, avisos, origem, mPorPt);
    }

    // ----------------------------------------------------------------- leitura

    private static List<Segmento> Tracos(Page pagina)
    {
        var saida = new List<Segmento>();
        foreach (PdfPath caminho in pagina.Paths.Where(c => c.IsStroked))
        foreach (PdfSubpath sub in caminho)
        foreach (PdfSubpath.IPathCommand cmd in sub.Commands)
        {
            // Zero-length lines have no direction and are dropped.
            if (cmd is PdfSubpath.Line l && !l.From.Equals(l.To))
                saida.Add(new Segmento(Ponto(l.From), Ponto(l.To)));
        }
        return saida;
    }

    private static List<List<P2>> PoligonosEscuros(Page pagina)
    {
        var saida = new List<List<P2>>();
        foreach (PdfPath caminho in pagina.Paths)
        {
            if (!caminho.IsFilled || caminho.FillColor == null) continue;
            var (r, g, b) = caminho.FillColor.ToRGBValues();
            // Any channel above 0.2 makes the fill count as not dark.
            if (r > 0.2 || g > 0.2 || b > 0.2) continue; // só preenchimentos escuros

            foreach (PdfSubpath sub in caminho)
            {
                var pts = new List<P2>();
                foreach (PdfSubpath.IPathCommand cmd in sub.Commands)
                {
                    switch (cmd)
                    {
                        case PdfSubpath.Move m:
                            pts.Add(Ponto(m.Location));
                            break;
                        case PdfSubpath.Line ln:
                            // A line with no Move before it starts the polygon at its From point.
                            if (pts.Count == 0) pts.Add(Ponto(ln.From));
                            pts.Add(Ponto(ln.To));
                            break;
                    }
                }
                // A closing point that repeats the first one is dropped. At least four vertices
                // are needed, so triangles are skipped.
                if (pts.Count > 1 && (pts[0] - pts[^1]).Comprimento < 1e-6) pts.RemoveAt(pts.Count - 1);
                if (pts.Count >= 4) saida.Add(pts);
            }
        }
        return saida;
    }

    private static List<Etiqueta> LerEtiquetas(List<Word> palavras)
    {
        // The label is in millimetres, so width, height and sill are divided by 1000 into metres:
        // Classificar compares the width with the gap, and the sill, tested against 0.01 to
        // choose the type, is the one the window is placed at.
        return palavras
            .Select(p => (p, m: EtiquetaEsquadria.Match(p.Text)))
            .Where(x => x.m.Success)
            .Select(x => new Etiqueta(
                new P2(x.p.BoundingBox.Centroid.X, x.p.BoundingBox.Centroid.Y),
                Numero(x.m.Groups[1].Value) / 1000.0,
                Numero(x.m.Groups[2].Value) / 1000.0,
                x.m.Groups[3].Success ? Numero(x.m.Groups[3].Value) / 1000.0 : null,
                x.p.Text))
            .ToList();
    }

    private static P2 Ponto(PdfPoint p) => new(p.X, p.Y);

    // ----------------------------------------------------------------- escala

    /// <summary>
    /// Cota legível = texto horizontal "N,NN" logo acima de uma linha de cota horizontal que passa
    /// sob o seu centro. A escala sai da razão entre o valor escrito e o comprimento da linha.
    /// </summary>
    private static double? EstimarEscala(List<Word> palavras, List<Segmento> tracos, List<string> avisos)
    {
        // Horizontal means the ends differ by less than 0.2 pt in Y. Lines of 5 pt or less are
        // ignored.
        var palavraHorizontal = tracos
            .Where(s => Math.Abs(s.A.Y - s.B.Y) < 0.2 && Math.Abs(s.A.X - s.B.X) > 5)
            .Select(s => (Esq: Math.Min(s.A.X, s.B.X), Dir: Math.Max(s.A.X, s.B.X), Y: s.A.Y))
            .ToList();

        var estimativas = new List<double>();
        foreach (Word w in palavras.Where(w => w.TextOrientation == TextOrientation.Horizontal && Cota.IsMatch(w.Text)))
        {
            double mm = double.Parse(w.Text.Replace(',', '.'), CultureInfo.InvariantCulture);
            if (mm <= 0) continue;

            double cx = w.BoundingBox.Centroid.X;
            double baseTexto = w.BoundingBox.Bottom;

            // Linha de cota: entre 8 pt abaixo e 1 pt acima da base do texto; fica a mais próxima.
            double? comprimento = palavraHorizontal
                .Where(s => s.Esq <= cx && s.Dir >= cx && s.Y <= baseTexto + 1 && s.Y >= baseTexto - 8)
                .OrderBy(s => baseTexto - s.Y)
                .Select(s => (double?)(s.Dir - s.Esq))
                .FirstOrDefault();
            // Lines of 1 pt or less are too short to give a stable ratio.
            if (comprimento is null or <= 1) continue;

            // The label is read as metres, so ×1000 gives real millimetres, and the line length in
            // points ×MmPorPonto gives paper millimetres. For example, "3,50" over a 99.2 pt line
            // is 3500 / (99.2 × 0.3528 ≈ 35) = 100, which means 1:100.
            estimativas.Add(mm * 1000.0 / (comprimento.Value * MmPorPonto));
        }

        // Fewer than three readings are treated as no scale at all.
        if (estimativas.Count < 3) return null;

        // Mediana resiste a cotas que destoam.
        estimativas.Sort();
        // With an even count this takes the upper of the two middle values.
        double mediana = estimativas[estimativas.Count / 2];
        // The 5% agreement count only goes into the message and does not change the result.
        int concordam = estimativas.Count(e => Math.Abs(e - mediana) / mediana < 0.05);
        avisos.Add($"Escala detectada pelas cotas: 1:{mediana:F1} ({concordam} de {estimativas.Count} cotas concordam).");
        return mediana;
    }

    // ------------------------------------------------------- reconhecimento

    /// <summary>
    /// Agrupa as arestas de cada polígono escuro em faixas: pares de arestas quase paralelas, à
    /// distância de uma espessura de parede, com sobreposição útil. Para cada aresta fica o par
    /// de menor espessura.
    /// </summary>
    private static List<Faixa> DetectarFaixas(List<List<P2>> poligonos, double mPorPt)
    {
        // The limits are in metres and are converted to points, so they depend on the scale. At
        // 1:50 (0.01764 m/pt), 6 cm becomes about 3.4 pt.
        double espessuraMin = EspessuraMin / mPorPt;
        double espessuraMax = EspessuraMax / mPorPt;
        double comprimentoMin = 0.03 / mPorPt;

        var saida = new List<Faixa>();
        foreach (List<P2> pontos in poligonos)
        {
            var segmentos = new List<Segmento>();
            for (int i = 0; i < pontos.Count; i++)
            {
                var s = new Segmento(pontos[i], pontos[(i + 1) % pontos.Count]);
                if (s.Comprimento >= comprimentoMin) segmentos.Add(s);
            }

            // Cada par de arestas gera no máximo uma faixa (o par i-j e o par j-i são o mesmo).
            var paresGerados = new HashSet<(int, int)>();

            for (int i = 0; i < segmentos.Count; i++)
            {
                Segmento a = segmentos[i];
                P2 dir = Canonica(a.Direcao);
                Faixa? melhor = null;
                int melhorJ = -1;
                for (int j = 0; j < segmentos.Count; j++)
                {
                    if (i == j) continue;
                    Segmento b = segmentos[j];
                    // 0.035 is about sin 2°.
                    if (Math.Abs(dir.Cross(b.Direcao)) > 0.035) continue; // ~2°

                    // The cross product with the unit direction is the signed perpendicular
                    // offset, so the difference is the distance between the two parallel edges.
                    double oa = dir.Cross(a.A);
                    double ob = dir.Cross(b.A);
                    double distancia = Math.Abs(oa - ob);
                    if (distancia < espessuraMin || distancia > espessuraMax) continue;

                    double a0 = Math.Min(dir.Dot(a.A), dir.Dot(a.B));
                    double a1 = Math.Max(dir.Dot(a.A), dir.Dot(a.B));
                    double b0 = Math.Min(dir.Dot(b.A), dir.Dot(b.B));
                    double b1 = Math.Max(dir.Dot(b.A), dir.Dot(b.B));
                    double s0 = Math.Max(a0, b0);
                    double s1 = Math.Min(a1, b1);
                    // For example, a 20 cm wall needs at least 24 cm of shared length.
                    if (s1 - s0 < 1.2 * distancia) continue; // precisa sobrepor ao menos ~o grosso da parede

                    // The thinnest matching partner is kept so an edge pairs with its nearest
                    // parallel edge rather than a farther one of the same shape.
                    if (melhor == null || distancia < melhor.Espessura)
                    {
                        melhor = new Faixa { Dir = dir, Offset = 0.5 * (oa + ob), T0 = s0, T1 = s1, Espessura = distancia };
                        melhorJ = j;
                    }
                }

                // When i picks j and j later picks i, only the first of the two is added. The
                // strip's Offset is the midpoint of the two edges, which is the wall axis.
                if (melhor != null && paresGerados.Add((Math.Min(i, melhorJ), Math.Max(i, melhorJ)))) saida.Add(melhor);
            }
        }
        return saida;
    }

    /// <summary>
    /// Algumas folhas juntam a planta com outros desenhos que também têm paredes. Aqui fica o maior
    /// agrupamento de faixas que se tocam/cruzam (pela soma dos comprimentos); o descarte do resto
    /// é reportado nos avisos.
    /// </summary>
    private static List<Faixa> ManterDesenhoPrincipal(List<Faixa> faixas, double mPorPt, List<string> avisos)
    {
        if (faixas.Count == 0) return faixas;

        // Each box grows by 1 m on every side, so strips up to about 2 m apart join the same
        // drawing.
        double folga = 1.0 / mPorPt;
        int[] grupo = Enumerable.Range(0, faixas.Count).ToArray();
        // This is union-find with path halving.
        int Raiz(int x) { while (grupo[x] != x) x = grupo[x] = grupo[grupo[x]]; return x; }

        (double X0, double X1, double Y0, double Y1) Caixa(Faixa f)
        {
            P2 a = f.Ponto(f.T0), b = f.Ponto(f.T1);
            return (Math.Min(a.X, b.X) - folga, Math.Max(a.X, b.X) + folga,
                    Math.Min(a.Y, b.Y) - folga, Math.Max(a.Y, b.Y) + folga);
        }

        var caixas = faixas.Select(Caixa).ToList();
        for (int i = 0; i < faixas.Count; i++)
        for (int j = i + 1; j < faixas.Count; j++)
        {
            if (caixas[i].X0 <= caixas[j].X1 && caixas[i].X1 >= caixas[j].X0 &&
                caixas[i].Y0 <= caixas[j].Y1 && caixas[i].Y1 >= caixas[j].Y0)
                grupo[Raiz(i)] = Raiz(j);
        }

        var grupos = Enumerable.Range(0, faixas.Count).GroupBy(Raiz)
            .Select(g => g.Select(i => faixas[i]).ToList())
            .OrderByDescending(g => g.Sum(f => f.T1 - f.T0))
            .ToList();

        if (grupos.Count > 1)
            avisos.Add($"A folha tem {grupos.Count} desenhos com paredes; foi usado o maior (a planta). " +
                       $"{grupos.Skip(1).Sum(c => c.Count)} trecho(s) de outros desenhos foram ignorados.");
        // The list is never empty here because faixas has at least one strip.
        return grupos[0];
    }

    private static (List<Faixa> paredes, List<Vao> vaos) UnirELocalizarAberturas(
        List<Faixa> faixas, List<Segmento> tracos, List<P2> verticesEscuros,
        List<Etiqueta> etiquetas, double mPorPt)
    {
        double tolOffset = 0.03 / mPorPt;
        double tolEspessura = 0.03 / mPorPt;
        double junta = 0.02 / mPorPt;
        double vaoMin = VaoMin / mPorPt;
        double vaoMax = VaoMax / mPorPt;

        // Faixas do mesmo eixo e grosso viram uma única parede (topo/base da mesma parede, ou redesenho).
        var grupos = new List<List<Faixa>>();
        // Sorting by thickness makes the first member of each group the thinnest. Every later
        // strip is tested against that first member only, and it supplies the direction, offset
        // and thickness of the merged wall.
        foreach (Faixa f in faixas.OrderBy(f => f.Espessura))
        {
            List<Faixa>? grupo = grupos.FirstOrDefault(l =>
                Math.Abs(l[0].Dir.Cross(f.Dir)) < 0.02 &&
                Math.Abs(l[0].Offset - f.Offset * Math.Sign(l[0].Dir.Dot(f.Dir))) < tolOffset &&
                Math.Abs(l[0].Espessura - f.Espessura) < tolEspessura);

            if (grupo == null) grupos.Add(new List<Faixa> { f });
            else grupo.Add(Alinhar(f, grupo[0]));
        }

        var paredes = new List<Faixa>();
        var vaos = new List<Vao>();

        foreach (List<Faixa> grupo in grupos)
        {
            Faixa referencia = grupo[0];
            var trechos = new List<Faixa>();
            foreach (Faixa f in grupo.OrderBy(f => f.T0))
            {
                if (trechos.Count > 0 && f.T0 <= trechos[^1].T1 + junta)
                    trechos[^1].T1 = Math.Max(trechos[^1].T1, f.T1);
                else
                    trechos.Add(new Faixa { Dir = referencia.Dir, Offset = referencia.Offset,
                        T0 = f.T0, T1 = f.T1, Espessura = referencia.Espessura });
            }

            // Funde trechos separados por um vão legítimo em uma única parede; o vão fica descrito entre elas.
            var unidos = new List<Faixa> { trechos[0] };
            var candidatos = new List<(double T, double Largura, TipoAbertura Tipo, Etiqueta? Eti)>();
            for (int i = 1; i < trechos.Count; i++)
            {
                Faixa anterior = unidos[^1];
                Faixa atual = trechos[i];
                double vao = atual.T0 - anterior.T1;
                var abertura = vao >= vaoMin && vao <= vaoMax
                    ? Classificar(anterior, anterior.T1, atual.T0, tracos, verticesEscuros, etiquetas, mPorPt)
                    : null;

                if (abertura == null) { unidos.Add(atual); continue; }

                candidatos.Add(((anterior.T1 + atual.T0) / 2, vao, abertura.Value.Tipo, abertura.Value.Eti));
                // The previous wall is extended across the gap, so the next piece is measured
                // against the extended end. A gap outside 0.45–3.60 m, or one that cannot be
                // classified, starts a separate wall.
                anterior.T1 = atual.T1;
            }

            foreach (Faixa parede in unidos)
            {
                int indice = paredes.Count;
                paredes.Add(parede);
                // A candidate goes to the wall whose range holds its midpoint. The stored index is
                // that wall's position in paredes, which Ler uses later.
                foreach (var a in candidatos.Where(a => a.T > parede.T0 && a.T < parede.T1))
                    vaos.Add(new Vao(indice, a.T, a.Largura, a.Tipo, a.Eti));
            }
        }

        return (paredes, vaos);
    }

    /// <summary>
    /// Reversing the direction negates the offset and turns [T0, T1] into [-T1, -T0], so Ponto
    /// still gives the same page points.
    /// </summary>
    private static Faixa Alinhar(Faixa f, Faixa referencia)
    {
        if (referencia.Dir.Dot(f.Dir) >= 0) return f;
        return new Faixa
        {
            Dir = referencia.Dir,
            Offset = -f.Offset,
            T0 = -f.T1,
            T1 = -f.T0,
            Espessura = f.Espessura
        };
    }

    /// <summary>
    /// Vão entre faixas alinhadas = abertura. Se há vértice de parede preenchida dentro do vão, não
    /// é abertura. Senão: (1) etiqueta próxima do meio do vão com largura parecida — dá o tipo e as
    /// medidas; (2) traços curtos à distância da largura das pontas = porta; (3) traço ao longo do
    /// pano cobrindo a maior parte do vão = janela.
    /// </summary>
    private static (TipoAbertura Tipo, Etiqueta? Eti)? Classificar(
        Faixa parede, double a, double b, List<Segmento> tracos, List<P2> verticesEscuros,
        List<Etiqueta> etiquetas, double mPorPt)
    {
        double largura = b - a;
        P2 d = parede.Dir;

        // O pano está cheio? (vértice de polígono escuro no miolo do vão, dentro da espessura da parede).
        double margem = largura * 0.08;
        // The 8% margin at each end ignores the corner vertices at the gap edges. A 0.9 m gap
        // ignores the outer 7.2 cm.
        bool panoCheio = verticesEscuros.Any(v =>
        {
            double lon = d.Dot(v);
            return lon > a + margem && lon < b - margem && Math.Abs(d.Cross(v) - parede.Offset) < parede.Espessura;
        });
        if (panoCheio) return null;

        P2 centro = parede.Ponto((a + b) / 2);
        double larguraM = largura * mPorPt;
        // A label counts if it lies within 1.5 m of the gap centre and its width is within 25% of
        // the gap.
        double alcance = 1.5 / mPorPt;

        Etiqueta? eti = etiquetas
            .Where(e => (e.Centro - centro).Comprimento <= alcance && Math.Abs(e.Largura - larguraM) <= 0.25 * larguraM)
            .OrderBy(e => (e.Centro - centro).Comprimento)
            .FirstOrDefault();
        if (eti != null) return (eti.Tipo, eti);

        P2 inicio = parede.Ponto(a), fim = parede.Ponto(b);
        int arcos = 0, chanfros = 0;
        foreach (Segmento s in tracos)
        {
            P2 meio = (s.A + s.B) * 0.5;
            double lon = d.Dot(meio);
            // Only traces whose midpoint lies within 1.2 widths beyond either end and 1.3 widths
            // sideways are looked at.
            if (lon < a - largura * 1.2 || lon > b + largura * 1.2) continue;
            double trans = Math.Abs(d.Cross(meio) - parede.Offset);
            if (trans > largura * 1.3) continue;

            if (Math.Abs(d.Cross(s.Direcao)) < 0.05)
            {
                // Linha ao longo do pano, dentro da espessura da parede, cobrindo a maior parte do vão.
                if (trans <= parede.Espessura * 1.3 &&
                    Math.Min(d.Dot(s.A), d.Dot(s.B)) is var inf &&
                    Math.Min(Math.Max(d.Dot(s.A), d.Dot(s.B)), b) - Math.Max(inf, a) >= 0.6 * largura)
                    arcos++;
            }
            else if (s.Comprimento < largura * 0.5)
            {
                // Traço curto a cerca de uma largura de vão de uma das pontas = arco de abertura da folha.
                foreach (P2 ponta in new[] { inicio, fim })
                {
                    double distA = (s.A - ponta).Comprimento, distB = (s.B - ponta).Comprimento;
                    // Both ends must lie 0.8–1.15 widths from the same gap end.
                    if (distA > 0.8 * largura && distA < 1.15 * largura && distB > 0.8 * largura && distB < 1.15 * largura)
                    {
                        chanfros++;
                        break;
                    }
                }
            }
        }

        // A door needs at least three such short traces. The door test runs before the window
        // test, so it wins when both match.
        if (chanfros >= 3) return (TipoAbertura.Porta, null);
        if (arcos >= 1) return (TipoAbertura.Janela, null);
        return null;
    }

    /// <summary>
    /// Cada ponta de parede é estendida até a parede transversal mais próxima que a cruze, desde
    /// que o encontro fique dentro de uma pequena tolerância (3/4 da espessura da outra + 5 cm).
    /// </summary>
    private static void ConectarEncontros(List<Faixa> paredes, double mPorPt)
    {
        double med = 0.05 / mPorPt;
        foreach (Faixa f in paredes)
            for (int extremo = 0; extremo < 2; extremo++)
            {
                double t = extremo == 0 ? f.T0 : f.T1;
                double melhor = double.MaxValue;
                double? corte = null;
                foreach (Faixa o in paredes)
                {
                    if (ReferenceEquals(o, f)) continue;
                    // Walls within about 11.5° of parallel (sin ≈ 0.2) are never joined.
                    double denom = f.Dir.Cross(o.Dir);
                    if (Math.Abs(denom) < 0.2) continue;
                    // tI is the parameter along f where its axis crosses the axis of o.
                    double tI = (o.Ponto(0) - f.Ponto(0)).Cross(o.Dir) / denom;
                    // For example, a 20 cm cross wall allows 0.15 + 0.05 = 0.20 m.
                    double tolLateral = o.Espessura * 0.75 + med;
                    if (Math.Abs(tI - t) > tolLateral) continue;
                    double tOposto = o.Dir.Dot(f.Ponto(tI) - o.Ponto(0));
                    if (tOposto < o.T0 - tolLateral || tOposto > o.T1 + tolLateral) continue;

                    double d = Math.Abs(tI - t);
                    if (d < melhor) { melhor = d; corte = tI; }
                }
                if (corte is double novo)
                {
                    // An end is only ever extended, never shortened. Walls change in place during
                    // the loop, so later walls see earlier extensions.
                    if (extremo == 0) f.T0 = Math.Min(f.T0, novo);
                    else f.T1 = Math.Max(f.T1, novo);
                }
            }
    }

    private static double Numero(string texto) => double.Parse(texto.Replace(',', '.'), CultureInfo.InvariantCulture);

    /// <summary>
    /// Forma canónica da direção (Y positivo; se Y for zero, X positivo): arestas opostas de um
    /// mesmo polígono têm sentidos contrários, e assim passam a ter a mesma direção e offsets comparáveis.
    /// </summary>
    private static P2 Canonica(P2 d) => d.Y < 0 || (Math.Abs(d.Y) < 1e-12 && d.X < 0) ? d * -1 : d;

    // ---------------------------------------------------------------- tipos

    private readonly record struct Segmento(P2 A, P2 B)
    {
        public P2 Direcao => (B - A).Unitario;
        public double Comprimento => (B - A).Comprimento;
    }

    private sealed class Faixa
    {
        public P2 Dir;        // unitária
        public double Offset; // deslocamento ao longo de Dir.Perpendicular
        public double T0;
        public double T1;
        public double Espessura;

        public P2 Ponto(double t) => Dir * t + Dir.Perpendicular * Offset;
    }

    private sealed record Etiqueta(
        P2 Centro,
        double Largura,
        double Altura,
        double? Peitoril,
        string Texto)
    {
        /// <summary>
        /// A sill above 0.01 means a window. A missing or zero sill means a door.
        /// </summary>
        public TipoAbertura Tipo => Peitoril is > 0.01 ? TipoAbertura.Janela : TipoAbertura.Porta;
    }

    /// <summary>
    /// Abertura encontrada: <paramref name="Parede"/> é o índice da parede em que a abertura cai e
    /// <paramref name="T"/> a posição do meio do vão ao longo dela.
    /// </summary>
    private sealed record Vao(
        int Parede,
        double T,
        double Largura,
        TipoAbertura Tipo,
        Etiqueta? Etiqueta);
}
