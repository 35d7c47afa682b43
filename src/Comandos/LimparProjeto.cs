using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TorvoVik.Ui;

namespace TorvoVik.Comandos;

/// <summary>
/// Limpar Projeto: apaga as famílias, tipos, materiais e estilos que nenhum elemento do modelo
/// usa, escolhidos por categoria.
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class LimparProjeto : ComandoPago
{
    protected override Result Executar(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        Document doc = commandData.Application.ActiveUIDocument.Document;
        var janela = new JanelaLimparProjeto(GruposSemUso(doc));
        if (janela.ShowDialog() != true) return Result.Cancelled;

        var (apagados, falhas) = Apagar(doc, janela.Selecionados);
        if (apagados == 0)
        {
            message = "Nenhum elemento foi apagado.\n\n" + string.Join("\n", falhas.Take(8));
            return Result.Failed;
        }

        string resumo = $"Elementos apagados: {apagados}";
        if (falhas.Count > 0)
            resumo += "\n\nNão foi possível apagar:\n" + string.Join("\n", falhas.Take(8));
        Aviso.Mostrar("Limpar Projeto", resumo, TipoAviso.Sucesso);
        return Result.Succeeded;
    }

    /// <summary>O que não tem uso no projeto (a mesma consulta da auditoria), por categoria.</summary>
    internal static List<GrupoSemUso> GruposSemUso(Document doc) =>
        doc.GetUnusedElements(new HashSet<ElementId>())
            .Select(id => doc.GetElement(id)).OfType<Element>()
            .GroupBy(e => e.Category?.Name ?? "Outros")
            .Select(g => new GrupoSemUso(g.Key, g.Count(), g.Select(e => e.Id.Value).ToList(),
                g.Select(e => e.Name).OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase).ToList()))
            .ToList();

    /// <summary>Apaga os escolhidos numa transação; o que o Revit recusar vira aviso e o resto segue.</summary>
    internal static (int Apagados, List<string> Falhas) Apagar(Document doc, IReadOnlyList<long> ids)
    {
        int apagados = 0;
        var falhas = new List<string>();
        using var t = new Transaction(doc, "Limpar projeto");
        t.Start();
        foreach (long id in ids)
        {
            var elemento = new ElementId(id);
            string nome = doc.GetElement(elemento)?.Name ?? id.ToString();
            try
            {
                doc.Delete(elemento);
                apagados++;
            }
            catch (Exception ex)
            {
                falhas.Add($"{nome}: {ex.Message}");
            }
        }
        t.Commit();
        return (apagados, falhas);
    }
}
