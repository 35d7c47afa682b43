/*
 * Checks for a newer published version and either reports that the installed one is current or
 * shows both versions with any release notes. If the user confirms, it opens a download page in
 * the shell.
 */
using System.Diagnostics;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TorvoVik.Licenca;
using TorvoVik.Ui;

namespace TorvoVik.Comandos
{
    /// <summary>Abre a página de download quando há versão nova, mostrando as notas.
    /// O instalador substitui a versão; a conta e as configurações ficam.</summary>
    [Transaction(TransactionMode.ReadOnly)]
    public class Atualizar : ComandoMelvevex
    {
        private const string PaginaPadrao =
            "https://downloads.example/aplicativos/assistente/download";

        protected override Result Executar(ExternalCommandData commandData, ref string message,
            ElementSet elements)
        {
            if (!Atualizacoes.TemNovidade)
            {
                TorvoVik.Ui.Aviso.Mostrar("TORVOVIK",
                    "Você está na versão mais recente (" + Atualizacoes.VersaoInstalada + ").",
                    TipoAviso.Info);
                return Result.Succeeded;
            }

            var mensagem =
                $"Sua versão: {Atualizacoes.VersaoInstalada}\n" +
                $"Disponível: {Atualizacoes.VersaoPublicada}";
            // Blank or whitespace-only notes are left out, so the message never ends with an empty
            // section.
            if (!string.IsNullOrWhiteSpace(Atualizacoes.Notas))
                mensagem += "\n\n" + Atualizacoes.Notas;
            mensagem += "\n\nFeche o Revit antes de instalar. O instalador substitui a versão atual e mantém a sua conta e as suas configurações.";

            var abrir = TorvoVik.Ui.Aviso.Confirmar("Versão nova do TORVOVIK", mensagem,
                "Abrir a página de download");
            // Declining still returns Succeeded, so cancelling is not reported to Revit as a
            // failure.
            if (!abrir) return Result.Succeeded;

            // The published address wins; PaginaPadrao is used only when it is blank.
            // UseShellExecute lets the OS open the URL with its default handler instead of
            // starting it as an executable.
            Process.Start(new ProcessStartInfo(string.IsNullOrWhiteSpace(Atualizacoes.Endereco)
                ? PaginaPadrao : Atualizacoes.Endereco)
            { UseShellExecute = true });
            return Result.Succeeded;
        }
    }
}
