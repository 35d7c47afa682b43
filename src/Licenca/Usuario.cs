namespace TorvoVik.Licenca;

/// <summary>Quem entrou: o que o serviço de login devolve e a tela Conta mostra.</summary>
public sealed record Usuario(string Nome, string Email, string Plano);
