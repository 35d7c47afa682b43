using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Document = Autodesk.Revit.DB.Document;
using TorvoVik.Modelo;

namespace TorvoVik.Comandos;

/// <summary>
/// A aparência padrão de toda tabela que o MELVEVEX cria.
///
/// A aparência fica num lugar só, do qual todas as tabelas dependem: um modelo de vista.
/// O MELVEVEX cria um modelo aplicado a toda tabela nova, com tamanhos de texto, linhas de grade,
/// título, cabeçalhos e linhas listradas ajustáveis sob Configurações. Mudar uma propriedade
/// ali muda todas as tabelas de uma vez.
/// </summary>
internal static class AparenciaDeTabela
{
    /// <summary>Nome do modelo. Fixo, para operar sempre sobre o mesmo objeto.</summary>
    public const string NomeDoModelo = "TORVOVIK - Tabelas";

    /// <summary>
    /// Devolve o modelo de vista do MELVEVEX, criando-o quando não existe e aplicando a preferência de aparência.
    /// </summary>
    /// <param name="doc">O documento do Revit.</param>
    /// <param name="fonte">A tabela da qual o modelo é criado quando ainda não existe.</param>
    /// <param name="preferencias">A aparência escolhida nas configurações do usuário.</param>
    /// <param name="avisos">Lista que recebe os eventos que exigem revisão.</param>
    /// <returns>O modelo de vista, ou nulo quando a aparência não pode ser criada.</returns>
    public static ViewSchedule ObterModelo(Document doc, ViewSchedule fonte, PreferenciasTabelas preferencias, List<string> avisos)
    {
        // The template is found by its fixed name, so every call reuses the same one. If it is
        // renamed in the project, a new template is created on the next call.
        var modelo = new FilteredElementCollector(doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>()
            .FirstOrDefault(v => v.IsTemplate && v.Name == NomeDoModelo);
        try
        {
            if (modelo == null)
            {
                // The cast can yield null. In that case no appearance is created and the caller
                // gets null.
                modelo = fonte.CreateViewTemplate() as ViewSchedule;
                if (modelo == null) return null;
                modelo.Name = NomeDoModelo;
                // Control is narrowed only when the template is first created. An existing
                // template keeps whatever controlled set it already has.
                SoAparencia(modelo);
            }
            // This runs on every call, not just on creation, so changed preferences reach an
            // existing template and every schedule tied to it.
            Aplicar(doc, modelo, preferencias, avisos);
            return modelo;
        }
        catch (Exception ex)
        {
            // Any failure becomes a warning and a null result, and the schedule then proceeds
            // without the template.
            avisos.Add("Modelo de vista \"" + NomeDoModelo + "\": " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Aplica ao modelo a aparência escolhida nas configurações do usuário.
    /// </summary>
    /// <param name="doc">O documento do Revit.</param>
    /// <param name="vista">O modelo de vista a atualizar.</param>
    /// <param name="preferencias">A aparência escolhida nas configurações do usuário.</param>
    /// <param name="avisos">Lista que recebe as falhas dos tipos de texto.</param>
    public static void Aplicar(Document doc, ViewSchedule vista, PreferenciasTabelas preferencias, List<string> avisos)
    {
        var definicao = vista.Definition;
        // Each property is tried on its own, so one rejected setting neither stops the rest nor
        // adds a warning.
        Tentar(() => definicao.ShowGridLines = preferencias.LinhasDoEixo);
        Tentar(() => definicao.ShowTitle = preferencias.ExibirTitulo);
        Tentar(() => definicao.ShowHeaders = preferencias.ExibirCabecalhos);
        Tentar(() => vista.HasStripedRows = preferencias.ListrarLinhas);
        TipoDeTexto(doc, vista, preferencias.TextoTituloMm, id => vista.TitleTextTypeId = id, avisos);
        TipoDeTexto(doc, vista, preferencias.TextoCabecalhoMm, id => vista.HeaderTextTypeId = id, avisos);
        TipoDeTexto(doc, vista, preferencias.TextoCorpoMm, id => vista.BodyTextTypeId = id, avisos);
    }

    /// <summary>Faz a tabela seguir o modelo da aparência.</summary>
    /// <param name="tabela">A tabela a formatar.</param>
    /// <param name="modelo">O modelo de vista a aplicar.</param>
    /// <param name="nome">Nome da tabela usado no aviso quando não for possível aplicar.</param>
    /// <param name="avisos">Lista que recebe a falha de aplicação.</param>
    public static void Vincular(ViewSchedule tabela, ViewSchedule modelo, string nome,
        List<string> avisos)
    {
        try
        {
            // Checking first turns a template Revit refuses into a warning instead of an
            // exception.
            if (tabela.IsValidViewTemplate(modelo.Id))
                tabela.ViewTemplateId = modelo.Id;
            else
                avisos.Add(nome + ": o Revit não aceitou o modelo de vista nesta tabela.");
        }
        catch (Exception ex)
        {
            avisos.Add(nome + ": o modelo de vista não pôde ser aplicado (" + ex.Message + ").");
        }
    }

    /// <summary>Entrega para o modelo apenas as propriedades de aparência, mantendo os campos de dados livres.</summary>
    /// <param name="modelo">O modelo de vista que recebe o controle.</param>
    private static void SoAparencia(ViewSchedule modelo)
    {
        // Only the graphic appearance parameter stays controlled. Every other template parameter
        // is left free, so each schedule keeps its own data settings.
        var aparencia = new ElementId(BuiltInParameter.SCHEDULE_GRAPHIC_APPERANCE);
        var livres = modelo.GetTemplateParameterIds().Where(id => id != aparencia).ToList();
        modelo.SetNonControlledTemplateParameterIds(livres);
    }

    /// <summary>Acha (ou cria copiando o tipo de texto padrão e ajustando o tamanho) o tipo de texto do tamanho pedido e o aplica à tabela.</summary>
    /// <param name="doc">O documento do Revit.</param>
    /// <param name="vista">A tabela cuja propriedade de tipo de texto será aplicada.</param>
    /// <param name="mm">O tamanho do texto em milímetros.</param>
    /// <param name="atribuir">A escrita da propriedade do tipo de texto na tabela.</param>
    /// <param name="avisos">Lista que recebe a falha de criação ou aplicação.</param>
    private static void TipoDeTexto(Document doc, ViewSchedule vista, double mm,
        Action<ElementId> atribuir, List<string> avisos)
    {
        // Zero or a negative size leaves the schedule's current text type unchanged.
        if (mm <= 0) return;
        // The name is culture-independent with a comma decimal: 2.5 gives "TORVOVIK - Tabela 2,5 mm"
        // and 3 gives "3 mm". Sizes that round alike, such as 2.501 and 2.5, share one type.
        var nome = "TORVOVIK - Tabela " + mm.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture).Replace('.', ',') + " mm";
        try
        {
            var tipo = new FilteredElementCollector(doc).OfClass(typeof(TextNoteType)).Cast<TextNoteType>()
                .FirstOrDefault(t => t.Name == nome);
            if (tipo == null)
            {
                // With no default text type, nothing is created and no warning is added.
                if (!(doc.GetElement(doc.GetDefaultElementTypeId(ElementTypeGroup.TextNoteType)) is TextNoteType padrao)) return;
                tipo = (TextNoteType)padrao.Duplicate(nome);
                // TEXT_SIZE is stored in internal units (feet), so 2.5 mm is about 0.0082. If the
                // parameter is absent, the copy keeps the default size.
                tipo.get_Parameter(BuiltInParameter.TEXT_SIZE)?
                    .Set(UnitUtils.ConvertToInternalUnits(mm, UnitTypeId.Millimeters));
            }
            // A type the schedule rejects is skipped without a warning.
            if (vista.IsValidTextTypeId(tipo.Id)) atribuir(tipo.Id);
        }
        catch (Exception ex) { avisos.Add($"Texto de {mm} mm: {ex.Message}"); }
    }

    /// <summary>Evita que uma preferência não aceita interrompa a criação da tabela.</summary>
    /// <param name="acao">A escrita de propriedade a tentar.</param>
    private static void Tentar(Action acao)
    {
        try { acao(); } catch (Exception) { }
    }
}
