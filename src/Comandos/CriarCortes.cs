using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using TorvoVik.Modelo;

namespace TorvoVik.Comandos;

/// <summary>Criar Cortes: um corte ao longo de cada eixo do bloco, pelo centro dele.</summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class CriarCortes : VistasDosBlocos
{
    protected override string Titulo => "Criar Cortes";
    protected override string Pergunta => "Quais cortes criar?";
    protected override ViewFamily Familia => ViewFamily.Section;

    protected override (string Chave, string Nome, string Descricao, string Vista)[] Opcoes =>
    [
        ("longitudinal", "Corte longitudinal", "Ao longo do eixo horizontal da planta, pelo centro do bloco.", "CORTE LONGITUDINAL"),
        ("transversal", "Corte transversal", "Ao longo do eixo vertical da planta, pelo centro do bloco.", "CORTE TRANSVERSAL"),
    ];

    protected override View Criar(Document doc, ViewPlan planta, ViewFamilyType tipo, RegiaoBloco regiao, string chave)
    {
        XYZ aoLongo = chave == "longitudinal" ? regiao.EixoX : regiao.EixoY;
        // The section runs along the axis with Z up and looks along -(axis × Z), cut through the
        // block's centre (Max.Z = 0) and as deep as the block goes.
        Transform eixos = Transform.Identity;
        eixos.Origin = Centro(regiao);
        eixos.BasisX = aoLongo;
        eixos.BasisY = XYZ.BasisZ;
        eixos.BasisZ = aoLongo.CrossProduct(XYZ.BasisZ);
        BoundingBoxXYZ caixa = Envolver(regiao, eixos);
        caixa.Max = new XYZ(caixa.Max.X, caixa.Max.Y, 0);
        return ViewSection.CreateSection(doc, tipo.Id, caixa);
    }
}
