/*
 * Distinguishes door and window openings; Porta is zero, Janela one.
 */
namespace TorvoVik.Modelo.PlantaPdf
{
    public enum TipoAbertura { Porta, Janela }
}
