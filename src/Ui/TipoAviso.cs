namespace TorvoVik.Ui
{
    /// <summary>Tipo de aviso para a notificação do plugin.</summary>
    public enum TipoAviso { Info, Sucesso, Erro }
}
