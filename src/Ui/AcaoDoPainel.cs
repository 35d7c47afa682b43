namespace TorvoVik.Ui
{
    /// <summary>Resultado das ações dos painéis não-modais (Concluir / Cancelar).</summary>
    public enum AcaoDoPainel { Nenhuma, Concluir, Cancelar }
}
