using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TorvoVik.Ui;

/// <summary>Seletor de cor: um controle deslizante para o vermelho, o verde e o azul.</summary>
public class SeletorDeCor : StackPanel
{
    private readonly Slider[] _canais;
    private bool _atualizando;

    /// <summary>Disparado quando o usuário muda a cor nos controles.</summary>
    public event Action<Color>? CorMudou;

    public SeletorDeCor()
    {
        Width = 240;
        _canais = new[] { "R", "G", "B" }.Select(nome =>
        {
            var canal = new Slider { Minimum = 0, Maximum = 255, IsSnapToTickEnabled = true, TickFrequency = 1, Width = 210 };
            canal.ValueChanged += (_, _) =>
            {
                if (!_atualizando) CorMudou?.Invoke(Cor);
            };
            var linha = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
            linha.Children.Add(new TextBlock { Text = nome, Width = 18, VerticalAlignment = VerticalAlignment.Center });
            linha.Children.Add(canal);
            Children.Add(linha);
            return canal;
        }).ToArray();
    }

    /// <summary>A cor escolhida; mudá-la pelo código não dispara CorMudou.</summary>
    public Color Cor
    {
        get => Color.FromRgb((byte)_canais[0].Value, (byte)_canais[1].Value, (byte)_canais[2].Value);
        set
        {
            _atualizando = true;
            (_canais[0].Value, _canais[1].Value, _canais[2].Value) = (value.R, value.G, value.B);
            _atualizando = false;
        }
    }
}
