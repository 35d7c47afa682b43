using System.Diagnostics;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ClosedXML.Excel;
using TorvoVik.Modelo;
using TorvoVik.Ui;

namespace TorvoVik.Comandos;

/// <summary>
/// Exportar Tabelas: as tabelas escolhidas, lidas célula a célula, numa planilha do Excel com o
/// cabeçalho da empresa, numa aba só, uma por etapa ou uma por tabela.
/// </summary>
[Transaction(TransactionMode.ReadOnly)]
public class ExportarTabelas : ComandoPago
{
    private const string OutrasTabelas = "OUTRAS TABELAS";

    protected override Result Executar(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        Document doc = commandData.Application.ActiveUIDocument.Document;
        var tabelas = new FilteredElementCollector(doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>()
            .Where(t => !t.IsTemplate).OrderBy(t => t.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
        if (tabelas.Count == 0)
        {
            message = "O projeto não tem tabelas.";
            return Result.Failed;
        }

        var ajustes = AjustesGerais.Carregar();
        var empresas = ajustes.EmpresasCadastradas();
        var janela = new JanelaExportarTabelas(
            tabelas.Select(t => new TabelaDisponivel(t.Id.Value, t.Name, Etapa(t.Name))).ToList(),
            AuditoriaModelo.Sugestao(doc, "tabelas"),
            empresas.Select(e => e.Item2.Nome).ToList(),
            Math.Max(empresas.FindIndex(e => e.Item1 == ajustes.EmpresaPadrao), 0));
        if (janela.ShowDialog() != true) return Result.Cancelled;

        var escolhidas = tabelas.Where(t => janela.Selecionadas.Contains(t.Id.Value)).ToList();
        DadosEmpresa? empresa = janela.IncluirCabecalho && janela.Empresa >= 0 ? empresas[janela.Empresa].Item2 : null;
        try
        {
            Exportar(escolhidas, janela.Arquivo, janela.Organizacao, empresa);
        }
        catch (IOException ex)
        {
            message = $"Não foi possível gravar a planilha: {ex.Message}\nSe ela estiver aberta no Excel, feche e tente de novo.";
            return Result.Failed;
        }

        if (Aviso.Confirmar("Exportar Tabelas", $"Tabelas exportadas: {escolhidas.Count}\n\nArquivo: {janela.Arquivo}", "Abrir planilha"))
        {
            try { Process.Start(new ProcessStartInfo(janela.Arquivo) { UseShellExecute = true }); }
            catch (Exception) { }
        }
        return Result.Succeeded;
    }

    /// <summary>A etapa da tabela: o grupo do tipo do catálogo de que ela é; as demais são "outras".</summary>
    internal static string Etapa(string nome) =>
        TabelasPadrao.Todas.OrderByDescending(t => t.Nome.Length)
            .FirstOrDefault(t => nome.Contains(GerarTabelas.Nome(string.Empty, t, null), StringComparison.Ordinal))?.Grupo
        ?? OutrasTabelas;

    /// <summary>
    /// Grava o .xlsx: cada aba com o cabeçalho da empresa (quando há) e as tabelas uma abaixo da
    /// outra, cada uma com o título e as linhas dela. Um arquivo aberto no Excel chega como IOException.
    /// </summary>
    internal static void Exportar(IReadOnlyList<ViewSchedule> tabelas, string arquivo, OrganizacaoDaPlanilha organizacao, DadosEmpresa? empresa)
    {
        // The stages in the catalogue's order, the others last.
        var ordem = TabelasPadrao.Todas.Select(t => t.Grupo).Append(OutrasTabelas).Distinct().ToList();
        var etapas = tabelas.GroupBy(t => Etapa(t.Name)).OrderBy(g => ordem.IndexOf(g.Key))
            .Select(g => (Etapa: g.Key, Tabelas: g.ToList())).ToList();
        var abas = organizacao switch
        {
            OrganizacaoDaPlanilha.AbaUnica => [("Tabelas", etapas)],
            OrganizacaoDaPlanilha.AbaPorEtapa => etapas.Select(e => (e.Etapa, new List<(string Etapa, List<ViewSchedule> Tabelas)> { e })).ToList(),
            _ => etapas.SelectMany(e => e.Tabelas).Select(t => (t.Name, new List<(string Etapa, List<ViewSchedule> Tabelas)> { (string.Empty, [t]) })).ToList(),
        };

        using var planilha = new XLWorkbook();
        var nomes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var destaque = CabecalhoExcel.Cor(empresa?.CorDestaque ?? "#8B7CF6");
        foreach (var (titulo, grupos) in abas)
        {
            var aba = planilha.Worksheets.Add(NomeDaAba(titulo, nomes));
            int colunas = Math.Max(1, grupos.SelectMany(g => g.Tabelas).Max(t => t.GetTableData().GetSectionData(SectionType.Body).NumberOfColumns));
            int linha = empresa != null ? CabecalhoExcel.Escrever(aba, empresa, colunas) : 1;
            var larguras = new int[colunas + 1];
            foreach (var (etapa, doGrupo) in grupos)
            {
                // Only the single sheet names its stages: the other sheets are one stage or one table each.
                if (organizacao == OrganizacaoDaPlanilha.AbaUnica)
                {
                    var faixa = aba.Range(linha, 1, linha, colunas);
                    faixa.Merge().FirstCell().Value = etapa;
                    faixa.Style.Font.Bold = true;
                    faixa.Style.Font.FontColor = XLColor.White;
                    faixa.Style.Fill.BackgroundColor = destaque;
                    linha += 2;
                }
                foreach (ViewSchedule tabela in doGrupo)
                    linha = Escrever(aba, tabela, linha, destaque, larguras) + 1;
            }
            for (int c = 1; c <= colunas; c++)
                aba.Column(c).Width = Math.Clamp(larguras[c] + 2, 8, 50);
            CabecalhoExcel.AjustarPagina(aba, colunas);
        }
        planilha.SaveAs(arquivo);
    }

    /// <summary>O título e as linhas da tabela, a primeira (os títulos das colunas) em destaque; devolve a linha seguinte.</summary>
    private static int Escrever(IXLWorksheet aba, ViewSchedule tabela, int linha, XLColor destaque, int[] larguras)
    {
        aba.Cell(linha, 1).Value = tabela.Name;
        aba.Cell(linha, 1).Style.Font.Bold = true;
        linha++;
        var corpo = tabela.GetTableData().GetSectionData(SectionType.Body);
        for (int r = 0; r < corpo.NumberOfRows; r++, linha++)
        {
            for (int c = 0; c < corpo.NumberOfColumns; c++)
            {
                string texto = tabela.GetCellText(SectionType.Body, r, c);
                aba.Cell(linha, c + 1).Value = texto;
                larguras[c + 1] = Math.Max(larguras[c + 1], texto.Length);
            }
            if (r == 0 && corpo.NumberOfColumns > 0)
            {
                var titulos = aba.Range(linha, 1, linha, corpo.NumberOfColumns).Style;
                titulos.Font.Bold = true;
                titulos.Font.FontColor = XLColor.White;
                titulos.Fill.BackgroundColor = destaque;
            }
        }
        return linha;
    }

    /// <summary>Um nome que o Excel aceita: sem [ ] : * ? / \, até 31 letras, sem repetir.</summary>
    private static string NomeDaAba(string nome, HashSet<string> usados)
    {
        string limpo = string.Concat(nome.Where(c => !"[]:*?/\\".Contains(c))).Trim();
        if (limpo.Length == 0) limpo = "Tabela";
        string candidato = limpo[..Math.Min(31, limpo.Length)];
        for (int i = 2; !usados.Add(candidato); i++)
        {
            string sufixo = $" ({i})";
            candidato = limpo[..Math.Min(31 - sufixo.Length, limpo.Length)] + sufixo;
        }
        return candidato;
    }
}
