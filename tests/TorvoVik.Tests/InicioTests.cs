using System.Xml.Linq;
using Autodesk.Revit.UI;
using Xunit;

namespace TorvoVik.Tests;

public class InicioTests
{
    [Fact]
    public void Addin_NomeiaUmaAplicacaoQueORevitConsegueIniciar()
    {
        var addin = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "TorvoVik.addin")).Root!.Element("AddIn")!;
        Assert.Equal("Application", addin.Attribute("Type")!.Value);
        Assert.Equal("TorvoVik.dll", addin.Element("Assembly")!.Value);

        var classe = typeof(App).Assembly.GetType(addin.Element("FullClassName")!.Value);
        Assert.NotNull(classe);
        Assert.True(typeof(IExternalApplication).IsAssignableFrom(classe));
        Assert.NotNull(classe!.GetConstructor(Type.EmptyTypes));
    }
}
