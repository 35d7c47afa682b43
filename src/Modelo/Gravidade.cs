namespace TorvoVik.Modelo
{
    /// <summary>
    /// Declared by increasing severity; Informacao is the default value and Ok, a check that
    /// passed, sits below it.
    /// </summary>
    public enum Gravidade { Ok = -1, Informacao, Atencao, Erro }
}
