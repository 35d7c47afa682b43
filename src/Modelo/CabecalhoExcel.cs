using ClosedXML.Excel;

namespace TorvoVik.Modelo;

/// <summary>
/// Escreve o cabeçalho padrão em planilhas Excel: logo da empresa, nome,
/// identificação e data de emissão — e ajusta tudo para imprimir em uma
/// folha única em vez de se espalhar por várias.
/// </summary>
public static class CabecalhoExcel
{
    /// <summary>
    /// Escreve o cabeçalho a partir da primeira linha e devolve o número da 
    /// primeira linha livre para os dados. "colunas" é a largura da tabela,
    /// usada para mesclar o nome da empresa e alinhar o logo.
    /// </summary>
    public static int Escrever(IXLWorksheet aba, DadosEmpresa empresa, int colunas)
    {
        // Zero or negative widths become one column, so the ranges below stay valid.
        colunas = Math.Max(colunas, 1);
        int linha = 1;

        if (!string.IsNullOrWhiteSpace(empresa.CaminhoLogo) && File.Exists(empresa.CaminhoLogo))
        {
            try
            {
                var imagem = aba.AddPicture(empresa.CaminhoLogo).MoveTo(aba.Cell(1, 1));
                // Visualmente proporcional, com a altura fixa da faixa do
                // cabeçalho e com teto de largura.
                int larguraProporcional = imagem.OriginalHeight > 0
                    ? imagem.OriginalWidth * 55 / imagem.OriginalHeight
                    : 150;
                // Height is fixed at 55 pixels; e.g. a 400x200 image gives width 110, kept between
                // 20 and 320.
                imagem.WithSize(
                    Math.Clamp(larguraProporcional, 20, 320),
                    55);
                aba.Row(1).Height = 46;
                // The logo takes row 1, so the text moves down one row.
                linha = 2;
            }
            catch { /* Imagem inválida: segue sem logo. */ }
        }

        if (!string.IsNullOrWhiteSpace(empresa.Nome))
        {
            var n = Mesclar(aba, linha, colunas);
            n.FirstCell().Value = empresa.Nome;
            n.Style.Font.Bold = true;
            n.Style.Font.FontSize = 14;
            linha++;
        }

        string ident = empresa.LinhaDeIdentificacao();
        if (ident.Length > 0)
        {
            var i = Mesclar(aba, linha, colunas);
            i.FirstCell().Value = ident;
            i.Style.Font.FontSize = 9;
            i.Style.Alignment.WrapText = true;
            i.Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
            linha++;
        }

        var d = Mesclar(aba, linha, colunas);
        d.FirstCell().Value = $"Emitido em {DateTime.Now:dd/MM/yyyy}";
        d.Style.Font.FontSize = 9;
        d.Style.Font.FontColor = XLColor.FromHtml("#666666");

        // The date sits on "linha", so the data starts two rows below it, leaving one blank row.
        return linha + 2; // 1 linha de respiro antes da tabela.
    }

    /// <summary>
    /// Ajusta margens, alturas e a configuração de impressão para caber em
    /// uma folha única. Chame depois de preencher os dados.
    /// </summary>
    public static void AjustarPagina(IXLWorksheet aba, int colunas)
    {
        // At least 10 character widths, so the division in the wrap estimate never hits zero.
        double larguraTotalEmChars = Math.Max(aba.Columns(1, Math.Max(colunas, 1)).Sum(c => c.Width), 10);

        // Células que quebram linha ganham altura para caber o texto inteiro.
        foreach (var linha in aba.Rows(1, 6))
        {
            var celula = linha.Cell(1);
            // Only wrapped cells in the first six rows are resized, which covers the header rows.
            if (!celula.Style.Alignment.WrapText) continue;
            // Estimates wrapped lines as text length over the summed column width times 1.2, e.g.
            // 300 chars across 100 chars of width gives ceil(2.5) = 3 lines, so 37.5 points of
            // height.
            int linhasDeTexto = (int)Math.Ceiling(celula.GetString().Length / (larguraTotalEmChars * 1.2));
            linha.Height = 12.5 * Math.Clamp(linhasDeTexto, 1, 6);
        }

        aba.PageSetup.PaperSize = XLPaperSize.A4Paper;
        aba.PageSetup.PageOrientation = XLPageOrientation.Portrait;
        // Zero pages tall means only the width is forced onto one page; the height is left to the
        // scaling.
        aba.PageSetup.FitToPages(1, 0);
        aba.PageSetup.CenterHorizontally = true;
        aba.PageSetup.Margins.Left = aba.PageSetup.Margins.Right = 0.5;
        aba.PageSetup.Margins.Top = aba.PageSetup.Margins.Bottom = 0.6;
    }

    /// <summary>"#RRGGBB" → cor do ClosedXML, com fallback em caso de texto inválido.</summary>
    public static XLColor Cor(string hex)
    {
        try { return XLColor.FromHtml(hex); }
        catch { return XLColor.FromHtml("#8B7CF6"); }
    }

    private static IXLRange Mesclar(IXLWorksheet aba, int linha, int colunas)
    {
        var intervalo = aba.Range(linha, 1, linha, colunas);
        // Merging a single cell is skipped; the range is still returned so callers can style it
        // the same way.
        if (colunas > 1) intervalo.Merge();
        return intervalo;
    }
}
