using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace TorvoVik.Ui;

/// <summary>
/// Conta-gotas: cobre a tela com uma janela quase transparente e lê a cor do ponto sob o cursor.
/// O clique escolhe a cor; o Esc desiste.
/// </summary>
public class ContaGotas : Window
{
    /// <summary>A cor sob o cursor, a cada movimento.</summary>
    public event Action<Color>? CorSobOCursor;

    /// <summary>A cor clicada, ou null quando o usuário desistiu.</summary>
    public Color? Escolhida { get; private set; }

    public ContaGotas()
    {
        WindowStyle = WindowStyle.None;
        AllowsTransparency = true;
        // Almost transparent: the screen shows through, and the window still gets the mouse.
        Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));
        Topmost = true;
        ShowInTaskbar = false;
        Cursor = Cursors.Cross;
        Left = SystemParameters.VirtualScreenLeft;
        Top = SystemParameters.VirtualScreenTop;
        Width = SystemParameters.VirtualScreenWidth;
        Height = SystemParameters.VirtualScreenHeight;

        MouseMove += (_, _) => CorSobOCursor?.Invoke(CorNaTela());
        MouseLeftButtonUp += (_, _) =>
        {
            Escolhida = CorNaTela();
            Close();
        };
        KeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape) Close();
        };
    }

    /// <summary>A cor do pixel da tela sob o cursor.</summary>
    private static Color CorNaTela()
    {
        GetCursorPos(out Ponto ponto);
        IntPtr tela = GetDC(IntPtr.Zero);
        try
        {
            // GetPixel answers 0x00BBGGRR.
            uint cor = GetPixel(tela, ponto.X, ponto.Y);
            return Color.FromRgb((byte)cor, (byte)(cor >> 8), (byte)(cor >> 16));
        }
        finally
        {
            ReleaseDC(IntPtr.Zero, tela);
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct Ponto
    {
        public int X;
        public int Y;
    }

    [DllImport("user32.dll")]
    private static extern bool GetCursorPos(out Ponto ponto);

    [DllImport("user32.dll")]
    private static extern IntPtr GetDC(IntPtr janela);

    [DllImport("user32.dll")]
    private static extern int ReleaseDC(IntPtr janela, IntPtr contexto);

    [DllImport("gdi32.dll")]
    private static extern uint GetPixel(IntPtr contexto, int x, int y);
}
