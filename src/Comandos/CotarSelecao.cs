using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using TorvoVik.Modelo;
using TorvoVik.Ui;

namespace TorvoVik.Comandos;

/// <summary>
/// Cota por Seleção: cada retângulo arrastado sobre paredes vira cotas na hora (a cadeia das
/// paredes e a dimensão total, e o vão dos ambientes entre elas), até o Esc.
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class CotarSelecao : ComandoPago
{
    protected override Result Executar(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        UIDocument uidoc = commandData.Application.ActiveUIDocument;
        if (uidoc.ActiveView is not ViewPlan vista)
        {
            message = "Abra uma planta para cotar.";
            return Result.Failed;
        }

        var janela = new JanelaCotarSelecao();
        if (janela.ShowDialog() != true) return Result.Cancelled;

        var avisos = new List<string>();
        int cotas = Cotar(uidoc, vista, janela.ApenasExternas, avisos);
        string resumo = $"Cotas criadas: {cotas}";
        if (avisos.Count > 0) resumo += "\n\nAvisos:\n" + string.Join("\n", avisos.Take(8));
        Aviso.Mostrar("Cota por Seleção", resumo, TipoAviso.Sucesso);
        return Result.Succeeded;
    }

    /// <summary>
    /// Pede retângulos até o Esc; cada um é cotado na sua transação, com as camadas 2 e 1 por fora e,
    /// sem <paramref name="apenasExternas"/>, o vão de cada ambiente entre as paredes. Devolve quantas
    /// cotas foram criadas.
    /// </summary>
    internal static int Cotar(UIDocument uidoc, ViewPlan vista, bool apenasExternas, List<string> avisos)
    {
        Document doc = uidoc.Document;
        int cotas = 0;
        while (true)
        {
            IList<Element> escolhidos;
            try
            {
                escolhidos = uidoc.Selection.PickElementsByRectangle(new SoParedes(),
                    "Arraste um retângulo sobre as paredes a cotar. Esc sai.");
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return cotas;
            }

            var paredes = escolhidos.OfType<Wall>().ToList();
            if (paredes.Count == 0) continue;
            using var t = new Transaction(doc, "Cota por seleção");
            t.Start();
            var r = CotarPlanta.CotarVista(doc, vista, [2, 1],
                apenasExternas ? ModoCotasInternas.Nenhuma : ModoCotasInternas.PorAmbiente, paredes);
            avisos.AddRange(r.Avisos);
            if (r.Erro != null)
            {
                t.RollBack();
                avisos.Add(r.Erro);
                continue;
            }
            t.Commit();
            cotas += r.Cotas;
        }
    }

    private sealed class SoParedes : ISelectionFilter
    {
        public bool AllowElement(Element elem) => elem is Wall;

        public bool AllowReference(Reference reference, XYZ position) => false;
    }
}
