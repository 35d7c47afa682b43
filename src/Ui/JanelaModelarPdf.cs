/*
 * Implements a WPF dialog that reads walls and openings from one page of a vector PDF floor plan
 * and gathers the options for modeling them. EscolherArquivo stores the chosen path and runs
 * Analisar at once. Analisar calls LeitorPlantaPdf.Ler, shows a summary, and enables Modelar only
 * when at least one wall was read. Confirmar checks the form, maps each combo index back to an id
 * from the lists given to the constructor, and sets DialogResult. The caller reads the public
 * properties only after that. The scale box is shared state: Analisar writes a detected scale into
 * it, and EscolherArquivo clears it again for a new file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using TorvoVik.Modelo.PlantaPdf;
using Microsoft.Win32;
using Controls = System.Windows.Controls;

namespace TorvoVik.Ui;

/// <summary>
/// Janela da automação de planta: escolher um PDF vetorial e modelar as paredes e as aberturas dele.
/// Os valores escolhidos ficam nas propriedades públicas da janela.
/// </summary>
public class JanelaModelarPdf : JanelaMelvevex
{
    // Opção que deixa o tipo de parede ser escolhido pela espessura mais próxima (o tipo vai nulo).
    public const string TipoAutomatico = "Automático (espessura mais próxima)";

    private readonly Controls.TextBlock _arquivo;
    private readonly Controls.TextBox _pagina;
    private readonly Controls.TextBox _escala;
    private readonly Controls.TextBlock _resultado;

    private readonly Controls.ComboBox _nivel;
    private readonly Controls.TextBox _altura;
    private readonly Controls.ComboBox _tipoParede;
    private readonly Controls.ComboBox _porta;
    private readonly Controls.ComboBox _janela;
    private readonly Controls.CheckBox _criarTipos;
    private readonly Controls.TextBox _peitoril;
    private readonly Controls.CheckBox _escolherPonto;
    private readonly Controls.Button _modelar;
    private readonly Controls.TextBlock _erro;

    /// <summary>
    /// These lists keep the same order as their combo items, so a SelectedIndex maps straight to an
    /// Id. The wall type combo is the exception: it has one extra first item, so its indices are
    /// offset by one.
    /// </summary>
    private readonly IReadOnlyList<(long Id, string Nome)> _niveis;
    private readonly IReadOnlyList<(long Id, string Nome)> _tiposParede;
    private readonly IReadOnlyList<(long Id, string Nome)> _portas;
    private readonly IReadOnlyList<(long Id, string Nome)> _janelas;
    /// <summary>
    /// Null until a file is picked, and Analisar refuses to run while it is null.
    /// </summary>
    private string? _caminho;
    // The scale text that the last detection wrote back, so a new PDF can detect its own.
    private string? _escalaDetectada;

    /// <summary>
    /// Null until an analysis succeeds. It is reset to null when another file is picked or when
    /// reading throws, and Confirmar will not proceed without it.
    /// </summary>
    public LeituraPdf? Leitura { get; private set; }
    /// <summary>
    /// These are assigned only by Confirmar, after every check passes, so they keep their defaults
    /// if the dialog is cancelled.
    /// </summary>
    public long NivelId { get; private set; }
    public double AlturaM { get; private set; }
    /// <summary>
    /// Null means the automatic choice by nearest thickness. PortaId and JanelaId are null when the
    /// project has no family of that kind.
    /// </summary>
    public long? TipoParedeId { get; private set; }
    public long? PortaId { get; private set; }
    public long? JanelaId { get; private set; }
    public bool CriarTiposPorMedida { get; private set; }
    public double PeitorilPadraoM { get; private set; }
    public bool EscolherPonto { get; private set; }

    /// <summary>
    /// nivelAtual preselects the matching level. vistaEhPlanta decides whether picking an insertion
    /// point is offered at all.
    /// </summary>
    public JanelaModelarPdf(IReadOnlyList<(long Id, string Nome)> niveis, long nivelAtual,
        IReadOnlyList<(long Id, string Nome)> tiposParede,
        IReadOnlyList<(long Id, string Nome)> portas, IReadOnlyList<(long Id, string Nome)> janelas,
        bool vistaEhPlanta)
    {
        _niveis = niveis;
        _tiposParede = tiposParede;
        _portas = portas;
        _janelas = janelas;

        Title = "Modelar do PDF";
        Width = 900;
        SizeToContent = SizeToContent.Height;
        ResizeMode = ResizeMode.NoResize;

        // Coluna 1: arquivo e leitura. Coluna 2: como modelar. Os dois lados aparecem juntos para o
        // engenheiro ver a planta lida e definir nível e alturas sem alternar entre abas.
        var leitura = new Controls.StackPanel { Margin = new Thickness(0, 0, 22, 0) };
        leitura.Children.Add(Texto("1. Planta em PDF", "Secao", new Thickness(0, 0, 0, 10)));

        var escolher = Botao("Escolher PDF…");
        escolher.Margin = new Thickness(0);
        escolher.HorizontalAlignment = HorizontalAlignment.Left;
        escolher.Click += (_, _) => EscolherArquivo();
        leitura.Children.Add(escolher);

        _arquivo = Texto("Nenhum arquivo escolhido.", "Secundario", new Thickness(0, 8, 0, 0));
        leitura.Children.Add(_arquivo);

        _pagina = new Controls.TextBox { Text = "1", Width = 70, HorizontalAlignment = HorizontalAlignment.Left };
        _escala = new Controls.TextBox { Text = string.Empty, Width = 110, HorizontalAlignment = HorizontalAlignment.Left };
        var paginaEscala = new Controls.Grid { Margin = new Thickness(0, 12, 0, 0) };
        paginaEscala.ColumnDefinitions.Add(new Controls.ColumnDefinition { Width = GridLength.Auto });
        paginaEscala.ColumnDefinitions.Add(new Controls.ColumnDefinition { Width = GridLength.Auto });
        paginaEscala.Children.Add(Campo("Página", _pagina, 0));
        paginaEscala.Children.Add(Campo("Escala 1: (vazio = automática)", _escala, 1));
        leitura.Children.Add(paginaEscala);

        var analisar = Botao("Analisar PDF");
        analisar.Margin = new Thickness(0, 14, 0, 0);
        analisar.HorizontalAlignment = HorizontalAlignment.Left;
        analisar.Click += (_, _) => Analisar();
        leitura.Children.Add(analisar);

        _resultado = Texto("Funciona com PDF vetorial exportado do CAD/Revit, com as paredes cortadas preenchidas. " +
                           "PDF escaneado não tem linhas para ler. Paredes curvas ainda não são reconhecidas.",
            "Secundario");
        leitura.Children.Add(new Controls.Border
        {
            Margin = new Thickness(0, 14, 0, 0),
            Child = Quadro(new Controls.ScrollViewer
            {
                Content = _resultado,
                Height = 190,
                VerticalScrollBarVisibility = Controls.ScrollBarVisibility.Auto
            })
        });

        var formulario = new Controls.StackPanel();
        formulario.Children.Add(Texto("2. Modelagem", "Secao", new Thickness(0, 0, 0, 10)));

        _nivel = Combo(niveis.Select(n => n.Nome));
        // FindIndex gives -1 when the current level is not in the list, and the combo then falls
        // back to the first level.
        int indice = niveis.ToList().FindIndex(n => n.Id == nivelAtual);
        _nivel.SelectedIndex = indice >= 0 ? indice : 0;
        // The default uses a comma as the decimal mark; LerNumero reads either a comma or a dot.
        _altura = new Controls.TextBox { Text = "2,80" };
        var nivelAltura = new Controls.Grid();
        nivelAltura.ColumnDefinitions.Add(new Controls.ColumnDefinition { Width = new GridLength(1.6, GridUnitType.Star) });
        nivelAltura.ColumnDefinitions.Add(new Controls.ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        nivelAltura.Children.Add(Campo("Nível", _nivel, 0));
        nivelAltura.Children.Add(Campo("Altura das paredes (m)", _altura, 1));
        formulario.Children.Add(nivelAltura);

        // TipoAutomatico is item 0, so the real wall types start at index 1.
        _tipoParede = Combo(new[] { TipoAutomatico }.Concat(tiposParede.Select(t => t.Nome)));
        _tipoParede.SelectedIndex = 0;
        formulario.Children.Add(Rotulado("Tipo de parede", _tipoParede, new Thickness(0, 12, 0, 0)));
        formulario.Children.Add(Texto("O preenchimento do PDF costuma ser só o miolo da parede (sem reboco). " +
                                "Se o automático escolher paredes finas demais, escolha um tipo fixo.", "Secundario",
            new Thickness(0, 6, 0, 0)));

        _porta = Combo(portas.Select(p => p.Nome));
        // With no families the combo stays empty (-1). Confirmar only blocks this if the PDF
        // actually contains doors.
        _porta.SelectedIndex = portas.Count > 0 ? 0 : -1;
        formulario.Children.Add(Rotulado("Família de porta", _porta, new Thickness(0, 12, 0, 0)));
        _janela = Combo(janelas.Select(j => j.Nome));
        _janela.SelectedIndex = janelas.Count > 0 ? 0 : -1;
        _peitoril = new Controls.TextBox { Text = "1,00" };
        var janelaPeitoril = new Controls.Grid { Margin = new Thickness(0, 12, 0, 0) };
        janelaPeitoril.ColumnDefinitions.Add(new Controls.ColumnDefinition { Width = new GridLength(2.2, GridUnitType.Star) });
        janelaPeitoril.ColumnDefinitions.Add(new Controls.ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        janelaPeitoril.Children.Add(Campo("Família de janela", _janela, 0));
        janelaPeitoril.Children.Add(Campo("Peitoril padrão (m)", _peitoril, 1));
        formulario.Children.Add(janelaPeitoril);

        _criarTipos = new Controls.CheckBox
        {
            IsChecked = true,
            Margin = new Thickness(0, 14, 0, 0),
            Content = Descrito("Criar tipos com a medida de cada etiqueta",
                "Ex.: etiqueta 800x2100 cria (ou reaproveita) o tipo \"80 x 210\" da família escolhida.")
        };
        formulario.Children.Add(_criarTipos);

        // Outside a plan view the box starts unchecked and cannot be changed, so EscolherPonto
        // ends up false.
        _escolherPonto = new Controls.CheckBox
        {
            IsChecked = vistaEhPlanta,
            IsEnabled = vistaEhPlanta,
            Margin = new Thickness(0, 12, 0, 0),
            Content = Descrito("Escolher o ponto de inserção",
                vistaEhPlanta
                    ? "Depois de confirmar, clique na vista onde fica o canto inferior esquerdo da planta."
                    : "Abra uma planta para escolher o ponto; sem isso a planta vai para a origem do projeto.")
        };
        formulario.Children.Add(_escolherPonto);

        var colunas = new Controls.Grid();
        colunas.ColumnDefinitions.Add(new Controls.ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        colunas.ColumnDefinitions.Add(new Controls.ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        Controls.Grid.SetColumn(leitura, 0);
        Controls.Grid.SetColumn(formulario, 1);
        colunas.Children.Add(leitura);
        colunas.Children.Add(formulario);

        _erro = Erro();
        _modelar = Botao("Modelar", true);
        // Modelar stays disabled until Analisar reads at least one wall.
        _modelar.IsEnabled = false;
        _modelar.Click += (_, _) => Confirmar();

        var cancelar = Botao("Cancelar");
        // IsCancel lets Esc close the dialog without setting DialogResult to true.
        cancelar.IsCancel = true;

        var rodape = Linha(HorizontalAlignment.Right, new Thickness(0, 18, 0, 0), _modelar, cancelar);

        var corpo = new Controls.StackPanel();
        corpo.Children.Add(colunas);

        MontarConteudo(corpo, rodape, erro: _erro);
    }

    private void EscolherArquivo()
    {
        var dialogo = new OpenFileDialog
        {
            Title = "Planta baixa em PDF",
            Filter = "PDF (*.pdf)|*.pdf",
            CheckFileExists = true
        };
        // ShowDialog returns a nullable bool. Anything but true leaves the previous file and its
        // reading untouched.
        if (dialogo.ShowDialog(this) != true)
        {
            return;
        }

        _caminho = dialogo.FileName;
        _arquivo.Text = Path.GetFileName(_caminho);
        // The old reading is dropped before the new analysis, so a failed read cannot leave the
        // previous file's result available to Confirmar.
        Leitura = null;
        _modelar.IsEnabled = false;
        // A scale detected in the previous PDF is not this one's: the box goes back to automatic.
        if (_escala.Text == _escalaDetectada) _escala.Text = string.Empty;
        Analisar();
    }

    private void Analisar()
    {
        // Hides the error from any earlier attempt before validating again.
        _erro.Visibility = Visibility.Collapsed;
        if (_caminho == null)
        {
            MostrarErro(_erro, "Escolha o PDF primeiro.");
            return;
        }
        // Pages count from 1, so "0" or "abc" are rejected.
        if (!int.TryParse(_pagina.Text.Trim(), out int pagina) || pagina < 1)
        {
            MostrarErro(_erro, "A página deve ser um número a partir de 1.");
            return;
        }
        // A null scale asks the reader to detect it; an empty or blank box means automatic.
        double? escala = null;
        if (!string.IsNullOrWhiteSpace(_escala.Text))
        {
            // "50" and "12,5" pass. "1:50" fails to parse, and "0" fails the positive check.
            if (!LerNumero(_escala.Text, out double valor) || valor <= 0)
            {
                MostrarErro(_erro, "A escala deve ser um número, por exemplo 50 para 1:50. Deixe vazio para automática.");
                return;
            }
            escala = valor;
        }

        // The wait cursor is cleared in finally, so it is restored even when reading throws.
        Mouse.OverrideCursor = Cursors.Wait;
        try
        {
            Leitura = LeitorPlantaPdf.Ler(_caminho, pagina, escala);
            int portas = Leitura.Aberturas.Count(a => a.Tipo == TipoAbertura.Porta);
            int janelas = Leitura.Aberturas.Count(a => a.Tipo == TipoAbertura.Janela);
            // The size is the largest endpoint coordinate, measured from zero rather than from the
            // smallest one. DefaultIfEmpty keeps Max from throwing when no walls were read, which
            // shows 0 x 0.
            double maxX = Leitura.Paredes.Select(p => Math.Max(p.Inicio.X, p.Fim.X)).DefaultIfEmpty(0).Max();
            double maxY = Leitura.Paredes.Select(p => Math.Max(p.Inicio.Y, p.Fim.Y)).DefaultIfEmpty(0).Max();

            // Warnings starting with "Paredes:" are left out here, because the wall count is
            // already printed above them.
            _resultado.Text = $"Escala 1:{Leitura.Escala:0.#} ({(Leitura.EscalaDetectada ? "detectada pelas cotas" : "informada")})\n" +
                              $"Paredes: {Leitura.Paredes.Count}\nPortas: {portas}\nJanelas: {janelas}\n" +
                              $"Tamanho: {maxX:0.00} x {maxY:0.00} m\n\n" +
                              string.Join("\n", Leitura.Avisos.Where(a => !a.StartsWith("Paredes:", StringComparison.Ordinal)));

            // Mostra a escala que o reconhecimento usou, para o engenheiro conferir.
            if (Leitura.EscalaDetectada)
            {
                // The detected scale is written back with the current culture, for display only.
                // LerNumero still reads it back on the next analysis, because it accepts a comma
                // or a dot as the decimal mark. After this, a new analysis uses the shown value as
                // a fixed scale, so EscalaDetectada comes back false, until another PDF is chosen.
                _escala.Text = _escalaDetectada = Leitura.Escala.ToString("0.#", CultureInfo.CurrentCulture);
            }
            // A reading with zero walls is kept in Leitura but cannot be modeled.
            _modelar.IsEnabled = Leitura.Paredes.Count > 0;
        }
        catch (Exception ex)
        {
            // Any failure from the reader ends up here, and its message replaces the summary in
            // the result panel rather than going to the error line.
            Leitura = null;
            _modelar.IsEnabled = false;
            _resultado.Text = ex.Message;
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }
    }

    private void Confirmar()
    {
        // This guards the case where no analysis has produced a reading.
        if (Leitura == null)
        {
            MostrarErro(_erro, "Analise o PDF antes de modelar.");
            return;
        }
        if (_nivel.SelectedIndex < 0)
        {
            MostrarErro(_erro, "Escolha o nível.");
            return;
        }
        // The height must be above zero, while the sill height below may be exactly zero.
        if (!LerNumero(_altura.Text, out double altura) || altura <= 0)
        {
            MostrarErro(_erro, "A altura das paredes deve ser um número em metros, por exemplo 2,80.");
            return;
        }
        if (!LerNumero(_peitoril.Text, out double peitoril) || peitoril < 0)
        {
            MostrarErro(_erro, "O peitoril padrão deve ser um número em metros, por exemplo 1,00.");
            return;
        }

        // A family is required only for opening types the PDF actually contains.
        bool temPorta = Leitura.Aberturas.Any(a => a.Tipo == TipoAbertura.Porta);
        bool temJanela = Leitura.Aberturas.Any(a => a.Tipo == TipoAbertura.Janela);
        if (temPorta && _porta.SelectedIndex < 0)
        {
            MostrarErro(_erro, "O projeto não tem família de porta carregada. Carregue uma e tente de novo.");
            return;
        }
        if (temJanela && _janela.SelectedIndex < 0)
        {
            MostrarErro(_erro, "O projeto não tem família de janela carregada. Carregue uma e tente de novo.");
            return;
        }

        // Every check has passed by this point, so the properties are written together and never
        // left half-filled.
        NivelId = _niveis[_nivel.SelectedIndex].Id;
        AlturaM = altura;
        // Index 0 (automatic) or -1 gives null. Index k maps to _tiposParede[k - 1], so selecting
        // index 2 picks the second wall type.
        TipoParedeId = _tipoParede.SelectedIndex <= 0 ? null : _tiposParede[_tipoParede.SelectedIndex - 1].Id;
        PortaId = _porta.SelectedIndex < 0 ? null : _portas[_porta.SelectedIndex].Id;
        JanelaId = _janela.SelectedIndex < 0 ? null : _janelas[_janela.SelectedIndex].Id;
        CriarTiposPorMedida = _criarTipos.IsChecked == true;
        PeitorilPadraoM = peitoril;
        EscolherPonto = _escolherPonto.IsChecked == true;

        // Setting DialogResult to true closes the modal dialog and signals the caller to read the
        // properties.
        DialogResult = true;
    }

    /// <summary>
    /// ToList takes a snapshot, so the combo items do not re-run the LINQ query that produced them.
    /// </summary>
    private static Controls.ComboBox Combo(IEnumerable<string> itens) =>
        new() { ItemsSource = itens.ToList() };

    private Controls.StackPanel Rotulado(string rotulo, Controls.Control campo, Thickness margem)
    {
        var painel = new Controls.StackPanel { Margin = margem };
        painel.Children.Add(Texto(rotulo, "Rotulo"));
        painel.Children.Add(campo);
        return painel;
    }

    // Campo rotulado dentro de uma grade de duas colunas; a primeira coluna abre um espaço à direita.
    private Controls.StackPanel Campo(string rotulo, Controls.Control campo, int coluna)
    {
        // Only column 0 gets a 12-unit right margin, which is the gap between the two fields.
        var painel = Rotulado(rotulo, campo, new Thickness(0, 0, coluna == 0 ? 12 : 0, 0));
        Controls.Grid.SetColumn(painel, coluna);
        return painel;
    }

    /// <summary>
    /// The comma is swapped for a dot and parsed with the invariant culture, so "2,80" gives 2.8.
    /// NumberStyles.Float allows no group separators, so "1.000,5" becomes "1.000.5" and fails.
    /// </summary>
    private static bool LerNumero(string texto, out double valor) =>
        double.TryParse(texto.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out valor);
}
