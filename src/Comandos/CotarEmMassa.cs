/*
 * Lists every non-template floor, area and engineering plan in the document, lets the user pick
 * some in a dialog, then dimensions each chosen plan inside one shared transaction. Errors and
 * empty results for a plan are collected instead of stopping the run, so one bad plan does not
 * undo the others. A final summary reports counts, the chosen layers and a capped list of
 * problems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TorvoVik.Ui;

namespace TorvoVik.Comandos
{
    /// <summary>Cota em massa: escolhe as plantas e roda a cotagem em cada uma
    /// dentro de uma transação só.</summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CotarEmMassa : ComandoPago
    {
        /// <summary>
        /// Only these plan kinds are offered; other ViewPlan types, such as ceiling plans, never
        /// reach the dialog.
        /// </summary>
        private static readonly HashSet<ViewType> TiposAceitos = new HashSet<ViewType>
        {
            ViewType.FloorPlan, ViewType.AreaPlan, ViewType.EngineeringPlan
        };

        protected override Result Executar(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;

            // The list is sorted by name, ignoring case under the current culture, so the dialog
            // shows the plans alphabetically.
            List<ViewPlan> vistas = new FilteredElementCollector(doc)
                .OfClass(typeof(ViewPlan))
                .Cast<ViewPlan>()
                .Where(v => !v.IsTemplate && TiposAceitos.Contains(v.ViewType))
                .OrderBy(v => v.Name, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
            if (vistas.Count == 0)
            {
                message = "O projeto não tem plantas baixas.";
                return Result.Failed;
            }

            // Each item carries the element id value, the name and a caption such as "Level 1 ·
            // 1:100"; a plan with no generating level shows "sem nível" instead.
            var itens = vistas.Select(v => new VistaParaCotar(
                    v.Id.Value, v.Name, $"{v.GenLevel?.Name ?? "sem nível"} · 1:{v.Scale}"))
                .ToList();

            JanelaCotarEmMassa janela = new JanelaCotarEmMassa(itens);
            if (janela.ShowDialog() != true) return Result.Cancelled;

            // Filtering the sorted list by the ids the dialog returned keeps the alphabetical
            // order.
            List<ViewPlan> escolhidas = vistas.Where(v => janela.Vistas.Contains(v.Id.Value)).ToList();

            List<string> avisos = new List<string>();
            List<string> semCotas = new List<string>();
            int totalCotas = 0;
            int plantasCotadas = 0;

            using (Transaction t = new Transaction(doc, "Cotar em massa"))
            {
                t.Start();
                foreach (ViewPlan v in escolhidas)
                {
                    // Catching per plan lets the loop go on, and the other plans' dimensions are
                    // still committed.
                    try
                    {
                        CotarPlanta.ResultadoCotagem r =
                            CotarPlanta.CotarVista(doc, v, janela.Camadas, janela.Internas, null);
                        if (r.Erro != null)
                        {
                            semCotas.Add($"{v.Name}: {r.Erro}");
                            continue;
                        }
                        totalCotas += r.Cotas;
                        // A plan with no error but zero dimensions is still listed as a problem;
                        // for example, 5 chosen, 1 error and 1 empty gives "3 de 5".
                        if (r.Cotas > 0) plantasCotadas++;
                        else semCotas.Add($"{v.Name}: nenhuma cota criada.");
                        // Only the first two warnings of each plan are kept.
                        avisos.AddRange(r.Avisos.Take(2).Select(a => $"{v.Name} — {a}"));
                    }
                    catch (Exception ex)
                    {
                        semCotas.Add($"{v.Name}: {ex.Message}");
                    }
                }
                t.Commit();
            }

            string msg = $"Plantas cotadas: {plantasCotadas} de {escolhidas.Count}\n" +
                $"Cotas criadas: {totalCotas}\n" +
                $"Camadas: {string.Join(", ", janela.Camadas.OrderBy(c => c))}";
            // Problems are capped at 8 lines and warnings at 6 so the summary stays short.
            if (semCotas.Count > 0) msg += "\n\nSem cotas:\n" + string.Join("\n", semCotas.Take(8));
            if (avisos.Count > 0) msg += "\n\nAvisos:\n" + string.Join("\n", avisos.Take(6));

            Aviso.Mostrar("Cotar em Massa", msg, TipoAviso.Sucesso);
            // The command reports success even when every plan failed, because failures only
            // appear in the summary.
            return Result.Succeeded;
        }
    }
}
