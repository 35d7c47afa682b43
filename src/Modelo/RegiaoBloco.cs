using Autodesk.Revit.DB;

namespace TorvoVik.Modelo;

/// <summary>
/// Um bloco (trecho contínuo de parede) com seu próprio eixo X/Y.
/// </summary>
public sealed record RegiaoBloco(
    Bloco    Bloco,
    XYZ      EixoX,    // Direita do bloco (unitário).
    XYZ      EixoY,    // Cima do bloco    (unitário, ortogonal a EixoX).
    string   Nome)     // "BLOCO 1", "BLOCO 2", etc., o nome da caixa, ou "" para o plano inteiro.
{
    /// <summary>
    /// Gera uma RegiaoBloco por bloco detectado em uma coleção de paredes.
    /// Cada bloco recebe os eixos X/Y da própria vista (já que todos os blocos
    /// de uma mesma planta estão no mesmo plano e compartilham a mesma orientação).
    /// </summary>
    public static List<RegiaoBloco> DasParedes(
        IEnumerable<Wall> paredes,
        View              vista,
        double            folga)
    {
        var eixoX  = vista.RightDirection.Normalize();
        var eixoY  = vista.UpDirection.Normalize();
        var blocos = Bloco.Detectar(paredes, eixoX, eixoY, folga);

        // A lone block gets an empty name so Sufixo adds nothing. With two or more blocks they are
        // numbered from 1 in the order Detectar returns them.
        return blocos.Select((b, i) => new RegiaoBloco(
            b,
            eixoX,
            eixoY,
            Nome: blocos.Count > 1 ? $"BLOCO {i + 1}" : string.Empty))
            .ToList();
    }

    /// <summary>
    /// Gera uma RegiaoBloco a partir de uma caixa de escopo.
    /// O eixo X é o sentido horizontal da caixa mais alinhado com RightDirection da vista.
    /// O eixo Y é a perpendicular horizontal a ele.
    /// </summary>
    public static RegiaoBloco? DaCaixaDeEscopo(Element caixa, View vista)
    {
        var opt    = new Options();
        var geometria = caixa.get_Geometry(opt);
        if (geometria == null) return null;

        var linhas = geometria.OfType<Line>().ToList();
        if (linhas.Count == 0) return null;

        // Deduz os eixos da caixa: pega a primeira aresta horizontal (sem
        // componente em Z) e usa sua direção como referência de eixo.
        var arestaHorizontal = linhas.FirstOrDefault(l => Math.Abs(l.Direction.Z) < 0.01);
        if (arestaHorizontal == null) return null;

        // O eixo X desta caixa: projeta a direção da aresta no plano XY
        // e normaliza. Se a caixa estiver paralela aos eixos do projeto,
        // esse vetor será (1,0,0) ou (0,1,0).
        var horizontal = new XYZ(arestaHorizontal.Direction.X, arestaHorizontal.Direction.Y, 0).Normalize();
        var perpend    = XYZ.BasisZ.CrossProduct(horizontal).Normalize();

        // Para alinhar com a vista, escolhe qual dos dois eixos horizontais
        // é mais alinhado ao RightDirection da vista.
        var direita    = vista.RightDirection.Normalize();
        // Picks the box direction closest to the view's right. For a box turned 30°, the dots are
        // 0.87, -0.87, -0.5 and 0.5, so the edge direction itself wins.
        var eixoX      = new[] { horizontal, horizontal.Negate(), perpend, perpend.Negate() }
                             .OrderByDescending(c => c.DotProduct(direita))
                             .First();
        // Z × X keeps the frame right-handed, so seen from above Y is X turned 90°
        // counterclockwise.
        var eixoY      = XYZ.BasisZ.CrossProduct(eixoX).Normalize();

        // Projeta as pontas das arestas da caixa nos eixos dela.
        var corners = linhas
            .SelectMany(l => new[] { l.GetEndPoint(0), l.GetEndPoint(1) })
            .ToList();

        // Extents are taken in the box's own rotated axes, not world X/Y. Only Z stays in world
        // coordinates.
        var bloco = new Bloco(
            corners.Min(pt => pt.DotProduct(eixoX)),
            corners.Max(pt => pt.DotProduct(eixoX)),
            corners.Min(pt => pt.DotProduct(eixoY)),
            corners.Max(pt => pt.DotProduct(eixoY)),
            corners.Min(pt => pt.Z),
            corners.Max(pt => pt.Z));

        return new RegiaoBloco(bloco, eixoX, eixoY, Nome: caixa.Name);
    }

    /// <summary>
    /// Gera as RegiaoBloco a partir de uma lista de ElementIds de caixas,
    /// na ordem em que os ids vieram.
    /// </summary>
    public static List<RegiaoBloco> DasCaixas(
        Document           doc,
        View               vista,
        IEnumerable<long>   ids)
    {
        // Missing ids and boxes without a usable horizontal line are dropped, so the list can be
        // shorter than the ids. The order is kept.
        return ids
            .Select(id => doc.GetElement(new ElementId(id)))
            .OfType<Element>()
            .Select(caixa => DaCaixaDeEscopo(caixa, vista))
            .OfType<RegiaoBloco>()
            .ToList();
    }

    /// <summary>Texto colado ao fim dos nomes: " - BLOCO 1", " - BLOCO 2", ou "".</summary>
    public string Sufixo =>
        string.IsNullOrWhiteSpace(Nome) ? string.Empty : " - " + Nome.ToUpperInvariant();

    /// <summary>As caixas de escopo do documento, ordenadas pelo nome.</summary>
    public static List<Element> CaixasDeEscopo(Document doc) =>
        new FilteredElementCollector(doc)
            .OfCategory(BuiltInCategory.OST_VolumeOfInterest)
            .WhereElementIsNotElementType()
            .OrderBy(e => e.Name)
            .ToList();
}
