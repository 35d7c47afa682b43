/*
 * Wraps a Revit external command: Execute asks PodeExecutar, then runs the subclass's Executar. A
 * failure with a message, or any unexpected exception, is logged under the concrete class name,
 * shown in an error dialog and returned as Cancelled. A user cancel returns Cancelled with no log.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TorvoVik.Ui;

namespace TorvoVik.Comandos;

/// <summary>Base comum: tratamento global de excecoes e registro no diario.</summary>
public abstract class ComandoMelvevex : IExternalCommand
{
    protected abstract Result Executar(ExternalCommandData commandData, ref string message, ElementSet elements);

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            if (!PodeExecutar())
                return Result.Cancelled;

            // Executar writes to this local string, so Revit's own message argument is never set
            // here.
            var erro = string.Empty;
            var res = Executar(commandData, ref erro, elements);
            // A Failed result with a blank message is passed through unchanged, with no log or
            // dialog.
            if (res == Result.Failed && !string.IsNullOrWhiteSpace(erro))
            {
                Diario.Registrar(GetType().Name, erro);
                Aviso.Mostrar("TORVOVIK", erro, TipoAviso.Erro);
                return Result.Cancelled;
            }
            return res;
        }
        catch (Autodesk.Revit.Exceptions.OperationCanceledException)
        {
            // usuario cancelou (Esc / Cancelar) - nao eh erro
            return Result.Cancelled;
        }
        catch (Exception ex)
        {
            Diario.Registrar(GetType().Name + " (erro inesperado)", ex);
            Aviso.Mostrar("TORVOVIK", "Ocorreu um erro inesperado:\n" + ex.Message, TipoAviso.Erro);
            return Result.Cancelled;
        }
    }

    /// <summary>Sobrescrevem para bloquear o comando.</summary>
    protected virtual bool PodeExecutar() => true;
}
