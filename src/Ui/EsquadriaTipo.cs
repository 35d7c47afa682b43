namespace TorvoVik.Ui;

/// <summary>Uma linha da lista: um tipo de esquadria do projeto.</summary>
public sealed record EsquadriaTipo(long Id, string Familia, string Tipo, string MarcaAtual, double LarguraMm, int Instancias);
