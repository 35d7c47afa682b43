/*
 * An immutable record carrying a numeric Id and two strings.
 */
namespace TorvoVik.Ui
{
    /// <summary>
    /// Instances with matching values in all three properties compare equal.
    /// </summary>
    public sealed record PranchaDisponivel(long Id, string Numero, string Nome);
}
