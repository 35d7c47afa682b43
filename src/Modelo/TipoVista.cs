using System.Text.Json.Serialization;

namespace TorvoVik.Modelo;

/// <summary>
/// Um tipo de vista que o projetista pode manter fixo no projeto.
///
/// Para cada tipo você diz a categoria da vista e o PADRÃO do nome, com
/// coringas resolvidos na hora da criação (ex.: {CAIXA}, {NIVEL}).
/// </summary>
public sealed class TipoVista
{
    /// <summary>Cria uma cópia independente deste tipo.</summary>
    public TipoVista Copiar() => (TipoVista)MemberwiseClone();

    /// <summary>Nome do tipo.</summary>
    public string Nome { get; set; } = string.Empty;

    /// <summary>Categoria da vista (ex.: "Planta de piso" ou "Vista 3D").</summary>
    public string Categoria { get; set; } = "Planta de piso";

    /// <summary>Padrão de nome com coringas, como {CAIXA} e {NIVEL}.</summary>
    public string PadraoNome { get; set; } = "{CAIXA} - {NIVEL} - NOVA VISTA";
    /// <summary>Template aplicado na criação: "(nenhum)" ou o nome de um template.</summary>
    public string ModeloDeVista { get; set; } = "(nenhum)";
    /// <summary>Fase da vista: "(padrão)" ou o nome de uma fase do projeto.</summary>
    public string Fase { get; set; } = "(padrão)";

    /// <summary>
    /// A vista relaciona um nível? Vistas 3D não têm nível único.
    /// </summary>
    [JsonIgnore]
    public bool UsaNivel => Categoria != "Vista 3D";

    /// <summary>
    /// O padrão de nome inclui o coringa {CAIXA}?
    /// </summary>
    [JsonIgnore]
    public bool RepetePorCaixa => PadraoNome.Contains("{CAIXA}", StringComparison.OrdinalIgnoreCase);
}
