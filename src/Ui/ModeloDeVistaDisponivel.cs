/*
 * Defines an immutable record compared by value across its three properties.
 */
namespace TorvoVik.Ui
{
    /// <summary>
    /// EscalaForcada may be null, unlike Id.
    /// </summary>
    public sealed record ModeloDeVistaDisponivel(long Id, string Nome, int? EscalaForcada);
}
