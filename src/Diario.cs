namespace TorvoVik;

/// <summary>
/// Diário do plugin: linhas datadas num arquivo da pasta do usuário, para achar depois a causa
/// de um erro que o usuário só viu numa mensagem.
/// </summary>
public static class Diario
{
    private static string Arquivo => Path.Combine(Licenca.PreferenciasLocais.Pasta, "diario.log");

    public static void Registrar(string origem, string texto)
    {
        try
        {
            Directory.CreateDirectory(Licenca.PreferenciasLocais.Pasta);
            File.AppendAllText(Arquivo, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{origem}] {texto}{Environment.NewLine}");
        }
        catch (Exception)
        {
            // The log is called from error handlers, so a failure to write it is never thrown.
        }
    }

    /// <summary>Registra a exceção inteira, com o tipo e a pilha.</summary>
    public static void Registrar(string origem, Exception erro) => Registrar(origem, erro.ToString());
}
