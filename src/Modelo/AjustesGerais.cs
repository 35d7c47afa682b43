namespace TorvoVik.Modelo
{
    /// <summary>
    /// Ordinals follow declaration order, so Nenhuma is the default value.
    /// </summary>
    public enum ModoCotasInternas { Nenhuma, PorAmbiente, Cadeias }
    /// <summary>
    /// Ordinals follow declaration order, so Todas is the default value.
    /// </summary>
    public enum FiltroDeFase { Todas, Existentes, Demolidas, Novas }
}
