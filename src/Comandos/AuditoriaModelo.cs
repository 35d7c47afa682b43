/*
 * Runs a read-only audit of the active Revit document and shows the findings in a report window.
 * Executar creates one Relatorio and passes it through seven checks in a fixed order: warnings,
 * rooms, views, sheets, CAD imports, groups and unused elements. Each check appends rows made of a
 * section title, a severity, a message and an optional hint, so the call order sets the order of
 * sections in the report. Two internal helpers build the project name for the report header and a
 * suggested .xlsx path next to the project file.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using TorvoVik.Modelo;

namespace TorvoVik.Comandos;

[Transaction(TransactionMode.Manual)]
public class AuditoriaModelo : ComandoMelvevex
{
    protected override Result Executar(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        // Assumes a project is open in the UI, since the document is taken from the active UI
        // document.
        Document doc = commandData.Application.ActiveUIDocument.Document;
        Relatorio r = new("Auditoria do modelo", NomeDoProjeto(doc));

        Avisos(doc, r);
        Ambientes(doc, r);
        Vistas(doc, r);
        Pranchas(doc, r);
        Importacoes(doc, r);
        Grupos(doc, r);
        SemUso(doc, r);

        // ShowDialog blocks until the window closes, and the command reports success however the
        // window was closed. The suggested path uses the "auditoria" tag, so C:\Obras\Casa.rvt
        // gives C:\Obras\Casa - auditoria.xlsx.
        new Ui.JanelaRelatorio(r, AjustesGerais.Carregar(), Sugestao(doc, "auditoria")).ShowDialog();
        return Result.Succeeded;
    }

    private static void Avisos(Document doc, Relatorio r)
    {
        // With no warnings the section still gets one information row, and the method returns
        // early.
        IList<FailureMessage> avisos = doc.GetWarnings();
        if (avisos.Count == 0) { r.Add("Avisos do Revit", Gravidade.Informacao, "Nenhum aviso aberto no projeto.", ""); return; }

        // Agrupa pela descrição — vários avisos do mesmo problema viram uma linha com contagem.
        var grupos = avisos.GroupBy(a => a.GetDescriptionText()).OrderByDescending(g => g.Count()).Take(12);
        foreach (var g in grupos)
        {
            // Severity is read only from the first message of each group, so one group gets one
            // severity even if its members differ.
            FailureMessage primeiro = g.First();
            bool grave = primeiro.GetSeverity() == FailureSeverity.Error;
            r.Add("Avisos do Revit", grave ? Gravidade.Erro : Gravidade.Atencao, $"{g.Count()}x  {g.Key}", "");
        }
        // Compares the number of warnings, not groups: 13 warnings falling into 2 groups still add
        // the total line.
        if (avisos.Count > 12) r.Add("Avisos do Revit", Gravidade.Informacao, $"Total de avisos no projeto: {avisos.Count}.", "");
    }

    private static void Ambientes(Document doc, Relatorio r)
    {
        // The collector returns every spatial element, and OfType keeps only rooms.
        List<Room> ambientes = new FilteredElementCollector(doc).OfClass(typeof(SpatialElement)).OfType<Room>().ToList();
        if (ambientes.Count == 0) { r.Add("Ambientes", Gravidade.Atencao, "O projeto não tem ambientes.", "Sem ambientes não há tabela de áreas nem verificação de normas."); return; }

        // Ambiente com área zero = não está fechado ou não foi colocado.
        List<Room> semArea = ambientes.Where(a => a.Area <= 0).ToList();
        // Output is capped at 10 rows; with 14 unclosed rooms this writes 10 rows plus "…e mais
        // 4".
        foreach (Room a in semArea.Take(10)) r.Add("Ambientes", Gravidade.Erro, "Ambiente não fechado ou não colocado: " + Identificar(a), "");
        if (semArea.Count > 10) r.Add("Ambientes", Gravidade.Erro, $"…e mais {semArea.Count - 10} ambiente(s) não fechado(s).", "");

        // Area > 0 keeps an unplaced room from being reported a second time as unnamed.
        List<Room> semNome = ambientes.Where(a => a.Area > 0 && SemNome(a)).ToList();
        foreach (Room a in semNome.Take(10)) r.Add("Ambientes", Gravidade.Atencao, "Ambiente sem nome: " + Identificar(a), "");
        if (semNome.Count > 10) r.Add("Ambientes", Gravidade.Atencao, $"…e mais {semNome.Count - 10} ambiente(s) sem nome.", "");

        // Blank numbers are skipped. The default string comparison makes "101" and "101a"
        // different keys. Only the first 10 repeated numbers are listed, with no overflow line.
        var repetidos = ambientes.Where(a => a.Area > 0)
            .GroupBy(a => a.Number ?? string.Empty)
            .Where(g => g.Key.Length > 0 && g.Count() > 1);
        foreach (var g in repetidos.Take(10)) r.Add("Ambientes", Gravidade.Atencao, $"Número repetido em {g.Count()} ambientes: {g.Key}", "");

        // The total includes unplaced and unclosed rooms.
        r.Add("Ambientes", Gravidade.Informacao, $"Total de ambientes: {ambientes.Count}.", "");
    }

    private static void Vistas(Document doc, Relatorio r)
    {
        // Vistas que já estão em alguma prancha.
        HashSet<ElementId> emPranchas = new FilteredElementCollector(doc).OfClass(typeof(Viewport)).Cast<Viewport>().Select(v => v.ViewId).ToHashSet();

        // Only these six view types are checked, and templates are excluded, so other view types
        // never count as outside sheets.
        List<View> candidatas = new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>()
            .Where(v => !v.IsTemplate && v.ViewType is ViewType.FloorPlan or ViewType.CeilingPlan
                or ViewType.Elevation or ViewType.Section or ViewType.ThreeD or ViewType.DraftingView)
            .ToList();

        List<View> fora = candidatas.Where(v => !emPranchas.Contains(v.Id)).ToList();
        // Severity is Ok only when every candidate is placed. The hint lists at most 8 names; with
        // 11 views outside sheets it shows 8 names followed by "…".
        r.Add("Vistas", fora.Count > 0 ? Gravidade.Atencao : Gravidade.Ok,
            $"{fora.Count} vista(s) fora de pranchas, de {candidatas.Count}.",
            fora.Count > 0 ? string.Join(", ", fora.Take(8).Select(v => v.Name)) + (fora.Count > 8 ? "…" : string.Empty) : string.Empty);

        // Counts every candidate without a view template, whether or not it is on a sheet.
        List<View> semModelo = candidatas.Where(v => v.ViewTemplateId == ElementId.InvalidElementId).ToList();
        if (semModelo.Count > 0)
            r.Add("Vistas", Gravidade.Informacao, $"{semModelo.Count} vista(s) sem modelo de vista.",
                "Sem modelo de vista, cada vista pode sair com padrão diferente na prancha.");
    }

    private static void Pranchas(Document doc, Relatorio r)
    {
        List<ViewSheet> pranchas = new FilteredElementCollector(doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>()
            .Where(s => !s.IsTemplate).ToList();
        if (pranchas.Count == 0) { r.Add("Pranchas", Gravidade.Atencao, "O projeto não tem pranchas.", ""); return; }

        // Sheets with nothing placed are listed up to 10, with no overflow line.
        foreach (ViewSheet s in pranchas.Where(s => s.GetAllPlacedViews().Count == 0).Take(10))
            r.Add("Pranchas", Gravidade.Atencao, "Prancha sem vistas: " + s.SheetNumber + " — " + s.Name, "");

        // Grouping ignores case, so "A101" and "a101" count as the same number; the key shown
        // comes from the first sheet of the group.
        var repetidas = pranchas.GroupBy(s => s.SheetNumber, StringComparer.OrdinalIgnoreCase).Where(g => g.Count() > 1);
        foreach (var g in repetidas) r.Add("Pranchas", Gravidade.Erro, "Número de prancha repetido: " + g.Key, "");

        r.Add("Pranchas", Gravidade.Informacao, $"Total de pranchas: {pranchas.Count}.", "");
    }

    private static void Importacoes(Document doc, Relatorio r)
    {
        List<ImportInstance> todas = new FilteredElementCollector(doc).OfClass(typeof(ImportInstance)).Cast<ImportInstance>().ToList();
        List<ImportInstance> importados = todas.Where(i => !i.IsLinked).ToList();
        if (importados.Count > 0)
            r.Add("Arquivos CAD", Gravidade.Atencao, $"{importados.Count} CAD(s) importado(s) dentro do projeto.",
                "CAD importado pesa o arquivo e traz estilos de linha. Prefira vincular.");
        // Every instance that is not an import is counted as linked.
        int vinculados = todas.Count - importados.Count;
        if (vinculados > 0) r.Add("Arquivos CAD", Gravidade.Informacao, $"{vinculados} CAD(s) vinculado(s).", "");
    }

    private static void Grupos(Document doc, Relatorio r)
    {
        // GetElementCount counts the groups without building a list of elements.
        int grupos = new FilteredElementCollector(doc).OfClass(typeof(Group)).GetElementCount();
        if (grupos > 0) r.Add("Grupos", Gravidade.Informacao, $"{grupos} grupo(s) no modelo.", "");
    }

    private static void SemUso(Document doc, Relatorio r)
    {
        // Any exception is swallowed, so a failure here only drops the Limpeza section instead of
        // aborting the whole audit.
        try
        {
            var semUso = doc.GetUnusedElements(new HashSet<ElementId>());
            if (semUso.Count > 0)
                r.Add("Limpeza", Gravidade.Atencao, $"{semUso.Count} elemento(s) sem uso no projeto.",
                    "Use a ferramenta Limpar Projeto para remover com segurança.");
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Blank names, and the names "Ambiente" or "Room" (trimmed and compared without case), all
    /// count as unnamed.
    /// </summary>
    private static bool SemNome(Room ambiente)
    {
        string nome = ambiente.get_Parameter(BuiltInParameter.ROOM_NAME)?.AsString() ?? string.Empty;
        return string.IsNullOrWhiteSpace(nome) || nome.Trim().Equals("Ambiente", StringComparison.OrdinalIgnoreCase) || nome.Trim().Equals("Room", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Number 101, name Sala and level Térreo give "101 Sala (Térreo)". With no number, Trim
    /// removes the leading space, and with no level the parentheses are left out.
    /// </summary>
    private static string Identificar(Room ambiente)
    {
        string nome = ambiente.get_Parameter(BuiltInParameter.ROOM_NAME)?.AsString() ?? string.Empty;
        string numero = ambiente.Number ?? string.Empty;
        string nivel = ambiente.Level?.Name ?? string.Empty;
        return (numero + " " + nome).Trim() + (nivel.Length > 0 ? " (" + nivel + ")" : string.Empty);
    }

    /// <summary>
    /// The name falls back in order from the project information name to the file name, then to
    /// "Projeto sem nome". An unsaved document has an empty path, so its file name is also empty.
    /// </summary>
    internal static string NomeDoProjeto(Document doc)
    {
        string nome = doc.ProjectInformation?.Name ?? string.Empty;
        if (string.IsNullOrWhiteSpace(nome)) nome = Path.GetFileNameWithoutExtension(doc.PathName);
        return string.IsNullOrWhiteSpace(nome) ? "Projeto sem nome" : nome;
    }

    /// <summary>
    /// An unsaved document gets the base name "Projeto" and the user's Documents folder, giving
    /// Documents\Projeto - auditoria.xlsx for this command.
    /// </summary>
    internal static string Sugestao(Document doc, string tipo)
    {
        string baseNome = Path.GetFileNameWithoutExtension(doc.PathName);
        if (string.IsNullOrWhiteSpace(baseNome)) baseNome = "Projeto";
        string pasta = string.IsNullOrWhiteSpace(doc.PathName)
            ? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
            : Path.GetDirectoryName(doc.PathName);
        return Path.Combine(pasta, baseNome + " - " + tipo + ".xlsx");
    }
}
