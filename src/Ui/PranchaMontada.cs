using System.Collections.Generic;

namespace TorvoVik.Ui
{
    /// <summary>
    /// Vista candidata a ser colocada numa prancha.
    /// </summary>
    public sealed record VistaDisponivel(
        long Id,
        string Nome,
        string Detalhe,
        double LarguraMm,          // dimensão física que ela ocupará na prancha
        double AlturaMm,
        int EscalaAtual,
        long? ModeloAtualId,       // modelo onde ela está, se já estiver em algum
        IReadOnlyList<long> ModelosPermitidos);

    /// <summary>Um carimbo do catálogo, como opção de escolha.</summary>
    public sealed record CarimboDisponivel(
        long Id,
        string Nome,
        double LarguraMm,
        double AlturaMm);

    /// <summary>Uma vista já posicionada dentro de uma prancha montada.</summary>
    public sealed record VistaNaPrancha(
        long VistaId,
        double XMm,
        double YMm,
        long? ModeloId,
        int Escala);

    /// <summary>
    /// Uma prancha pronta para virar <c>ViewSheet</c>: número, nome, carimbo,
    /// e a lista já posicionada de vistas que ela recebe.
    /// </summary>
    public sealed record PranchaMontada(
        string Numero,
        string Nome,
        long CarimboId,
        List<VistaNaPrancha> Vistas);
}
