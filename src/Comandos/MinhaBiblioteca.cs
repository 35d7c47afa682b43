using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TorvoVik.Ui;

namespace TorvoVik.Comandos;

/// <summary>
/// Minha Biblioteca: mostra as famílias guardadas na pasta da biblioteca e carrega a escolhida
/// no projeto, para o usuário posicionar.
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class MinhaBiblioteca : ComandoPago
{
    protected override Result Executar(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        var pasta = PastaDaBiblioteca.Garantir();
        // No folder chosen: the user gave up, so the command ends without a message.
        if (pasta == null) return Result.Cancelled;

        var janela = new JanelaBiblioteca(pasta);
        if (janela.ShowDialog() != true || janela.Escolhida == null) return Result.Cancelled;

        string? erro = CarregarEPosicionar(commandData.Application.ActiveUIDocument, janela.Escolhida.Arquivo);
        if (erro == null) return Result.Succeeded;
        message = erro;
        return Result.Failed;
    }

    /// <summary>
    /// Carrega o .rfa no projeto (ou reaproveita a família de mesmo nome que já está nele) e deixa
    /// o usuário posicionar o primeiro tipo. Devolve o erro, ou null quando deu certo.
    /// </summary>
    internal static string? CarregarEPosicionar(UIDocument uidoc, string arquivo)
    {
        Document doc = uidoc.Document;
        string nome = Path.GetFileNameWithoutExtension(arquivo);
        FamilySymbol? tipo;
        using (var t = new Transaction(doc, "Carregar família"))
        {
            t.Start();
            // Revit loads nothing when the project already has a family of that name; that one is
            // placed instead.
            Family? familia = doc.LoadFamily(arquivo, out Family carregada) ? carregada
                : new FilteredElementCollector(doc).OfClass(typeof(Family)).Cast<Family>().FirstOrDefault(f => f.Name == nome);
            tipo = familia?.GetFamilySymbolIds().Select(id => doc.GetElement(id)).OfType<FamilySymbol>()
                .OrderBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase).FirstOrDefault();
            if (tipo == null)
            {
                t.RollBack();
                return $"Não foi possível carregar a família {nome} no projeto.";
            }
            // A symbol must be active before it can be placed.
            if (!tipo.IsActive) tipo.Activate();
            t.Commit();
        }

        try
        {
            uidoc.PromptForFamilyInstancePlacement(tipo);
        }
        catch (Autodesk.Revit.Exceptions.OperationCanceledException)
        {
            // Esc ends the placing; the instances already placed stay in the project.
        }
        return null;
    }
}
