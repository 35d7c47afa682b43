using System.Collections.Generic;

namespace TorvoVik.Modelo.PlantaPdf;

/// <summary>Parede no plano da planta (m).</summary>
public sealed record ParedePdf(P2 Inicio, P2 Fim, double Espessura)
{
    /// <summary>
    /// Recomputed from Inicio and Fim on every read, so copies made with "with" stay consistent; it
    /// has no backing field and is excluded from record equality.
    /// </summary>
    public double Comprimento => (Fim - Inicio).Comprimento;
}

/// <summary>Abertura (porta/janela): Parede é o índice da ParedePdf a que pertence.</summary>
public sealed record AberturaPdf(int Parede, P2 Centro, double Largura, TipoAbertura Tipo, double? LarguraEtiqueta, double? Altura, double? Peitoril, string? Etiqueta);

/// <summary>Resultado da leitura do PDF: paredes/aberturas, escala (1:N), origem, metros por ponto e avisos.</summary>
public sealed record LeituraPdf(double Escala, bool EscalaDetectada, List<ParedePdf> Paredes, List<AberturaPdf> Aberturas, List<string> Avisos, P2 OrigemPt, double MetrosPorPonto);
