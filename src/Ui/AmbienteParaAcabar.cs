namespace TorvoVik.Ui;

/// <summary>
/// Linha da lista de ambientes com a marcacao editavel pelo engenheiro.
/// </summary>
public sealed record AmbienteParaAcabar(
    long Id,
    string Nome,
    string Detalhe,
    bool Marcado);
