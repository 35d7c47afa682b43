using System.Globalization;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TorvoVik.Modelo;
using TorvoVik.Ui;

namespace TorvoVik.Comandos;

/// <summary>
/// Gerar Tabelas: cria as tabelas escolhidas do catálogo (<see cref="TabelasPadrao"/>), com os
/// campos, títulos, totais e agrupamento de cada tipo, e a aparência das preferências.
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class GerarTabelas : ComandoPago
{
    protected override Result Executar(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        Document doc = commandData.Application.ActiveUIDocument.Document;
        var niveis = new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>().OrderBy(n => n.Elevation).ToList();
        var preferencias = PreferenciasTabelas.Carregar();
        var janela = new JanelaGerarTabelas(TabelasPadrao.Todas, niveis.Select(n => (n.Id.Value, n.Name)).ToList(), preferencias);
        if (janela.ShowDialog() != true) return Result.Cancelled;
        // The window wrote the confirmed choices into the preferences.
        preferencias.Salvar();

        var (r, g, b) = JanelaGerarTabelas.Componentes(janela.CorCabecalho);
        var tipos = TabelasPadrao.Todas.Where(t => janela.TabelasSelecionadas.Contains(t.Id)).ToList();
        var (criadas, puladas, avisos) = Gerar(doc, tipos, janela.NiveisSelecionados, janela.Prefixo, janela.Refazer,
            preferencias, new Color(r, g, b));

        string resumo = $"Tabelas criadas: {criadas.Count}"
            + (puladas > 0 ? $"\nPuladas (já existiam): {puladas}" : string.Empty);
        if (criadas.Count > 0) resumo += "\n\n" + string.Join("\n", criadas.Take(12)) + (criadas.Count > 12 ? "\n…" : string.Empty);
        if (avisos.Count > 0) resumo += "\n\nAvisos:\n" + string.Join("\n", avisos.Take(8));
        Aviso.Mostrar("Gerar Tabelas", resumo, TipoAviso.Sucesso);
        return Result.Succeeded;
    }

    /// <summary>
    /// Cria as tabelas numa transação: as de categoria uma por nível escolhido (filtradas nele) ou
    /// uma só, agrupada pelo nível; os resumos; as cópias de tabelas modelo do projeto. Uma tabela
    /// de nome repetido é pulada, ou apagada e criada de novo com <paramref name="refazer"/>.
    /// </summary>
    internal static (List<string> Criadas, int Puladas, List<string> Avisos) Gerar(Document doc, IReadOnlyList<TipoTabela> tipos,
        IReadOnlyList<long> niveisIds, string prefixo, bool refazer, PreferenciasTabelas preferencias, Color cabecalho)
    {
        var niveis = niveisIds.Select(id => doc.GetElement(new ElementId(id))).OfType<Level>().ToList();
        var criadas = new List<string>();
        var avisos = new List<string>();
        int puladas = 0;
        ViewSchedule? modelo = null;

        using var t = new Transaction(doc, "Gerar tabelas");
        t.Start();
        foreach (TipoTabela tipo in tipos)
        {
            // Only the category kinds with a level field split per level; the others are one table each.
            List<Level?> porNivel = tipo.CategoriasRevit.Count > 0 && tipo.ClassificarCampo.Length > 0 && niveis.Count > 0 ? [.. niveis] : [null];
            foreach (Level? nivel in porNivel)
            {
                string nome = Nome(prefixo, tipo, nivel);
                var existente = new FilteredElementCollector(doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>()
                    .FirstOrDefault(v => !v.IsTemplate && v.Name == nome);
                if (existente != null && !refazer)
                {
                    puladas++;
                    continue;
                }
                try
                {
                    ViewSchedule? tabela = tipo.TabelaModelo != null ? Copia(doc, tipo.TabelaModelo)
                        : tipo.Resumo ? Resumo(doc, tipo)
                        : DaCategoria(doc, tipo, nivel, avisos);
                    if (tabela == null)
                    {
                        avisos.Add($"{tipo.Nome}: o projeto não tem a tabela modelo \"{tipo.TabelaModelo}\".");
                        continue;
                    }
                    // Redone, the old schedule goes (from its sheets too) before the new one takes its name.
                    if (existente != null) doc.Delete(existente.Id);
                    tabela.Name = nome;
                    if (!preferencias.UsarModelo)
                        AparenciaDeTabela.Aplicar(doc, tabela, preferencias, avisos);
                    else if ((modelo ??= AparenciaDeTabela.ObterModelo(doc, tabela, preferencias, avisos)) != null)
                        AparenciaDeTabela.Vincular(tabela, modelo, nome, avisos);
                    Colorir(tabela, cabecalho);
                    criadas.Add(nome);
                }
                catch (Exception ex)
                {
                    avisos.Add($"{nome}: {ex.Message}");
                }
            }
        }
        t.Commit();
        return (criadas, puladas, avisos);
    }

    /// <summary>"[Prefixo - ]TABELA DE &lt;NOME&gt;[ - &lt;NÍVEL&gt;]", em maiúsculas.</summary>
    internal static string Nome(string prefixo, TipoTabela tipo, Level? nivel)
    {
        string nome = ("TABELA DE " + tipo.Nome + (nivel != null ? " - " + nivel.Name : string.Empty))
            .ToUpper(CultureInfo.GetCultureInfo("pt-BR"));
        return NomesRevit.Limpar(prefixo.Length > 0 ? $"{prefixo} - {nome}" : nome);
    }

    /// <summary>
    /// A tabela da categoria com os campos do tipo, em ordem; a de "outros a demolir", que não
    /// lista campos, mostra o tipo e a quantidade. As de demolição só mostram o que é demolido.
    /// </summary>
    private static ViewSchedule DaCategoria(Document doc, TipoTabela tipo, Level? nivel, List<string> avisos)
    {
        var tabela = ViewSchedule.CreateSchedule(doc, new ElementId(tipo.CategoriasRevit[0]));
        var definicao = tabela.Definition;
        var disponiveis = definicao.GetSchedulableFields();
        BuiltInParameter[] parametros = tipo.ParametrosSchedule.Length > 0
            ? tipo.ParametrosSchedule
            : [BuiltInParameter.ELEM_TYPE_PARAM, TabelasPadrao.Contagem];
        var campos = new Dictionary<BuiltInParameter, ScheduleField>();
        foreach (var p in parametros)
            if (Adicionar(definicao, disponiveis, p) is { } campo) campos[p] = campo;

        // The first level field the category has groups the table, or filters it on the level.
        var nivelCampo = tipo.ClassificarCampo.Select(p => (Parametro: p, Campo: Disponivel(disponiveis, p))).FirstOrDefault(c => c.Campo != null);
        if (nivelCampo.Campo != null)
        {
            var campo = campos.GetValueOrDefault(nivelCampo.Parametro) ?? Oculto(definicao.AddField(nivelCampo.Campo));
            if (nivel == null)
                definicao.AddSortGroupField(new ScheduleSortGroupField(campo.FieldId) { ShowHeader = true });
            // A room's level field holds the level's name; the others, the level itself.
            else if (nivelCampo.Parametro == BuiltInParameter.ROOM_LEVEL_NAME)
                definicao.AddFilter(new ScheduleFilter(campo.FieldId, ScheduleFilterType.Equal, nivel.Name));
            else
                definicao.AddFilter(new ScheduleFilter(campo.FieldId, ScheduleFilterType.Equal, nivel.Id));
        }

        if (tipo.Grupo == TabelasPadrao.GrupoDemolicao)
        {
            if (Disponivel(disponiveis, BuiltInParameter.PHASE_DEMOLISHED) is { } fase)
                definicao.AddFilter(new ScheduleFilter(Oculto(definicao.AddField(fase)).FieldId, ScheduleFilterType.HasValue));
            else
                avisos.Add($"{tipo.Nome}: a categoria não tem fase de demolição; a tabela mostra todos os elementos.");
        }
        return tabela;
    }

    /// <summary>A contagem de todas as categorias, por pavimento ou por categoria.</summary>
    private static ViewSchedule Resumo(Document doc, TipoTabela tipo)
    {
        var tabela = ViewSchedule.CreateSchedule(doc, ElementId.InvalidElementId);
        var definicao = tabela.Definition;
        var disponiveis = definicao.GetSchedulableFields();
        BuiltInParameter[] porLinha = tipo.Id == "por_pavimento"
            ? [BuiltInParameter.ELEM_LEVEL_PARAM, BuiltInParameter.ELEM_CATEGORY_PARAM]
            : [BuiltInParameter.ELEM_CATEGORY_PARAM];
        foreach (var p in porLinha)
            if (Adicionar(definicao, disponiveis, p) is { } campo)
                definicao.AddSortGroupField(new ScheduleSortGroupField(campo.FieldId));
        Adicionar(definicao, disponiveis, TabelasPadrao.Contagem);
        // Not itemized: the rows that share level and category become one, with their count.
        definicao.IsItemized = false;
        definicao.ShowGrandTotal = true;
        return tabela;
    }

    /// <summary>A cópia da tabela do projeto com esse nome; null quando não há.</summary>
    private static ViewSchedule? Copia(Document doc, string nome) =>
        new FilteredElementCollector(doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>()
            .FirstOrDefault(v => !v.IsTemplate && v.Name == nome) is { } fonte
            ? doc.GetElement(fonte.Duplicate(ViewDuplicateOption.Duplicate)) as ViewSchedule
            : null;

    private static SchedulableField? Disponivel(IList<SchedulableField> disponiveis, BuiltInParameter parametro) =>
        parametro == TabelasPadrao.Contagem
            ? disponiveis.FirstOrDefault(f => f.FieldType == ScheduleFieldType.Count)
            : disponiveis.FirstOrDefault(f => f.ParameterId == new ElementId(parametro));

    /// <summary>O campo com o título, o alinhamento e o total do catálogo; null quando a categoria não o tem.</summary>
    private static ScheduleField? Adicionar(ScheduleDefinition definicao, IList<SchedulableField> disponiveis, BuiltInParameter parametro)
    {
        if (Disponivel(disponiveis, parametro) is not { } disponivel) return null;
        var campo = definicao.AddField(disponivel);
        campo.ColumnHeading = parametro == TabelasPadrao.Contagem
            ? TabelasPadrao.TituloContagem
            : TabelasPadrao.Titulos.GetValueOrDefault(parametro, campo.ColumnHeading);
        if (TabelasPadrao.CamposCentralizados.Contains(parametro))
            campo.HorizontalAlignment = ScheduleHorizontalAlignment.Center;
        if (TabelasPadrao.CamposSomados.Contains(parametro))
        {
            campo.DisplayType = ScheduleFieldDisplayType.Totals;
            definicao.ShowGrandTotal = true;
        }
        return campo;
    }

    private static ScheduleField Oculto(ScheduleField campo)
    {
        campo.IsHidden = true;
        return campo;
    }

    /// <summary>O fundo dos cabeçalhos das colunas na cor escolhida.</summary>
    private static void Colorir(ViewSchedule tabela, Color cor)
    {
        var definicao = tabela.Definition;
        for (int i = 0; i < definicao.GetFieldCount(); i++)
        {
            ScheduleField campo = definicao.GetField(i);
            TableCellStyle estilo = campo.GetStyle();
            var opcoes = estilo.GetCellStyleOverrideOptions();
            opcoes.BackgroundColor = true;
            estilo.SetCellStyleOverrideOptions(opcoes);
            estilo.BackgroundColor = cor;
            campo.SetStyle(estilo);
        }
    }
}
