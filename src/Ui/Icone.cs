/*
 * Declares the plugin's icon identifiers and the spreadsheet layout choices as plain enums whose
 * members take consecutive values from zero.
 */
namespace TorvoVik.Ui
{
    /// <summary>Ícones do plugin.</summary>
    public enum Icone
    {
        /// <summary>
        /// Inserting a member mid-list renumbers all later ones.
        /// </summary>
        CotarPlanta, CotarSelecao, CotarEmMassa, CotarCortes, ModelarPdf,
        PisoAutomatico, ForroAutomatico, ExtrairFamilias, Biblioteca,
        CriarCortes, CriarElevacoes, Padroes, CriarVistas,
        CriarPranchas, MontarPranchas, PublicarPranchas,
        GerarTabelas, ExportarTabelas,
        RenomearEsquadrias, Auditoria, LimparProjeto, VerificarNormas, Ajustes, Atualizar, Conta, Logo
    }

    /// <summary>Organização da planilha de quantitativos.</summary>
    public enum OrganizacaoDaPlanilha { AbaUnica, AbaPorEtapa, AbaPorTabela }
}
