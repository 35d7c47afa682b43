namespace TorvoVik.Licenca;

/// <summary>
/// Guarda o login da sessão atual em memória.
/// </summary>
public static class Sessao
{
    /// <summary>
    /// Null means nobody is signed in; only Iniciar and Encerrar change it, and each raises
    /// Alterada afterwards.
    /// </summary>
    public static Usuario? Atual { get; private set; }

    public static bool Logado => Atual is not null;

    /// <summary>Disparado sempre que o login muda — a tela se atualiza.</summary>
    public static event System.Action? Alterada;

    public static void Iniciar(Usuario usuario)
    {
        Atual = usuario;
        // Raised after the assignment so handlers already read the new user.
        Alterada?.Invoke();
    }

    public static void Encerrar()
    {
        Atual = null;
        Alterada?.Invoke();
    }

    /// <summary>
    /// Garante que há um login antes de uma ação paga (IA, web search).
    /// Se não houver, abre a tela de login e diz se conseguiu entrar.
    /// </summary>
    public static bool GarantirLogin()
    {
        if (Logado) return true;

        // Não tem login nenhum: oferece entrar.
        new Ui.JanelaLogin().ShowDialog();
        // Re-reads Logado after the dialog closes, so closing without signing in returns false.
        return Logado;
    }
}
