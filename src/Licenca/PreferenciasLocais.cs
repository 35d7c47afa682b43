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
    internal static readonly string Pasta = System.IO.Path.Combine(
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

    private static readonly System.Text.Json.JsonSerializerOptions Formato = new() { WriteIndented = true };

    /// <summary>
    /// Lê um arquivo JSON desta pasta; sem o arquivo, ou ilegível, devolve os valores padrão.
    /// Serve a todos os ajustes e preferências do plugin.
    /// </summary>
    internal static T Carregar<T>(string arquivo) where T : new()
    {
        try
        {
            var caminho = System.IO.Path.Combine(Pasta, arquivo);
            if (System.IO.File.Exists(caminho))
                return System.Text.Json.JsonSerializer.Deserialize<T>(System.IO.File.ReadAllText(caminho)) ?? new T();
        }
        catch (System.Exception)
        {
            // A damaged file gives the defaults, as a missing one does.
        }
        return new T();
    }

    /// <summary>Grava em JSON nesta pasta. Uma falha chega a quem chamou, que avisa o usuário.</summary>
    internal static void Salvar<T>(string arquivo, T dados)
    {
        System.IO.Directory.CreateDirectory(Pasta);
        System.IO.File.WriteAllText(System.IO.Path.Combine(Pasta, arquivo),
            System.Text.Json.JsonSerializer.Serialize(dados, Formato));
    }
}
