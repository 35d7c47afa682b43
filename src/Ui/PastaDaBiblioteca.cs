/*
 * Manages the family-library folder kept in AjustesGerais.PastaBiblioteca, using folder and file
 * dialogs and confirmation messages. Garantir loads the settings and returns the saved folder when
 * Biblioteca.Configurada accepts it. Otherwise it asks, lets the user pick and saves the pick.
 * Trocar and Escolher only return a path, so saving it is left to the caller. Compactar and
 * Importar wrap Biblioteca's zip and import calls. Failures are logged to Diario and shown in a
 * message, not thrown.
 */
using Microsoft.Win32;
using TorvoVik.Modelo;

namespace TorvoVik.Ui
{
    /// <summary>Escolha e troca da pasta da biblioteca de famílias, que precisa existir
    /// e ser escolhida pelo usuário antes do primeiro uso.</summary>
    public static class PastaDaBiblioteca
    {
        /// <summary>Garante uma pasta de biblioteca válida. Se ainda não tem, pergunta e
        /// escolhe. Devolve o caminho, ou null se o usuário desistiu de escolher.</summary>
        public static string Garantir()
        {
            var ajustes = AjustesGerais.Carregar();
            if (Biblioteca.Configurada(ajustes))
                return ajustes.PastaBiblioteca;

            // A blank saved path gets the first-use text. A saved path that Configurada rejected
            // gets the not-found text, which shows that path.
            var pergunta = string.IsNullOrWhiteSpace(ajustes.PastaBiblioteca)
                ? "Antes de usar, escolha a pasta onde a sua biblioteca de famílias vai ficar.\n\n" +
                  "É nela que as famílias extraídas são guardadas, uma subpasta por categoria. " +
                  "Você escolhe uma vez; depois dá para trocar em Ajustes Gerais."
                : "A pasta da biblioteca não foi encontrada:\n" + ajustes.PastaBiblioteca +
                  "\n\nSe ela está num disco externo ou no Drive, conecte e tente de novo. Ou escolha outra pasta.";

            if (!Aviso.Confirmar("Biblioteca de famílias", pergunta, "Escolher pasta"))
                return null;

            // Passing null opens the picker at its default location rather than at the rejected
            // path.
            var escolhida = Escolher(null);
            if (escolhida == null)
                return null;

            // Settings are written only after a folder is picked. Declining the prompt or
            // cancelling the picker returns null and leaves the saved path as it was.
            ajustes.PastaBiblioteca = escolhida;
            ajustes.Salvar();
            return escolhida;
        }

        /// <summary>Abre o seletor de pasta, já apontando para a atual quando existe.</summary>
        public static string Escolher(string atual)
        {
            var dialogo = new OpenFolderDialog
            {
                Title = "Pasta da biblioteca de famílias",
                Multiselect = false,
            };
            // The picker starts in the current folder only when that folder exists, so a blank or
            // missing path opens the default location.
            if (!string.IsNullOrWhiteSpace(atual) && Directory.Exists(atual))
                dialogo.InitialDirectory = atual;

            // ShowDialog returns a nullable bool, so a closed or cancelled picker also gives null.
            return dialogo.ShowDialog() == true ? dialogo.FolderName : null;
        }

        /// <summary>Troca a pasta avisando antes quando a atual já tem famílias, porque
        /// a troca não move nada e as famílias antigas deixariam de aparecer na lista.</summary>
        public static string Trocar(string atual)
        {
            // The warning appears only when the current folder exists and holds families. A
            // missing or empty folder goes straight to the picker.
            if (Directory.Exists(atual) && Biblioteca.Familias(atual).Count > 0)
            {
                var ok = Aviso.Confirmar(
                    "Trocar a pasta da biblioteca",
                    $"A biblioteca atual tem {Biblioteca.Familias(atual).Count} família(s) em:\n{atual}\n\n" +
                    "Trocando a pasta, o Extrair Famílias e o Minha Biblioteca passam a olhar só para a pasta nova. " +
                    "As famílias da pasta atual não são movidas nem apagadas, mas deixam de aparecer.\n\n" +
                    "Para levar as famílias junto, use antes \"Compactar biblioteca\" e depois \"Importar\" na pasta nova, " +
                    "ou copie as subpastas pelo Explorador de Arquivos.",
                    "Trocar mesmo assim");
                // Declining returns null just as cancelling the picker does, so a caller cannot
                // tell the two apart.
                if (!ok) return null;
            }
            return Escolher(atual);
        }

        /// <summary>Empacota a biblioteca inteira num .zip e guarda onde o usuário
        /// escolher.</summary>
        public static void Compactar(string raiz)
        {
            // Exits with an info message before any save dialog when there is nothing to pack.
            if (!Directory.Exists(raiz) || Biblioteca.Familias(raiz).Count == 0)
            {
                Aviso.Mostrar("Compactar biblioteca", "A biblioteca ainda não tem famílias para compactar.", TipoAviso.Info);
                return;
            }

            var dialogo = new SaveFileDialog
            {
                Title = "Salvar a biblioteca compactada",
                Filter = "Arquivo compactado (*.zip)|*.zip",
                DefaultExt = ".zip",
                FileName = $"Biblioteca TORVOVIK {DateTime.Now:yyyy-MM-dd}.zip",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
            };
            if (dialogo.ShowDialog() != true) return;

            try
            {
                // Biblioteca.Compactar returns the number of families packed, which the success
                // message reports.
                var total = Biblioteca.Compactar(raiz, dialogo.FileName);
                Aviso.Mostrar(
                    "Compactar biblioteca",
                    $"{total} família(s) compactadas em:\n{dialogo.FileName}\n\n" +
                    "No outro computador, use \"Importar\" em Ajustes Gerais para trazer tudo para a biblioteca de lá.",
                    TipoAviso.Sucesso);
            }
            catch (Exception ex)
            {
                Diario.Registrar("Biblioteca: compactar", ex);
                Aviso.Mostrar("Compactar biblioteca", "Não foi possível compactar:\n" + ex.Message, TipoAviso.Erro);
            }
        }

        /// <summary>Importa um .zip de biblioteca para a pasta atual.</summary>
        public static void Importar(string raiz)
        {
            var dialogo = new OpenFileDialog
            {
                Title = "Importar biblioteca compactada",
                Filter = "Arquivo compactado (*.zip)|*.zip",
                CheckFileExists = true,
            };
            if (dialogo.ShowDialog() != true) return;

            try
            {
                // The target folder is created if missing, so import also works on a library that
                // does not exist yet. An existing folder is left as it is.
                Directory.CreateDirectory(raiz);
                var importadas = Biblioteca.Importar(raiz, dialogo.FileName);
                Aviso.Mostrar(
                    "Importar biblioteca",
                    importadas > 0
                        ? $"{importadas} família(s) importadas para:\n{raiz}"
                        : "O arquivo não tinha famílias no formato da biblioteca (uma pasta por categoria, com os .rfa dentro).",
                    importadas > 0 ? TipoAviso.Sucesso : TipoAviso.Info);
            }
            catch (Exception ex)
            {
                Diario.Registrar("Biblioteca: importar", ex);
                Aviso.Mostrar("Importar biblioteca", "Não foi possível importar:\n" + ex.Message, TipoAviso.Erro);
            }
        }
    }
}
