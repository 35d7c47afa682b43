using TorvoVik.Licenca;

namespace TorvoVik.Comandos
{
    /// <summary>
    /// Base dos comandos que exigem login antes de executar.
    /// </summary>
    public abstract class ComandoPago : ComandoMelvevex
    {
        protected override bool PodeExecutar()
        {
            // Only a successful login lets a paid command run, so every subclass is gated without
            // checking the session itself.
            return Sessao.GarantirLogin();
        }
    }
}
