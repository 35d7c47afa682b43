namespace TorvoVik.Modelo
{
    /// <summary>
    /// Declared by increasing severity; Informacao is the default value.
    /// </summary>
    public enum Gravidade { Informacao, Atencao, Erro }
}
