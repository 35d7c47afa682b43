using Autodesk.Revit.UI;
using TorvoVik.Modelo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace TorvoVik.Ui
{
    /// <summary>
    /// Pinta de cor, cada arquivo na sua, o título das abas que o Revit empilha no
    /// topo do editor. O Revit não expõe cores de aba na API, então a barra é
    /// procurada na árvore visual pelo nome do tipo <c>LayoutDocumentPaneControl</c>,
    /// e só as abas desse painel são tocadas.
    /// </summary>
    public static class CoresDasAbas
    {
        private const BindingFlags Tudo = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        private static Dispatcher _dispatcher;
        private static bool _ligado;
        private static bool _agendado;

        public static void Iniciar(UIControlledApplication aplicacao)
        {
            // This captures the dispatcher of the thread calling Iniciar, which must be the UI
            // thread that owns the tabs.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _ligado = AjustesGerais.Carregar().ColorirAbas;

            aplicacao.ViewActivated += (_, _) => Agendar();
            aplicacao.ControlledApplication.DocumentOpened += (_, _) => Agendar();
            aplicacao.ControlledApplication.DocumentCreated += (_, _) => Agendar();
            aplicacao.ControlledApplication.DocumentClosed += (_, _) => Agendar();
        }

        public static void Configurar(bool ligado)
        {
            _ligado = ligado;
            Agendar();
        }

        /// <summary>
        /// Junta os pedidos num pacote só: enquanto uma pintura já está na fila,
        /// novos eventos não agendam outra.
        /// </summary>
        private static void Agendar()
        {
            if (_dispatcher == null || _agendado)
            {
                return;
            }

            _agendado = true;
            _dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                // Cleared before painting, not after, so events raised while Pintar runs can queue
                // another pass instead of being lost.
                _agendado = false;
                try
                {
                    Pintar();
                }
                catch (Exception erro)
                {
                    Diario.Registrar("CoresDasAbas", erro);
                    // After any failure the feature stays off until Configurar turns it back on,
                    // so a recurring error is logged once rather than on every event.
                    _ligado = false;
                }
            }));
        }

        private static void Pintar()
        {
            List<(TabItem Aba, long Chave)> todas = new();
            foreach (TabControl painel in PaineisDeAbas())
            {
                Vigiar(painel);
                for (int i = 0; i < painel.Items.Count; i++)
                {
                    if (painel.ItemContainerGenerator.ContainerFromIndex(i) is TabItem aba)
                    {
                        // The item itself is preferred; the container's Content is used when the
                        // item is null.
                        long? chave = ChaveDoArquivo(painel.Items[i] ?? aba.Content);
                        if (chave.HasValue)
                        {
                            todas.Add((aba, chave.Value));
                        }
                    }
                }
            }

            List<long> abertos = todas.Select(a => a.Chave).Distinct().ToList();
            // The keys are copied with ToList because removing from a dictionary while enumerating
            // it throws.
            foreach (long fora in CorDoArquivo.Keys.Where(k => !abertos.Contains(k)).ToList())
            {
                CorDoArquivo.Remove(fora);
            }
            // Cor por arquivo só faz sentido com mais de um arquivo — pintar o
            // único projeto aberto de laranja ou azul não diz nada a ninguém.
            bool coresIndividuais = _ligado && abertos.Count > 1;

            // When colouring is off or only one file is open, every tab goes back to its original
            // look.
            foreach ((TabItem aba, long chave) in todas)
            {
                if (!coresIndividuais)
                {
                    Devolver(aba);
                    continue;
                }

                if (!CorDoArquivo.TryGetValue(chave, out int posicao))
                {
                    // A new file takes the lowest palette position no open file holds; once all
                    // ten are taken, FirstOrDefault yields 0, so the first colour repeats.
                    posicao = Enumerable.Range(0, Paleta.Length)
                        .FirstOrDefault(i => !CorDoArquivo.ContainsValue(i));
                    CorDoArquivo[chave] = posicao;
                }
                Colorir(aba, Paleta[posicao % Paleta.Length]);
            }
        }

        // Um tom por arquivo: todas as abas do mesmo arquivo levam a mesma cor.
        private static readonly Color[] Paleta =
        {
            Color.FromRgb(139, 124, 246), Color.FromRgb(245, 158, 11),  Color.FromRgb(16, 185, 129), Color.FromRgb(59, 130, 246),  Color.FromRgb(239, 68, 68),
            Color.FromRgb(20, 184, 166),  Color.FromRgb(236, 72, 153),  Color.FromRgb(132, 204, 22), Color.FromRgb(249, 115, 22),  Color.FromRgb(6, 182, 212),
        };

        private sealed class Original
        {
            public Original(Style estilo, bool eraLocal)
            {
                Estilo = estilo;
                EraLocal = eraLocal;
            }

            public Style Estilo { get; }
            public bool EraLocal { get; }

            /// <summary>
            /// A cor já aplicada à aba, para não refazer o estilo quando ela não muda.
            /// </summary>
            public Color? Cor { get; set; }
        }

        private static readonly ConditionalWeakTable<TabItem, Original> Originais = new();

        /// <summary>
        /// Painéis cuja lista de abas já é observada, para assinar o evento uma vez só.
        /// </summary>
        private static readonly ConditionalWeakTable<TabControl, object> Vigiados = new();

        /// <summary>Arquivo → posição na Paleta; a ordem de abertura decide, e
        /// fechar descarta a entrada para a cor vaga com o arquivo.</summary>
        private static readonly Dictionary<long, int> CorDoArquivo = new();

        private static void Colorir(TabItem aba, Color cor)
        {
            if (!Originais.TryGetValue(aba, out var original))
            {
                // This records whether the style was set directly on the tab, so Devolver can
                // either put that style back or clear it and let the inherited style apply again.
                bool eraLocal = DependencyPropertyHelper.GetValueSource(aba, FrameworkElement.StyleProperty)
                    .BaseValueSource == BaseValueSource.Local;
                original = new Original(aba.Style, eraLocal);
                Originais.Add(aba, original);
            }

            // An unchanged colour skips rebuilding the style, because this runs on every idle
            // pass.
            if (original.Cor == cor)
            {
                return;
            }
            original.Cor = cor;

            SolidColorBrush borda = new(cor);
            // Um tom translúcido da mesma cor como fundo; a aba selecionada leva a
            // cor cheia.
            SolidColorBrush fundo = new(Color.FromArgb(0x5C, cor.R, cor.G, cor.B));
            borda.Freeze();
            fundo.Freeze();

            // Weighted luminance. Amber (245,158,11) gives (73.3 + 92.7 + 1.3) / 255 ≈ 0.66, so it
            // gets black text; blue (59,130,246) gives ≈ 0.48, so it gets white.
            double claro = (0.299 * cor.R + 0.587 * cor.G + 0.114 * cor.B) / 255;
            Brush ativa = claro > 0.6 ? Brushes.Black : Brushes.White;

            // Based on the original style, so setters the tab already had still apply unless these
            // override them.
            Style estilo = new(typeof(TabItem), original.Estilo);
            estilo.Setters.Add(new Setter(Control.BackgroundProperty, fundo));
            estilo.Setters.Add(new Setter(Control.BorderBrushProperty, borda));

            Trigger selecionada = new() { Property = TabItem.IsSelectedProperty, Value = true };
            selecionada.Setters.Add(new Setter(Control.BackgroundProperty, borda));
            selecionada.Setters.Add(new Setter(Control.ForegroundProperty, ativa));
            estilo.Triggers.Add(selecionada);

            aba.Style = estilo;
        }

        private static void Devolver(TabItem aba)
        {
            if (!Originais.TryGetValue(aba, out var original))
            {
                return;
            }

            if (original.EraLocal)
            {
                aba.Style = original.Estilo;
            }
            else
            {
                aba.ClearValue(FrameworkElement.StyleProperty);
            }
            Originais.Remove(aba);
        }

        private static List<TabControl> PaineisDeAbas()
        {
            List<TabControl> achados = new();
            foreach (PresentationSource origem in PresentationSource.CurrentSources)
            {
                if (origem is System.Windows.Interop.HwndSource janela && janela.RootVisual != null)
                {
                    Procurar(janela.RootVisual, achados, 0);
                }
            }
            return achados;
        }

        private static void Procurar(DependencyObject no, List<TabControl> achados, int nivel)
        {
            // The depth cap bounds the recursion on very deep visual trees.
            if (nivel > 60)
            {
                return;
            }
            if (no is TabControl painel && painel.GetType().Name == "LayoutDocumentPaneControl")
            {
                achados.Add(painel);
                // A found pane is not searched further, so panes nested inside it are not
                // collected twice.
                return;
            }
            int filhos = VisualTreeHelper.GetChildrenCount(no);
            for (int i = 0; i < filhos; i++)
            {
                Procurar(VisualTreeHelper.GetChild(no, i), achados, nivel + 1);
            }
        }

        private static void Vigiar(TabControl painel)
        {
            if (Vigiados.TryGetValue(painel, out _))
            {
                return;
            }
            // A weak table lets closed panes be collected, and keeps this handler from being added
            // more than once.
            Vigiados.Add(painel, new());
            ((System.Collections.Specialized.INotifyCollectionChanged)painel.Items).CollectionChanged += (_, _) => Agendar();
        }

        /// <summary>
        /// Uma chave que identifica o arquivo da aba: o ponteiro do documento nativo,
        /// quando se chega até ele; faltando algum ponto, o título antes de " - ".
        /// </summary>
        private static long? ChaveDoArquivo(object documentoDaAba)
        {
            if (documentoDaAba == null)
            {
                return null;
            }

            object corpo = Ler(documentoDaAba, "Content");
            object hospedeiro = corpo != null ? (Ler(corpo, "m_host") ?? (corpo as ContentControl)?.Content) : null;
            // Only a non-zero nint counts as a pointer; any other type or a zero falls through to
            // the title.
            if (hospedeiro != null && (Ler(hospedeiro, "document") ?? Ler(hospedeiro, "m_pDocument")) is nint ponteiro
                && ponteiro != IntPtr.Zero)
            {
                return ponteiro.ToInt64();
            }

            string titulo = (Ler(documentoDaAba, "ToolTip") ?? Ler(documentoDaAba, "Description"))?.ToString() ?? string.Empty;
            int fim = titulo.IndexOf(" - ", StringComparison.Ordinal);
            // A title such as "Casa - Planta 1" yields the key of "Casa". string.GetHashCode
            // varies between processes, so this key only holds within one session; a title without
            // " - ", or starting with it, gives no key and the tab is left alone.
            return fim > 0 ? titulo.Substring(0, fim).GetHashCode() : null;
        }

        /// <summary>
        /// Lê uma propriedade ou um campo, públicos ou não, descendo pela hierarquia
        /// da classe concreta até a base.
        /// </summary>
        private static object Ler(object alvo, string nome)
        {
            // DeclaredOnly with a walk up the base types reaches private members declared in base
            // classes, which a single lookup on the concrete type would not return.
            for (Type tipo = alvo.GetType(); tipo != null; tipo = tipo.BaseType)
            {
                try
                {
                    PropertyInfo propriedade = tipo.GetProperty(nome, BindingFlags.DeclaredOnly | Tudo);
                    if (propriedade != null && propriedade.GetIndexParameters().Length == 0)
                    {
                        return propriedade.GetValue(alvo);
                    }
                    FieldInfo campo = tipo.GetField(nome, BindingFlags.DeclaredOnly | Tudo);
                    if (campo != null)
                    {
                        return campo.GetValue(alvo);
                    }
                }
                catch (Exception)
                {
                    // Any reflection failure is treated as the member being absent.
                    return null;
                }
            }
            return null;
        }
    }
}
