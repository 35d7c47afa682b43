/*
 * Gives the shared AcabamentoAutomatico base everything it needs to work with floors. That covers
 * the floor category, floor type group and height-above-level parameter, a starting height of 0.0,
 * the document's floor types except foundation slabs, and creation through Floor.Create.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;

namespace TorvoVik.Comandos
{
    /// <summary>TORVOVIK - Piso Automático: acha os ambientes sem piso e cria um piso no nível de cada um.</summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class PisoAutomatico : AcabamentoAutomatico
    {
        protected override string Nome => "Piso";
        protected override BuiltInCategory Categoria => BuiltInCategory.OST_Floors;
        protected override ElementTypeGroup GrupoDoTipo => ElementTypeGroup.FloorType;
        protected override BuiltInParameter ParametroDeAltura => BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM;
        /// <summary>
        /// The starting height is zero, unlike the ceiling command's 2.7.
        /// </summary>
        protected override double AlturaInicial => 0.0;

        /// <summary>
        /// Foundation slab types are dropped, so only ordinary floor types reach the base. If a
        /// document has only slab types, the sequence is empty.
        /// </summary>
        protected override IEnumerable<ElementType> Tipos(Document doc)
            => new FilteredElementCollector(doc).OfClass(typeof(FloorType)).Cast<FloorType>().Where(t => !t.IsFoundationSlab).Cast<ElementType>();

        /// <summary>
        /// Creates the floor from the given boundary loops on the given level, using the chosen
        /// type id.
        /// </summary>
        protected override Element Criar(Document doc, IList<CurveLoop> contorno, ElementId tipo, ElementId nivel)
            => Floor.Create(doc, contorno, tipo, nivel);
    }
}
