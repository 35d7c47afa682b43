/*
 * Builds a first-pass Revit model from a reading of a PDF floor plan: after a dialog collects the
 * choices, it creates basic walls and then hosts door and window instances on them. Levels, basic
 * wall types and door and window symbols are gathered first to fill the dialog, which returns the
 * reading and the user's settings. Walls are created inside one transaction and kept by their
 * index in the reading. Openings then find their host through that same index, after a
 * regeneration. When types per size are enabled, TipoComMedida shares a cache across all openings
 * of the run, so each size becomes one type per family.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using TorvoVik.Modelo.PlantaPdf;
using TorvoVik.Ui;

namespace TorvoVik.Comandos;

/// <summary>Modela a partir do PDF: cria as paredes e — se o usuário quiser — as aberturas lidas da planta.
/// Com tipos por medida, cada abertura vira um tipo NOVO do mesmo componente escolhido, duplicado dele.</summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ModelarPdf : ComandoPago
{
    /// <summary>
    /// Compared with ParedePdf.Comprimento in meters, so walls under 10 cm are skipped, and so are
    /// any openings that point at them.
    /// </summary>
    private const double ParedeMinimaM = 0.10; // paredes mais curtas que isso são ignoradas

    protected override Result Executar(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        UIDocument ui = commandData.Application.ActiveUIDocument;
        Document doc = ui.Document;

        // Ordering by elevation makes niveis[0] the lowest level, which becomes the default when
        // the active view is not a plan.
        var niveis = new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>().OrderBy(n => n.Elevation).ToList();
        if (niveis.Count == 0) { message = "O projeto não tem níveis."; return Result.Failed; }
        var tiposParede = new FilteredElementCollector(doc).OfClass(typeof(WallType)).Cast<WallType>()
            .Where(t => t.Kind == WallKind.Basic).OrderBy(t => t.Name).ToList();
        var simPortas = Simbolos(doc, BuiltInCategory.OST_Doors);
        var simJanelas = Simbolos(doc, BuiltInCategory.OST_Windows);

        View view = ui.ActiveView;
        long nivelPadrao = (view as ViewPlan)?.GenLevel?.Id.Value ?? niveis[0].Id.Value;
        var janela = new JanelaModelarPdf(
            niveis.Select(n => (n.Id.Value, n.Name)).ToList(), nivelPadrao,
            tiposParede.Select(t => (t.Id.Value, $"{t.Name} ({Metros(t.Width) * 100d:0} cm)")).ToList(),
            simPortas.Select(p => (p.Id.Value, $"{p.FamilyName} : {p.Name}")).ToList(),
            simJanelas.Select(j => (j.Id.Value, $"{j.FamilyName} : {j.Name}")).ToList(),
            view is ViewPlan);
        // Closing the dialog without confirming, or confirming with no reading, ends the command
        // before the model is touched.
        if (janela.ShowDialog() != true || janela.Leitura == null) return Result.Cancelled;

        LeituraPdf leitura = janela.Leitura;
        Level nivel = niveis.First(n => n.Id.Value == janela.NivelId);
        // Reading coordinates are offsets from this origin, so by default the plan is placed at
        // the project origin, at the chosen level's elevation.
        XYZ origem = new XYZ(0, 0, nivel.Elevation);
        if (janela.EscolherPonto && view is ViewPlan)
        {
            try
            {
                // Pressing Escape raises OperationCanceledException, which returns Cancelled
                // before the transaction starts, so nothing is modelled.
                XYZ pick = ui.Selection.PickPoint("Clique onde fica o canto inferior esquerdo da planta");
                origem = new XYZ(pick.X, pick.Y, nivel.Elevation);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException) { return Result.Cancelled; }
        }

        var avisos = new List<string>();
        // Keyed by the wall's index in leitura.Paredes, not by creation order, because
        // AberturaPdf.Parede refers to that index; if wall 3 is skipped or fails, every opening on
        // wall 3 is skipped too.
        var paredesCriadas = new Dictionary<int, Wall>();
        int portas = 0, janelas = 0;

        using Transaction t = new Transaction(doc, "Modelar do PDF");
        t.Start();
        double alturaPes = Pes(janela.AlturaM);
        for (int i = 0; i < leitura.Paredes.Count; i++)
        {
            ParedePdf p = leitura.Paredes[i];
            if (p.Comprimento < ParedeMinimaM) continue;
            // A wall type picked in the dialog wins; otherwise the closest width is used, e.g. a
            // 0.14 m wall with 12 cm and 15 cm types gets the 15 cm one (difference 0.01 vs 0.02).
            WallType tipo = janela.TipoParedeId is long id
                ? tiposParede.First(w => w.Id.Value == id)
                : MaisProximo(tiposParede, p.Espessura);
            // MaisProximo returns null only for an empty list, so one warning is added and the
            // loop stops.
            if (tipo == null) { avisos.Add("O projeto não tem tipo de parede básica."); break; }
            try
            {
                Line linha = Line.CreateBound(Ponto(origem, p.Inicio), Ponto(origem, p.Fim));
                Wall criada = Wall.Create(doc, linha, tipo.Id, nivel.Id, alturaPes, 0, false, false);
                // A wall is recorded only when creation succeeds; a failure adds a warning
                // numbered from 1.
                paredesCriadas[i] = criada;
            }
            catch (Exception e) { avisos.Add($"Parede {i + 1}: {e.Message}"); }
        }
        doc.Regenerate(); // as aberturas dependem da geometria das paredes

        var porTamanho = new Dictionary<string, FamilySymbol>();
        foreach (AberturaPdf a in leitura.Aberturas)
        {
            if (!paredesCriadas.TryGetValue(a.Parede, out Wall hospedeira)) continue;
            // A null id means no symbol was chosen for that category, so the opening is skipped
            // without being counted or warned about.
            long? @base = a.Tipo == TipoAbertura.Porta ? janela.PortaId : janela.JanelaId;
            var categoria = a.Tipo == TipoAbertura.Porta ? simPortas : simJanelas;
            if (@base == null) continue;
            FamilySymbol simbolo = categoria.First(s => s.Id.Value == @base.Value);
            try
            {
                // Cada medida vira um tipo novo do MESMO componente, nunca mexe na família original
                if (janela.CriarTiposPorMedida) simbolo = TipoComMedida(doc, simbolo, a, porTamanho, avisos);
                // A symbol must be active before an instance of it can be placed.
                if (!simbolo.IsActive) simbolo.Activate();
                FamilyInstance instancia = doc.Create.NewFamilyInstance(Ponto(origem, a.Centro), simbolo,
                    hospedeira, nivel, StructuralType.NonStructural);
                if (a.Tipo == TipoAbertura.Janela)
                {
                    // Both the sill read from the PDF and the dialog default are in meters.
                    double peitoril = a.Peitoril ?? janela.PeitorilPadraoM;
                    Parameter p = instancia.get_Parameter(BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM);
                    // When the family lacks a writable sill parameter, the instance keeps the
                    // family's own sill without a warning.
                    if (p != null && !p.IsReadOnly) p.Set(Pes(peitoril));
                    janelas++;
                }
                else portas++;
            }
            catch (Exception e) { avisos.Add($"{(a.Tipo == TipoAbertura.Porta ? "Porta" : "Janela")} {a.Etiqueta ?? ""}: {e.Message}"); }
        }
        // All walls and openings are committed together as one undo step.
        t.Commit();

        string resumo = $"Escala: 1:{leitura.Escala:0.#}\n" +
                        $"Paredes criadas: {paredesCriadas.Count}\n" +
                        $"Portas: {portas}\nJanelas: {janelas}";
        // Only the first ten warnings are listed.
        if (avisos.Count > 0) resumo += "\n\nAvisos:\n" + string.Join("\n", avisos.Take(10));
        resumo += "\n\nConfira o resultado: é um ponto de partida gerado automaticamente a partir do PDF.";
        Aviso.Mostrar("Modelar do PDF", resumo, TipoAviso.Sucesso);
        return Result.Succeeded;
    }

    /// <summary>Tipo da família com a medida lida do PDF. Cacheado: cada tamanho vira um tipo.</summary>
    private static FamilySymbol TipoComMedida(Document doc, FamilySymbol baseSimbolo, AberturaPdf a,
                                              Dictionary<string, FamilySymbol> cache, List<string> avisos)
    {
        // A largura da etiqueta, quando houver, prevalece sobre a medida do desenho
        double largura = a.LarguraEtiqueta ?? a.Largura;
        double? altura = a.Altura;
        // Sizes are given in whole centimeters, e.g. width 0.8 and height 2.1 give "80 x 210", and
        // width alone gives "80".
        string nome = altura != null ? $"{largura * 100d:0} x {(double)altura * 100d:0}" : $"{largura * 100d:0}";
        // The family id in the key keeps equal sizes in different families apart.
        string chave = $"{baseSimbolo.Family.Id.Value}|{nome}";
        if (cache.TryGetValue(chave, out FamilySymbol encontrado)) return encontrado;

        // Se já existe um tipo com essa medida, reaproveita; senão duplica o original
        FamilySymbol? existente = baseSimbolo.Family.GetFamilySymbolIds()
            .Select(id => doc.GetElement(id)).OfType<FamilySymbol>()
            .FirstOrDefault(s => string.Equals(s.Name, nome, StringComparison.OrdinalIgnoreCase));
        // An existing type with the same name, ignoring case, is reused as it is, and its
        // parameters are not rewritten.
        if (existente != null) { cache[chave] = existente; return existente; }

        FamilySymbol tipo = (FamilySymbol)baseSimbolo.Duplicate(nome);
        bool okLargura = Definir(tipo, Pes(largura), BuiltInParameter.DOOR_WIDTH, BuiltInParameter.WINDOW_WIDTH, BuiltInParameter.GENERIC_WIDTH, "Largura", "Width");
        bool okAltura = altura == null
            || Definir(tipo, Pes((double)altura), BuiltInParameter.DOOR_HEIGHT, BuiltInParameter.WINDOW_HEIGHT, BuiltInParameter.GENERIC_HEIGHT, "Altura", "Height");
        // The warning names the width when the width failed, and the height otherwise.
        if (!okLargura || !okAltura)
            avisos.Add($"Tipo \"{nome}\" de {baseSimbolo.FamilyName}: a família não deixa alterar {(!okLargura ? "a largura" : "a altura")} pelo tipo; confira as medidas.");
        cache[chave] = tipo;
        return tipo;
    }

    /// <summary>Define o primeiro parâmetro de tipo numérico e editável que a família tiver,
    /// testando primeiro os embutidos e depois os nomes dados.</summary>
    private static bool Definir(FamilySymbol tipo, double valor, params object[] nomes)
    {
        // The candidate order is the order of the arguments, with built-ins before the name
        // lookups in the calls above; the first numeric, writable parameter that accepts the value
        // wins.
        Parameter[] candidatos = nomes
            .Select(n => n is BuiltInParameter bip ? tipo.get_Parameter(bip) : tipo.LookupParameter((string)n))
            .Where(p => p != null).ToArray();
        foreach (Parameter p in candidatos)
        {
            if (p == null || p.IsReadOnly || p.StorageType != StorageType.Double) continue;
            // If Set returns false or throws, the next candidate is tried.
            try { if (p.Set(valor)) return true; } catch { /* próximo parâmetro candidato */ }
        }
        return false;
    }

    private static WallType? MaisProximo(List<WallType> tipos, double espessuraM)
        => tipos.OrderBy(t => Math.Abs(Metros(t.Width) - espessuraM)).FirstOrDefault();

    private static List<FamilySymbol> Simbolos(Document doc, BuiltInCategory categoria)
        => new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).OfCategory(categoria)
            .Cast<FamilySymbol>().OrderBy(s => s.FamilyName, StringComparer.Create(
                System.Globalization.CultureInfo.GetCultureInfo("pt-BR"), true)).ThenBy(s => s.Name).ToList();

    /// <summary>
    /// The X and Y of the reading are in meters from the origin, and Z is the origin's, that is,
    /// the level elevation.
    /// </summary>
    private static XYZ Ponto(XYZ origem, P2 m) => new XYZ(origem.X + Pes(m.X), origem.Y + Pes(m.Y), origem.Z);
    /// <summary>
    /// Converts meters to Revit's internal length unit, feet.
    /// </summary>
    private static double Pes(double metros) => UnitUtils.ConvertToInternalUnits(metros, UnitTypeId.Meters);
    private static double Metros(double pes) => UnitUtils.ConvertFromInternalUnits(pes, UnitTypeId.Meters);
}
