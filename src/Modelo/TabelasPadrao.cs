/*
 * Holds the static catalog of quantity tables, built from Revit BuiltInParameter and
 * BuiltInCategory values. Private arrays define each category's columns and level-classification
 * parameters, and Todas combines them into TipoTabela entries labelled with the Grupo constants.
 * Titulos supplies column headers, CamposCentralizados marks centred columns and CamposSomados
 * marks columns feeding the totals row. The type initializer sets everything once, in declaration
 * order, and entries that share an array hold the same reference rather than a copy.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace TorvoVik.Modelo
{
    /// <summary>
    /// Every public collection here is readonly only as a reference, so its contents stay mutable
    /// and a change made at run time is seen by every reader for the life of the process.
    /// </summary>
    public static class TabelasPadrao
    {
        /// <summary>
        /// Equals BuiltInParameter.INVALID, a value that appears nowhere in Titulos or the field
        /// arrays below, so it cannot clash with a real parameter key.
        /// </summary>
        public const BuiltInParameter Contagem = BuiltInParameter.INVALID;

        /// <summary>
        /// Seven room columns, used only by the ambientes entry; ROOM_NUMBER is centred, area,
        /// volume and perimeter are in CamposSomados, and ROOM_HEIGHT is also listed in that
        /// entry's CamposZerados.
        /// </summary>
        private static readonly BuiltInParameter[] CamposAmbiente =
        {
            BuiltInParameter.ROOM_NUMBER, BuiltInParameter.ROOM_NAME,
            BuiltInParameter.ROOM_LEVEL_NAME, BuiltInParameter.ROOM_AREA,
            BuiltInParameter.ROOM_VOLUME, BuiltInParameter.ROOM_PERIMETER,
            BuiltInParameter.ROOM_HEIGHT
        };

        /// <summary>
        /// Shared by doors and, through CamposJanela, by windows, so door tables also read
        /// WINDOW_HEIGHT and WINDOW_WIDTH, headed ALTURA and LARGURA in Titulos; none of these six
        /// is in CamposSomados.
        /// </summary>
        private static readonly BuiltInParameter[] CamposPorta =
        {
            BuiltInParameter.ELEM_TYPE_PARAM, BuiltInParameter.ELEM_FAMILY_PARAM,
            BuiltInParameter.WINDOW_HEIGHT, BuiltInParameter.WINDOW_WIDTH,
            BuiltInParameter.ELEM_CATEGORY_PARAM, BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM
        };

        /// <summary>
        /// Same array instance as CamposPorta, not a copy, so changing an element affects both
        /// tables; CamposPorta must stay declared above, or text-order static initialization would
        /// leave this null.
        /// </summary>
        private static readonly BuiltInParameter[] CamposJanela = CamposPorta;

        /// <summary>
        /// Used by both the design and demolition wall entries; type, width and length are centred,
        /// length and computed area are in CamposSomados, and WALL_HEIGHT_TYPE is headed ALTURA.
        /// </summary>
        private static readonly BuiltInParameter[] CamposParede =
        {
            BuiltInParameter.ELEM_TYPE_PARAM, BuiltInParameter.WALL_ATTR_WIDTH_PARAM,
            BuiltInParameter.CURVE_ELEM_LENGTH, BuiltInParameter.HOST_AREA_COMPUTED,
            BuiltInParameter.WALL_HEIGHT_TYPE, BuiltInParameter.ELEM_CATEGORY_PARAM
        };

        /// <summary>
        /// Shared by four entries: floors and ceilings, in design and demolition.
        /// HOST_AREA_COMPUTED and RBS_CURVE_SURFACE_AREA both map to the header ÁREA, and both,
        /// together with HOST_VOLUME_COMPUTED, are in CamposSomados.
        /// </summary>
        private static readonly BuiltInParameter[] CamposSuperficie =
        {
            BuiltInParameter.HOST_AREA_COMPUTED,
            BuiltInParameter.RBS_CURVE_SURFACE_AREA,
            BuiltInParameter.HOST_VOLUME_COMPUTED,
            BuiltInParameter.ELEM_TYPE_PARAM, BuiltInParameter.ROOM_LEVEL_NAME
        };

        /// <summary>
        /// Shared by the design and demolition roof entries; only HOST_AREA_COMPUTED is in
        /// CamposSomados, while ROOF_SLOPE, headed INCLINAÇÃO, is not.
        /// </summary>
        private static readonly BuiltInParameter[] CamposTelhado =
        {
            BuiltInParameter.HOST_AREA_COMPUTED,
            BuiltInParameter.ROOF_SLOPE,
            BuiltInParameter.ELEM_TYPE_PARAM
        };

        /// <summary>Campos centralizados na tabela (números e tipos).</summary>
        public static readonly HashSet<BuiltInParameter> CamposCentralizados = new HashSet<BuiltInParameter>
        {
            BuiltInParameter.ROOM_NUMBER,
            BuiltInParameter.WALL_ATTR_WIDTH_PARAM,
            BuiltInParameter.CURVE_ELEM_LENGTH,
            BuiltInParameter.ELEM_TYPE_PARAM
        };

        /// <summary>
        /// Headers are not unique: ÁREA, ALTURA and NÍVEL DE BASE each serve three parameters.
        /// Index initializers assign through the indexer, so a repeated key would keep its last
        /// value instead of throwing.
        /// </summary>
        public static readonly Dictionary<BuiltInParameter, string> Titulos = new Dictionary<BuiltInParameter, string>
        {
            [BuiltInParameter.DOOR_NUMBER] = "Nº",
            [BuiltInParameter.WINDOW_NUMBER] = "Nº",
            [BuiltInParameter.ROOM_NUMBER] = "NÚMERO",
            [BuiltInParameter.ROOM_NAME] = "NOME",
            [BuiltInParameter.ROOM_LEVEL_NAME] = "PAVIMENTO",
            [BuiltInParameter.ROOM_AREA] = "ÁREA",
            [BuiltInParameter.ROOM_VOLUME] = "VOLUME",
            [BuiltInParameter.ROOM_PERIMETER] = "PERÍMETRO",
            [BuiltInParameter.ELEM_TYPE_PARAM] = "TIPO",
            [BuiltInParameter.WALL_ATTR_WIDTH_PARAM] = "ESPESSURA",
            [BuiltInParameter.CURVE_ELEM_LENGTH] = "COMPRIMENTO",
            [BuiltInParameter.HOST_AREA_COMPUTED] = "ÁREA",
            [BuiltInParameter.RBS_CURVE_SURFACE_AREA] = "ÁREA",
            [BuiltInParameter.RBS_CURVE_VOLUME] = "VOLUME",
            [BuiltInParameter.WALL_HEIGHT_TYPE] = "ALTURA",
            [BuiltInParameter.GEOM_LEVEL_ELEV] = "NÍVEL DE BASE",
            [BuiltInParameter.ELEM_LEVEL_PARAM] = "NÍVEL DE BASE",
            [BuiltInParameter.HOST_VOLUME_COMPUTED] = "VOLUME",
            [BuiltInParameter.ROOF_SLOPE] = "INCLINAÇÃO",
            [BuiltInParameter.ELEM_CATEGORY_PARAM] = "CATEGORIA",
            [BuiltInParameter.WALL_KEY_REF_PARAM] = "REFERÊNCIA",
            [BuiltInParameter.WALL_TOP_OFFSET] = "OFFSET SUP.",
            [BuiltInParameter.WALL_BASE_OFFSET] = "OFFSET INF.",
            [BuiltInParameter.WALL_TOP_IS_ATTACHED] = "TOPO ANEXO",
            [BuiltInParameter.WALL_BASE_IS_ATTACHED] = "BASE ANEXA",
            [BuiltInParameter.WALL_HEIGHT_PARAM] = "ALTURA",
            [BuiltInParameter.ROOF_LEVEL_PARAM] = "NÍVEL BASE",
            [BuiltInParameter.HOST_STRUCTURAL_MATERIAL_PARAM] = "MATERIAL",
            [BuiltInParameter.SURFACE_COST] = "CUSTO U.",
            [BuiltInParameter.WINDOW_HEIGHT] = "ALTURA",
            [BuiltInParameter.WINDOW_WIDTH] = "LARGURA",
            [BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM] = "SOLEIRA",
            [BuiltInParameter.FAMILY_LEVEL_PARAM] = "NÍVEL DE BASE",
        };

        /// <summary>
        /// Plain constant rather than a Titulos entry, so no BuiltInParameter key maps to this
        /// header.
        /// </summary>
        public const string TituloContagem = "QTD";

        /// <summary>Campos que entram na linha de totais quando presentes.</summary>
        public static readonly HashSet<BuiltInParameter> CamposSomados = new HashSet<BuiltInParameter>
        {
            BuiltInParameter.ROOM_AREA, BuiltInParameter.ROOM_VOLUME,
            BuiltInParameter.ROOM_PERIMETER,
            BuiltInParameter.CURVE_ELEM_LENGTH,
            BuiltInParameter.HOST_AREA_COMPUTED,
            BuiltInParameter.RBS_CURVE_SURFACE_AREA, BuiltInParameter.RBS_CURVE_VOLUME,
            BuiltInParameter.HOST_VOLUME_COMPUTED
        };

        /// <summary>
        /// Every Todas entry sets one of these labels: seven tables fall in LEVANTAMENTO, five in
        /// DEMOLIÇÃO, one in PROJETO and eleven in GERAL, 24 in all.
        /// </summary>
        public const string GrupoLevantamento = "LEVANTAMENTO";
        /// <summary>
        /// Holds the demolition copies of the wall, floor, ceiling and roof tables, plus
        /// demo_outros, which reads generic models.
        /// </summary>
        public const string GrupoDemolicao = "DEMOLIÇÃO";
        /// <summary>
        /// Only por_pavimento uses this group; the other summary, por_categoria, sits in GERAL.
        /// </summary>
        public const string GrupoProjeto = "PROJETO";
        /// <summary>
        /// Covers por_categoria and all ten entries that set TabelaModelo.
        /// </summary>
        public const string GrupoGeral = "GERAL";

        /// <summary>
        /// Level parameter lists assigned to ClassificarCampo; demo_outros, the summaries and the
        /// template entries set none. ROOM_LEVEL_NAME is also a column in CamposAmbiente and
        /// CamposSuperficie.
        /// </summary>
        private static readonly BuiltInParameter[] NivelAmbiente = { BuiltInParameter.ROOM_LEVEL_NAME };
        /// <summary>
        /// Used by both doors and windows; FAMILY_LEVEL_PARAM is headed NÍVEL DE BASE in Titulos.
        /// </summary>
        private static readonly BuiltInParameter[] NivelFamilia = { BuiltInParameter.FAMILY_LEVEL_PARAM };
        /// <summary>
        /// Two wall level parameters, in this order, shared by paredes and demo_paredes.
        /// </summary>
        private static readonly BuiltInParameter[] NivelParede = { BuiltInParameter.WALL_BASE_CONSTRAINT, BuiltInParameter.FAMILY_BASE_LEVEL_PARAM };
        /// <summary>
        /// Shared by floors and ceilings in both the design and demolition groups.
        /// </summary>
        private static readonly BuiltInParameter[] NivelSuperficie = { BuiltInParameter.LEVEL_PARAM, BuiltInParameter.FAMILY_LEVEL_PARAM };
        /// <summary>
        /// Roof base level and constraint level, shared by telhados and demo_telhados.
        /// </summary>
        private static readonly BuiltInParameter[] NivelTelhado = { BuiltInParameter.ROOF_BASE_LEVEL_PARAM, BuiltInParameter.ROOF_CONSTRAINT_LEVEL_PARAM };

        /// <summary>
        /// This must stay below every array it references, because static initializers run in text
        /// order and a field declared later would still be null here. Entries come in three shapes.
        /// Category tables set CategoriasRevit and ParametrosSchedule. Summaries set only Resumo.
        /// Template tables set only TabelaModelo. Demolition tables reuse the design categories and
        /// field lists, and differ only in Grupo. demo_outros uses FiltroOutrosDemo and sets no
        /// ParametrosSchedule. Id values are all distinct.
        /// </summary>
        public static readonly TipoTabela[] Todas =
        {
            new TipoTabela { Id="ambientes", Nome="Quadro de ambientes", CategoriasRevit={ BuiltInCategory.OST_Rooms }, ParametrosSchedule=CamposAmbiente, CamposZerados=new[]{ BuiltInParameter.ROOM_HEIGHT }, ClassificarCampo=NivelAmbiente, Grupo=GrupoLevantamento },
            new TipoTabela { Id="portas", Nome="Portas (esquadrias)", CategoriasRevit={ BuiltInCategory.OST_Doors }, ParametrosSchedule=CamposPorta, CamposZerados=new[]{ BuiltInParameter.DOOR_NUMBER, BuiltInParameter.WINDOW_HEIGHT, BuiltInParameter.WINDOW_WIDTH, BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM }, ClassificarCampo=NivelFamilia, Grupo=GrupoLevantamento },
            new TipoTabela { Id="janelas", Nome="Janelas (esquadrias)", CategoriasRevit={ BuiltInCategory.OST_Windows }, ParametrosSchedule=CamposJanela, CamposZerados=new[]{ BuiltInParameter.WINDOW_NUMBER, BuiltInParameter.WINDOW_HEIGHT, BuiltInParameter.WINDOW_WIDTH, BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM }, ClassificarCampo=NivelFamilia, Grupo=GrupoLevantamento },
            new TipoTabela { Id="paredes", Nome="Paredes de projeto", CategoriasRevit={ BuiltInCategory.OST_Walls }, ParametrosSchedule=CamposParede, ClassificarCampo=NivelParede, Grupo=GrupoLevantamento },
            new TipoTabela { Id="pisos", Nome="Pisos de projeto", CategoriasRevit={ BuiltInCategory.OST_Floors }, ParametrosSchedule=CamposSuperficie, ClassificarCampo=NivelSuperficie, Grupo=GrupoLevantamento },
            new TipoTabela { Id="forros", Nome="Forros de projeto", CategoriasRevit={ BuiltInCategory.OST_Ceilings }, ParametrosSchedule=CamposSuperficie, ClassificarCampo=NivelSuperficie, Grupo=GrupoLevantamento },
            new TipoTabela { Id="telhados", Nome="Telhados de projeto", CategoriasRevit={ BuiltInCategory.OST_Roofs }, ParametrosSchedule=CamposTelhado, ClassificarCampo=NivelTelhado, Grupo=GrupoLevantamento },
            new TipoTabela { Id="demo_paredes", Nome="Paredes a demolir", CategoriasRevit={ BuiltInCategory.OST_Walls }, ParametrosSchedule=CamposParede, ClassificarCampo=NivelParede, Grupo=GrupoDemolicao },
            new TipoTabela { Id="demo_pisos", Nome="Pisos a demolir", CategoriasRevit={ BuiltInCategory.OST_Floors }, ParametrosSchedule=CamposSuperficie, ClassificarCampo=NivelSuperficie, Grupo=GrupoDemolicao },
            new TipoTabela { Id="demo_forros", Nome="Forros a demolir", CategoriasRevit={ BuiltInCategory.OST_Ceilings }, ParametrosSchedule=CamposSuperficie, ClassificarCampo=NivelSuperficie, Grupo=GrupoDemolicao },
            new TipoTabela { Id="demo_telhados", Nome="Telhados a demolir", CategoriasRevit={ BuiltInCategory.OST_Roofs }, ParametrosSchedule=CamposTelhado, ClassificarCampo=NivelTelhado, Grupo=GrupoDemolicao },
            new TipoTabela { Id="demo_outros", Nome="Outros elementos a demolir", CategoriasRevit={ BuiltInCategory.OST_GenericModel }, FiltroOutrosDemo=true, Grupo=GrupoDemolicao },
            new TipoTabela { Id="por_pavimento", Nome="Resumo por pavimento", Resumo=true, Grupo=GrupoProjeto },
            new TipoTabela { Id="por_categoria", Nome="Resumo por etapa e categoria", Resumo=true, Grupo=GrupoGeral },
            new TipoTabela { Id="rooms", Nome="Quadro de ambientes (rooms)", TabelaModelo="Modelo_Ambientes_(Rooms)_MUP", Grupo=GrupoGeral },
            new TipoTabela { Id="parapeito", Nome="Parapeitos e guarda-corpo", TabelaModelo="Modelo_Parapeito_MUP", Grupo=GrupoGeral },
            new TipoTabela { Id="forro", Nome="Forro de gesso", TabelaModelo="Modelo_Forro_de_Gesso", Grupo=GrupoGeral },
            new TipoTabela { Id="piso", Nome="Piso (acabamento)", TabelaModelo="Modelo_Piso", Grupo=GrupoGeral },
            new TipoTabela { Id="soleira", Nome="Soleiras, rodapés e abas", TabelaModelo="Modelo_Soleira,_Rodapé_e_Aba_MUP", Grupo=GrupoGeral },
            new TipoTabela { Id="esquadria", Nome="Esquadrias (geral)", TabelaModelo="Modelo_Esquadrias_MUP", Grupo=GrupoGeral },
            new TipoTabela { Id="janelas_if", Nome="Janelas", TabelaModelo="Modelo_Janelas_MUP", Grupo=GrupoGeral },
            new TipoTabela { Id="portas_if", Nome="Portas", TabelaModelo="Modelo_Portas_MUP", Grupo=GrupoGeral },
            new TipoTabela { Id="demolicao", Nome="Demolições", TabelaModelo="Modelo_Demolição", Grupo=GrupoGeral },
            new TipoTabela { Id="reformas", Nome="Reformas (demolições e acréscimos)", TabelaModelo="Modelo_Reformas_MUP", Grupo=GrupoGeral },
        };
    }
}
