using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using TorvoVik.Modelo;

namespace TorvoVik.Comandos;

/// <summary>Criar Elevações: uma elevação por lado do bloco, vista de fora dele.</summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class CriarElevacoes : VistasDosBlocos
{
    protected override string Titulo => "Criar Elevações";
    protected override string Pergunta => "Quais elevações criar?";
    protected override ViewFamily Familia => ViewFamily.Elevation;

    protected override (string Chave, string Nome, string Descricao, string Vista)[] Opcoes =>
    [
        ("frontal", "Elevação frontal", "O lado de baixo do bloco na planta.", "ELEVAÇÃO FRONTAL"),
        ("posterior", "Elevação posterior", "O lado de cima do bloco na planta.", "ELEVAÇÃO POSTERIOR"),
        ("esquerda", "Elevação lateral esquerda", "O lado esquerdo do bloco na planta.", "ELEVAÇÃO LATERAL ESQUERDA"),
        ("direita", "Elevação lateral direita", "O lado direito do bloco na planta.", "ELEVAÇÃO LATERAL DIREITA"),
    ];

    protected override View Criar(Document doc, ViewPlan planta, ViewFamilyType tipo, RegiaoBloco regiao, string chave)
    {
        // The side's outward direction, which is also the elevation's view direction (towards
        // the viewer).
        XYZ fora = chave switch
        {
            "frontal" => regiao.EixoY.Negate(),
            "posterior" => regiao.EixoY,
            "esquerda" => regiao.EixoX.Negate(),
            _ => regiao.EixoX,
        };

        // The marker stands outside the side, a margin away from the wall faces.
        Bloco b = regiao.Bloco;
        double meio = Math.Abs(fora.DotProduct(regiao.EixoX)) * (b.MaxX - b.MinX) / 2
                      + Math.Abs(fora.DotProduct(regiao.EixoY)) * (b.MaxY - b.MinY) / 2;
        XYZ origem = Centro(regiao) + fora * (meio + Margem);
        var marcador = ElevationMarker.CreateElevationMarker(doc, tipo.Id, origem, planta.Scale);
        ViewSection elevacao = marcador.CreateElevation(doc, planta.Id, 0);
        // The marker turns until the elevation looks at the block from this side.
        double giro = elevacao.ViewDirection.AngleOnPlaneTo(fora, XYZ.BasisZ);
        if (giro > 1e-9 && giro < 2 * Math.PI - 1e-9)
            ElementTransformUtils.RotateElement(doc, marcador.Id, Line.CreateUnbound(origem, XYZ.BasisZ), giro);
        doc.Regenerate();

        // The crop takes the block's width and height; the depth stays the elevation's own.
        BoundingBoxXYZ atual = elevacao.CropBox;
        BoundingBoxXYZ recorte = Envolver(regiao, atual.Transform);
        recorte.Min = new XYZ(recorte.Min.X, recorte.Min.Y, atual.Min.Z);
        recorte.Max = new XYZ(recorte.Max.X, recorte.Max.Y, atual.Max.Z);
        elevacao.CropBox = recorte;
        elevacao.CropBoxActive = true;
        return elevacao;
    }
}
