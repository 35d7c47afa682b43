/*
 * Revit command that collects the door and window types, each with its current type mark, nominal
 * width in millimetres and instance count, and hands them to a dialog. The dialog's settings are
 * copied into the preferences and saved, and then the marks the dialog returns are written in one
 * transaction, with cleared marks handled before new ones. A type that cannot be written is noted
 * as a warning and the rest still go through. A summary shows the counts and up to eight warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TorvoVik.Modelo;
using TorvoVik.Ui;

namespace TorvoVik.Comandos;

/// <summary>
/// Renomeia, em cada projeto, o código (Type Mark) dos tipos de porta e janela.
/// A configuração escolhida (escopo, prefixos, dígitos, início e ordem) é salva
/// em preferências.
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class RenomearEsquadrias : ComandoPago
{
    /// <summary>
    /// Revit stores lengths in feet, so a width of 3 ft becomes 3 × 304.8 = 914.4 mm.
    /// </summary>
    const double MmPorPe = 304.8;

    /// <summary>
    /// Order matters: the first parameter with a positive value wins, so a family that fills both
    /// DOOR_WIDTH and ROUGH_WIDTH reports DOOR_WIDTH.
    /// </summary>
    static readonly BuiltInParameter[] Larguras =
    {
        BuiltInParameter.DOOR_WIDTH,
        BuiltInParameter.ROUGH_WIDTH,
        BuiltInParameter.WINDOW_WIDTH,
        BuiltInParameter.GENERIC_WIDTH,
        BuiltInParameter.WINDOW_PARAM_RO_WIDTH,
        BuiltInParameter.DOOR_FINISH_WIDTH,
    };

    protected override Result Executar(ExternalCommandData commandData,
                                              ref string message, ElementSet elements)
    {
        var doc = commandData.Application.ActiveUIDocument.Document;

        var portas = Tipos(doc, BuiltInCategory.OST_Doors);
        var janelas = Tipos(doc, BuiltInCategory.OST_Windows);
        // The command stops only when both lists are empty; types in just one category are enough
        // to open the dialog.
        if (portas.Count == 0 && janelas.Count == 0)
        {
            message = "O projeto não tem famílias de porta nem de janela carregadas.";
            return Result.Failed;
        }

        var prefs = PreferenciasEsquadrias.Carregar();
        var janela = new JanelaRenomearEsquadrias(portas, janelas, prefs);
        // ShowDialog returns a bool?, so false and null both cancel, and the preferences stay
        // unsaved.
        if (janela.ShowDialog() != true) return Result.Cancelled;

        prefs.EscopoPortas = janela.EscopoPortas;
        prefs.EscopoJanelas = janela.EscopoJanelas;
        prefs.PrefixoPorta = janela.PrefixoPorta;
        prefs.PrefixoJanela = janela.PrefixoJanela;
        prefs.Digitos = janela.Digitos;
        prefs.Inicio = janela.Inicio;
        prefs.Ordem = janela.Ordem;
        prefs.LimparNaoUsadas = janela.LimparNaoUsadas;
        // The preferences are saved before the transaction, so they persist even when some marks
        // later fail to write.
        prefs.Salvar();

        int alterados = 0;
        int apagados = 0;
        var falhas = new List<string>();

        using var t = new Transaction(doc, "Renomear esquadrias");
        t.Start();
        // Marcas apagadas vêm primeiro; depois os tipos que recebem marca.
        foreach (var (id, marca) in janela.Marcas.OrderBy(m => m.Value.Length != 0 ? 1 : 0))
        {
            // An id whose element is gone or is not a FamilySymbol is skipped without a warning.
            if (doc.GetElement(new ElementId(id)) is not FamilySymbol tipo) continue;
            var pMarca = tipo.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK);
            if (pMarca == null || pMarca.IsReadOnly)
            {
                falhas.Add($"{tipo.FamilyName} : {tipo.Name} — a marca de tipo é somente leitura.");
                continue;
            }
            try
            {
                pMarca.Set(marca);         // marca vazia apaga a que havia
                if (marca.Length == 0) apagados++;
                else alterados++;
            }
            catch (Exception ex)
            {
                // The failure is recorded and the loop goes on; the commit below keeps every mark
                // already set.
                falhas.Add($"{tipo.FamilyName} : {tipo.Name} — {ex.Message}");
            }
        }
        t.Commit();

        string resumo = $"Marcas de tipo renomeadas: {alterados}";
        if (apagados > 0) resumo += $"\nMarcas apagadas (famílias sem uso): {apagados}";
        // Only the first eight warnings are listed, and the rest are left out of the summary.
        if (falhas.Count > 0) resumo += "\n\nAvisos:\n" + string.Join("\n", falhas.Take(8));
        Aviso.Mostrar("Renomear Esquadrias", resumo, TipoAviso.Sucesso);
        return Result.Succeeded;
    }

    /// <summary>Tipos da categoria com a marca atual, a largura e o nº de ocorrências.</summary>
    static List<EsquadriaTipo> Tipos(Document doc, BuiltInCategory categoria)
    {
        // Placed instances are counted per type id, and a type with no instances has no key here,
        // so GetValueOrDefault gives it 0.
        var usos = new FilteredElementCollector(doc)
            .OfClass(typeof(FamilyInstance)).OfCategory(categoria)
            .WhereElementIsNotElementType()
            .GroupBy(e => e.GetTypeId().Value)
            .ToDictionary(g => g.Key, g => g.Count());

        // A type with no type-mark parameter or a null value gets an empty string as its current
        // mark.
        return new FilteredElementCollector(doc)
            .OfClass(typeof(FamilySymbol)).OfCategory(categoria).Cast<FamilySymbol>()
            .Select(s => new EsquadriaTipo(s.Id.Value, s.FamilyName, s.Name,
                                           s.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK)?.AsString() ?? "",
                                           Largura(s),
                                           usos.GetValueOrDefault(s.Id.Value)))
            .ToList();
    }

    /// <summary>Largura nominal do tipo, em mm — no parâmetro que a família preencher.</summary>
    static double Largura(FamilySymbol tipo)
    {
        foreach (var bip in Larguras)
        {
            // A parameter the family lacks reads as 0 and the loop moves on to the next candidate.
            double pes = tipo.get_Parameter(bip)?.AsDouble() ?? 0;
            if (pes > 0) return pes * MmPorPe;
        }
        // This is 0 when no candidate holds a positive width.
        return 0;
    }
}
