using System.Reflection;
using System.Runtime.CompilerServices;

namespace TorvoVik.Tests;

/// <summary>What every test shares: a per-user folder of its own, and calls into private logic.</summary>
internal static class Ambiente
{
    /// <summary>
    /// Runs before any test: the settings and the log go to a temporary folder, never to the
    /// user's own (ApplicationData follows XDG_CONFIG_HOME on Linux), and numbers read alike on
    /// every machine.
    /// </summary>
    [ModuleInitializer]
    internal static void Iniciar()
    {
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        var pasta = Path.Combine(Path.GetTempPath(), "torvovik-testes-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(pasta);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", pasta);
    }

    /// <summary>Calls a private static method of the add-in, as the command itself does.</summary>
    public static object? Chamar(Type tipo, string metodo, params object[] argumentos) =>
        tipo.GetMethod(metodo, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, argumentos);

    public static string PastaTemporaria()
    {
        var pasta = Path.Combine(Path.GetTempPath(), "torvovik-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(pasta);
        return pasta;
    }
}
