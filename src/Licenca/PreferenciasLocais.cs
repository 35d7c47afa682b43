namespace TorvoVik.Licenca;

/// <summary>
/// Preferências guardadas na máquina, sem depender do login.
///
/// Existe para a tela de login lembrar o e-mail de quem usou antes.
/// </summary>
internal static class PreferenciasLocais
{
    /// <summary>
    /// Per-user roaming folder, so each Windows account keeps its own last e-mail.
    /// </summary>
    private static readonly string Pasta = System.IO.Path.Combine(
        System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
        "TorvoVik");

    private static string ArquivoEmail => System.IO.Path.Combine(Pasta, "ultimo-email.txt");

    public static string LerEmail()
    {
        try
        {
            // Trimmed so a trailing newline from an edited file doesn't reach the login field.
            return System.IO.File.Exists(ArquivoEmail)
                ? System.IO.File.ReadAllText(ArquivoEmail).Trim()
                : string.Empty;
        }
        catch (System.Exception)
        {
            // Any read failure yields an empty string, so the login screen simply starts blank.
            return string.Empty;
        }
    }

    public static void SalvarEmail(string email)
    {
        try
        {
            // Creates the folder on first save; the call is harmless when it already exists.
            System.IO.Directory.CreateDirectory(Pasta);
            System.IO.File.WriteAllText(ArquivoEmail, email);
        }
        catch (System.Exception)
        {
            // Se não der para gravar, segue sem.
        }
    }
}
