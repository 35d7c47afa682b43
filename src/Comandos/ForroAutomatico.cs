/*
 * Gives the shared AcabamentoAutomatico base everything it needs to work with ceilings. That
 * covers the ceiling category, ceiling type group and height-above-level parameter, a starting
 * height of 2.7, the document's ceiling types, and creation through Ceiling.Create.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;

namespace TorvoVik.Comandos
{
    /// <summary>TORVOVIK - Forro Automático: acha os ambientes sem forro e cria um forro em cada um.</summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ForroAutomatico : AcabamentoAutomatico
    {
        protected override string Nome => "Forro";
        protected override BuiltInCategory Categoria => BuiltInCategory.OST_Ceilings;
        protected override ElementTypeGroup GrupoDoTipo => ElementTypeGroup.CeilingType;
        protected override BuiltInParameter ParametroDeAltura => BuiltInParameter.CEILING_HEIGHTABOVELEVEL_PARAM;
        /// <summary>
        /// This is the starting height value given to the base; the floor command uses 0.0 here.
        /// </summary>
        protected override double AlturaInicial => 2.7;

        /// <summary>
        /// Collects every CeilingType in the document. The second Cast only retypes them to match
        /// the base signature.
        /// </summary>
        protected override IEnumerable<ElementType> Tipos(Document doc)
            => new FilteredElementCollector(doc).OfClass(typeof(CeilingType)).Cast<CeilingType>().Cast<ElementType>();

        /// <summary>
        /// Creates the ceiling from the given boundary loops on the given level, using the chosen
        /// type id.
        /// </summary>
        protected override Element Criar(Document doc, IList<CurveLoop> contorno, ElementId tipo, ElementId nivel)
            => Ceiling.Create(doc, contorno, tipo, nivel);
    }
}
