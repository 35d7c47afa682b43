/*
 * Opens the general settings dialog preloaded with the stored settings. When the user confirms, it
 * saves the edited settings, reapplies the tab colouring option and shows a success notice. A
 * failure while saving is reported back to Revit.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using TorvoVik.Modelo;
using TorvoVik.Ui;

namespace TorvoVik.Comandos
{
    /// <summary>TORVOVIK - Ajustes Gerais: ajustes que valem para todos os projetos deste computador.</summary>
    [Transaction(TransactionMode.ReadOnly)]
    public class Ajustes : ComandoMelvevex
    {
        protected override Result Executar(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            var janela = new JanelaAjustes(AjustesGerais.Carregar());
            // ShowDialog returns a nullable bool, so false and null both cancel. A confirmed
            // dialog with no Resultado also cancels, and nothing is saved.
            if (janela.ShowDialog() != true || janela.Resultado == null)
                return Result.Cancelled;

            // Tab colouring runs only after Salvar returns. If saving throws, colouring is skipped
            // and the exception text goes into message with Failed.
            try   { janela.Resultado.Salvar(); CoresDasAbas.Configurar(janela.Resultado.ColorirAbas); }
            catch (Exception ex) { message = "Não foi possível salvar os ajustes: " + ex.Message; return Result.Failed; }

            Aviso.Mostrar("Ajustes Gerais", "Ajustes salvos. Eles valem para todos os projetos deste computador.", TipoAviso.Sucesso);
            return Result.Succeeded;
        }
    }
}
