using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TorvoVik.Modelo;
using TorvoVik.Ui;

namespace TorvoVik.Comandos;

/// <summary>
/// Base dos comandos que criam vistas para cada bloco de paredes da planta ativa, ou para cada
/// caixa de escopo marcada, recortadas pelo bloco.
/// </summary>
public abstract class VistasDosBlocos : ComandoPago
{
    /// <summary>Paredes a até 2 m uma da outra (1 m para cada lado) ficam no mesmo bloco.</summary>
    private static readonly double Folga = UnitUtils.ConvertToInternalUnits(1, UnitTypeId.Meters);

    /// <summary>Quanto a vista passa do bloco, para cada lado.</summary>
    protected static readonly double Margem = UnitUtils.ConvertToInternalUnits(1, UnitTypeId.Meters);

    protected abstract string Titulo { get; }
    protected abstract string Pergunta { get; }
    protected abstract ViewFamily Familia { get; }

    /// <summary>As vistas oferecidas: a chave, o nome e a descrição na janela, e o nome da vista criada.</summary>
    protected abstract (string Chave, string Nome, string Descricao, string Vista)[] Opcoes { get; }

    /// <summary>Cria a vista de uma opção para uma região.</summary>
    protected abstract View Criar(Document doc, ViewPlan planta, ViewFamilyType tipo, RegiaoBloco regiao, string chave);

    /// <summary>
    /// Cria as vistas escolhidas de cada região numa transação, com o sufixo da região no nome;
    /// um nome que já existe é pulado e contado.
    /// </summary>
    internal (List<string> Criadas, int Puladas, List<string> Avisos) Criar(
        Document doc, ViewPlan planta, List<RegiaoBloco> regioes, ISet<string> opcoes)
    {
        var criadas = new List<string>();
        var avisos = new List<string>();
        int puladas = 0;
        ViewFamilyType? tipo = CriarVistas.TipoDeVista(doc, Familia);
        if (tipo == null) return (criadas, puladas, [$"O projeto não tem tipo de vista para o {Titulo}."]);
        var existentes = CriarVistas.NomesDasVistas(doc);

        using var t = new Transaction(doc, Titulo);
        t.Start();
        foreach (RegiaoBloco regiao in regioes)
        foreach (var opcao in Opcoes.Where(o => opcoes.Contains(o.Chave)))
        {
            string nome = opcao.Vista + regiao.Sufixo;
            if (!existentes.Add(nome))
            {
                puladas++;
                continue;
            }
            try
            {
                Criar(doc, planta, tipo, regiao, opcao.Chave).Name = nome;
                criadas.Add(nome);
            }
            catch (Exception ex)
            {
                avisos.Add($"{nome}: {ex.Message}");
            }
        }
        t.Commit();
        return (criadas, puladas, avisos);
    }

    protected override Result Executar(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        UIDocument uidoc = commandData.Application.ActiveUIDocument;
        Document doc = uidoc.Document;
        if (uidoc.ActiveView is not ViewPlan planta)
        {
            message = $"Abra uma planta para usar o {Titulo}.";
            return Result.Failed;
        }

        var caixas = RegiaoBloco.CaixasDeEscopo(doc);
        var janela = new JanelaVistas(Titulo, Pergunta, Opcoes.Select(o => (o.Chave, o.Nome, o.Descricao, true)),
            caixas.Select(c => (c.Id.Value, c.Name)));
        if (janela.ShowDialog() != true) return Result.Cancelled;

        var regioes = Regioes(doc, planta, janela.UsarCaixasDeEscopo, janela.CaixasSelecionadas);
        if (regioes.Count == 0)
        {
            message = janela.UsarCaixasDeEscopo
                ? "Nenhuma das caixas de escopo marcadas pôde ser lida."
                : "A planta ativa não tem paredes.";
            return Result.Failed;
        }
        return CriarVistas.Concluir(Titulo, Criar(doc, planta, regioes, janela.OpcoesSelecionadas), ref message);
    }

    /// <summary>Os blocos das paredes da planta, ou as caixas de escopo marcadas.</summary>
    internal static List<RegiaoBloco> Regioes(Document doc, ViewPlan planta, bool porCaixas, IEnumerable<long> caixas) =>
        porCaixas
            ? RegiaoBloco.DasCaixas(doc, planta, caixas)
            : RegiaoBloco.DasParedes(new FilteredElementCollector(doc, planta.Id).OfClass(typeof(Wall)).Cast<Wall>(), planta, Folga);

    /// <summary>A caixa que envolve o bloco com a margem, nos eixos de <paramref name="eixos"/>.</summary>
    protected static BoundingBoxXYZ Envolver(RegiaoBloco regiao, Transform eixos)
    {
        Bloco b = regiao.Bloco;
        var locais = (
            from x in new[] { b.MinX - Margem, b.MaxX + Margem }
            from y in new[] { b.MinY - Margem, b.MaxY + Margem }
            from z in new[] { b.MinZ - Margem, b.MaxZ + Margem }
            let p = regiao.EixoX * x + regiao.EixoY * y + XYZ.BasisZ * z - eixos.Origin
            select new XYZ(p.DotProduct(eixos.BasisX), p.DotProduct(eixos.BasisY), p.DotProduct(eixos.BasisZ))).ToList();
        return new BoundingBoxXYZ
        {
            Transform = eixos,
            Min = new XYZ(locais.Min(p => p.X), locais.Min(p => p.Y), locais.Min(p => p.Z)),
            Max = new XYZ(locais.Max(p => p.X), locais.Max(p => p.Y), locais.Max(p => p.Z)),
        };
    }

    /// <summary>O centro do bloco na altura da base, no modelo.</summary>
    protected static XYZ Centro(RegiaoBloco regiao) =>
        regiao.EixoX * ((regiao.Bloco.MinX + regiao.Bloco.MaxX) / 2) + regiao.EixoY * ((regiao.Bloco.MinY + regiao.Bloco.MaxY) / 2)
        + XYZ.BasisZ * regiao.Bloco.MinZ;
}
