using Autodesk.Revit.DB;

namespace TorvoVik.Comandos;

/// <summary>
/// A marca que o TORVOVIK deixa nos comentários do que ele cria, para uma nova rodada substituir
/// só o que foi feito por ele.
/// </summary>
internal static class MarcaMelvevex
{
    private const string Prefixo = "TORVOVIK:";

    /// <summary>A marca gravada no elemento, ou null quando ele não tem nenhuma.</summary>
    public static string? Ler(Element elemento)
    {
        try
        {
            string? comentario = elemento.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS)?.AsString();
            return comentario != null && comentario.StartsWith(Prefixo, StringComparison.Ordinal)
                ? comentario[Prefixo.Length..] : null;
        }
        catch (Exception)
        {
            // An element whose comments cannot be read is treated as unmarked.
            return null;
        }
    }

    public static void Gravar(Element elemento, string marca) =>
        elemento.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS)?.Set(Prefixo + marca);
}
