using System.Collections.Generic;

namespace TorvoVik.Ui;

/// <summary>
/// Representa um grupo de tipos sem uso no projeto.
/// `Nome` identifica o grupo; `Quantidade` é o número de tipos do grupo;
/// `Ids` lista os ids dos tipos do grupo; `Exemplos` traz nomes de
/// exemplo para ajudar a identificar o grupo.
/// </summary>
public sealed record GrupoSemUso(
    string Nome,
    int Quantidade,
    IReadOnlyList<long> Ids,
    IReadOnlyList<string> Exemplos);
