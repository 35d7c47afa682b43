/*
 * Exports the project's printable sheets to PDF, DWG or both, as a Revit command that runs in a
 * read-only transaction. It collects the non-template sheets, shows them in a dialog together with
 * the DWG export setup names, and saves the dialog's choices as preferences before exporting. Only
 * the sheets the user selected are then exported, through Nome for file names and Preparar for
 * folders. A failure on one sheet becomes a warning and does not stop the run. A final summary
 * shows the file counts and the first eight warnings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TorvoVik.Modelo;
using TorvoVik.Ui;

namespace TorvoVik.Comandos
{
    /// <summary>
    /// Exporta as pranchas selecionadas do projeto para PDF e/ou DWG.
    /// </summary>
    [Transaction(TransactionMode.ReadOnly)]
    public class PublicarPranchas : ComandoPago
    {
        /// <summary>
        /// Returns Failed with a message when there are no sheets and Cancelled when the dialog is
        /// not confirmed. Otherwise it returns Succeeded, even if every export failed and both
        /// counts are zero.
        /// </summary>
        protected override Result Executar(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var doc = commandData.Application.ActiveUIDocument.Document;

            // Sorting compares text in the current culture, not numbers, so "A10" comes before
            // "A2".
            var pranchas = new FilteredElementCollector(doc)
                .OfClass(typeof(ViewSheet))
                .Cast<ViewSheet>()
                .Where(s => !s.IsTemplate && s.CanBePrinted)
                .OrderBy(s => s.SheetNumber, StringComparer.CurrentCultureIgnoreCase)
                .ToList();

            if (pranchas.Count == 0)
            {
                message = "O projeto não tem pranchas para publicar.";
                return Result.Failed;
            }

            // These setup names fill the dialog's DWG list, and the chosen name comes back as
            // janela.ConfiguracaoDwg for PublicarDwg.
            var configuracoesDwg = new FilteredElementCollector(doc)
                .OfClass(typeof(ExportDWGSettings))
                .Cast<ExportDWGSettings>()
                .Select(s => s.Name)
                .OrderBy(n => n)
                .ToList();

            var preferencias = PreferenciasPublicacao.Carregar();
            // Each sheet goes to the dialog as its id value, number and name, and the selection
            // comes back as those id values.
            var janela = new JanelaPublicarPranchas(
                pranchas.Select(s =>
                    new PranchaDisponivel(s.Id.Value, s.SheetNumber, s.Name)).ToList(),
                configuracoesDwg,
                preferencias);

            // ShowDialog returns a nullable bool, so both false and null cancel here, before the
            // preferences are overwritten.
            if (janela.ShowDialog() != true) return Result.Cancelled;

            // Lembra das escolhas para a próxima publicação.
            preferencias.Pasta = janela.Pasta;
            preferencias.PadraoNome = janela.PadraoNome;
            preferencias.Pdf = janela.ExportarPdf;
            preferencias.Dwg = janela.ExportarDwg;
            preferencias.PdfUnico = janela.PdfUnico;
            preferencias.NomeDoPdfUnico = janela.NomeDoPdfUnico;
            preferencias.Cor = janela.Cor;
            preferencias.Subpastas = janela.Subpastas;
            preferencias.ConfiguracaoDwg = janela.ConfiguracaoDwg;
            // Preferences are saved before any export, so the choices persist even when every
            // export fails.
            preferencias.Salvar();

            // Filtering the sorted list keeps the sheet-number order, whatever order the sheets
            // were picked in.
            var selecionadas = pranchas
                .Where(s => janela.Selecionadas.Contains(s.Id.Value))
                .ToList();
            var projeto = NomeDoProjeto(doc);
            var avisos = new List<string>();
            int pdfs = 0, dwgs = 0;

            if (janela.ExportarPdf)
            {
                var pasta = Preparar(janela.Pasta, janela.Subpastas ? "PDF" : null);
                // The combined PDF is named with a null sheet, so {NUMERO} and {NOME} become
                // empty, and it counts as a single file.
                pdfs = janela.PdfUnico
                    ? PublicarPdfUnico(doc, selecionadas, pasta,
                        Nome(janela.NomeDoPdfUnico, null, projeto), janela.Cor, avisos)
                    : PublicarPdfSeparado(doc, selecionadas, pasta,
                        janela.PadraoNome, projeto, janela.Cor, avisos);
            }

            if (janela.ExportarDwg)
            {
                var pasta = Preparar(janela.Pasta, janela.Subpastas ? "DWG" : null);
                dwgs = PublicarDwg(doc, selecionadas, pasta, janela.PadraoNome, projeto,
                    janela.ConfiguracaoDwg, avisos);
            }

            // The summary shows the base folder even when the PDF and DWG subfolders were used.
            var resumo = $"PDF: {pdfs} arquivo(s)\nDWG: {dwgs} arquivo(s)\n\nPasta: {janela.Pasta}";
            if (avisos.Count > 0)
                resumo += "\n\nAvisos:\n" + string.Join("\n", avisos.Take(8));

            if (Ui.Aviso.Confirmar("Publicar Pranchas", resumo, "Abrir pasta"))
                AbrirPasta(janela.Pasta);

            return Result.Succeeded;
        }

        /// <summary>
        /// Um arquivo por prancha.
        /// </summary>
        private static int PublicarPdfSeparado(
            Document doc, List<ViewSheet> pranchas, string pasta,
            string padrao, string projeto, string cor, List<string> avisos)
        {
            // Only exports that Revit reports as successful are counted. A refusal or an exception
            // adds a warning with the sheet number and moves on to the next sheet.
            int exportados = 0;
            foreach (var prancha in pranchas)
            {
                try
                {
                    // A fresh options object is built and disposed for each sheet. OpcoesPdf
                    // leaves Combine set, so FileName names each single-sheet file.
                    using (var opcoes = OpcoesPdf(cor))
                    {
                        opcoes.FileName = Nome(padrao, prancha, projeto);

                        if (doc.Export(pasta, new List<ElementId> { prancha.Id }, opcoes))
                            exportados++;
                        else
                            avisos.Add(prancha.SheetNumber + ": o Revit recusou a exportação em PDF.");
                    }
                }
                catch (Exception exc)
                {
                    avisos.Add(prancha.SheetNumber + ": " + exc.Message);
                }
            }
            return exportados;
        }

        /// <summary>
        /// Todas as pranchas num arquivo só.
        /// </summary>
        private static int PublicarPdfUnico(
            Document doc, List<ViewSheet> pranchas, string pasta,
            string nome, string cor, List<string> avisos)
        {
            try
            {
                using (var opcoes = OpcoesPdf(cor))
                {
                    opcoes.Combine = true;
                    opcoes.FileName = nome;
                    // All the sheets go into one Export call, so one failure loses the whole PDF,
                    // and the result is 1 or 0.
                    if (doc.Export(pasta, pranchas.Select(p => p.Id).ToList(), opcoes))
                        return 1;

                    avisos.Add("PDF único: o Revit recusou a exportação.");
                    return 0;
                }
            }
            catch (Exception exc)
            {
                avisos.Add("PDF único: " + exc.Message);
                return 0;
            }
        }

        private static PDFExportOptions OpcoesPdf(string cor)
        {
            // Any value of cor other than the two grey and black labels, null included, gives
            // colour output. StopOnError false lets Revit carry on past errors, and the caller
            // must dispose the returned object.
            var opcoes = new PDFExportOptions
            {
                Combine = true,
                ZoomType = ZoomType.Zoom,
                ZoomPercentage = 100,
                PaperFormat = ExportPaperFormat.Default,
                HideCropBoundaries = true,
                HideReferencePlane = true,
                HideScopeBoxes = true,
                HideUnreferencedViewTags = true,
                MaskCoincidentLines = true,
                StopOnError = false,
                ColorDepth = cor == "Escala de cinza"
                    ? ColorDepthType.GrayScale
                    : cor == "Preto e branco"
                        ? ColorDepthType.BlackLine
                        : ColorDepthType.Color
            };
            return opcoes;
        }

        private static int PublicarDwg(
            Document doc, List<ViewSheet> pranchas, string pasta,
            string padrao, string projeto, string configuracao, List<string> avisos)
        {
            int exportados = 0;
            foreach (var prancha in pranchas)
            {
                try
                {
                    // When no setup is chosen, or GetPredefinedOptions finds none with that name,
                    // default options are used instead.
                    var opcoes = configuracao != null
                        ? DWGExportOptions.GetPredefinedOptions(doc, configuracao) ?? new DWGExportOptions()
                        : new DWGExportOptions();

                    // MergedViews exports the views on the sheet into the same DWG rather than as
                    // external references.
                    opcoes.MergedViews = true;

                    if (doc.Export(pasta, Nome(padrao, prancha, projeto),
                        new List<ElementId> { prancha.Id }, opcoes))
                        exportados++;
                    else
                        avisos.Add(prancha.SheetNumber + ": o Revit recusou a exportação em DWG.");
                }
                catch (Exception exc)
                {
                    avisos.Add(prancha.SheetNumber + ": " + exc.Message);
                }
            }
            return exportados;
        }

        /// <summary>
        /// Placeholders are matched case-insensitively, and {DATA} is today's date as yyyy-MM-dd.
        /// For example, "{NUMERO} - {NOME}" with sheet A101 "Planta/Térreo" gives "A101 -
        /// Planta-Térreo".
        /// </summary>
        private static string Nome(string padrao, ViewSheet? prancha, string projeto)
        {
            var nome = padrao
                .Replace("{NUMERO}", prancha?.SheetNumber ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                .Replace("{NOME}", prancha?.Name ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                .Replace("{PROJETO}", projeto, StringComparison.OrdinalIgnoreCase)
                .Replace("{DATA}", DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);

            // Caractere que Windows não aceita no nome vira hífen.
            foreach (var invalido in Path.GetInvalidFileNameChars())
                nome = nome.Replace(invalido, '-');

            // Trimming tidies up empty placeholders: with a null sheet, "{NUMERO} - {PROJETO}" for
            // project "Casa" gives " - Casa", which becomes "Casa". An empty result falls back to
            // "prancha".
            nome = nome.Trim(' ', '-', '.');
            return nome.Length > 0 ? nome : "prancha";
        }

        /// <summary>
        /// The name falls back from the project information name, to the file name without
        /// extension, to "Projeto" for a document that has never been saved.
        /// </summary>
        private static string NomeDoProjeto(Document doc)
        {
            var nome = doc.ProjectInformation?.Name ?? string.Empty;
            if (string.IsNullOrWhiteSpace(nome))
                nome = Path.GetFileNameWithoutExtension(doc.PathName);
            return string.IsNullOrWhiteSpace(nome) ? "Projeto" : nome;
        }

        private static string Preparar(string pasta, string? subpasta)
        {
            var destino = subpasta == null ? pasta : Path.Combine(pasta, subpasta);
            // CreateDirectory builds any missing parent folders and does nothing if the folder
            // already exists.
            Directory.CreateDirectory(destino);
            return destino;
        }

        private static void AbrirPasta(string pasta)
        {
            // UseShellExecute lets the shell open a folder path. Any error is ignored, so failing
            // to open the folder does not change the command's result.
            try { Process.Start(new ProcessStartInfo(pasta) { UseShellExecute = true }); }
            catch (Exception) { }
        }
    }
}
