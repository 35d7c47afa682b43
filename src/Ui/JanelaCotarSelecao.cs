/*
 * Shows a small fixed-size dialog where the user picks one of two exclusive options: dimension a
 * drawn selection only from outside, or from outside and inside. The preselected option comes from
 * a static field that remembers the last confirmed answer for the rest of the process. Confirming
 * writes ApenasExternas, updates that field and closes with a true result.
 */
using System.Windows;
using System.Windows.Controls;

namespace TorvoVik.Ui
{
    /// <summary>
    /// Escolhe o conjunto de cotas antes de o usuário desenhar a seleção.
    /// </summary>
    public class JanelaCotarSelecao : JanelaMelvevex
    {
        /// <summary>
        /// Stays false unless the dialog is confirmed with the first option checked.
        /// </summary>
        public bool ApenasExternas { get; private set; }

        private readonly RadioButton _externas;

        public JanelaCotarSelecao()
        {
            Title = "Cota por Seleção";
            Width = 470;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;

            // Both buttons take their state from the static remembered choice, which starts as
            // true, so exactly one starts checked and "outside only" is preselected the first
            // time.
            _externas = Opcao("Apenas por fora", "A cadeia das paredes e a dimensão total, do lado de fora da seleção. Fica mais limpo.", _ultimaApenasExternas);
            var comInternas = Opcao("Por fora e por dentro", "Além das de fora, o vão livre dos ambientes entre as paredes selecionadas.", !_ultimaApenasExternas);

            var confirmar = Botao("Selecionar paredes", true);
            confirmar.Click += (_, _) =>
            {
                // Only confirming updates the remembered choice; cancelling keeps the earlier one.
                ApenasExternas = _externas.IsChecked == true;
                _ultimaApenasExternas = ApenasExternas;
                DialogResult = true;
            };
            var cancelar = Botao("Cancelar", false);
            cancelar.IsCancel = true;

            var conteudo = new StackPanel();
            conteudo.Children.Add(Texto("O que cotar na seleção?", "Titulo", new Thickness(0, 0, 0, 16)));
            conteudo.Children.Add(_externas);
            conteudo.Children.Add(comInternas);
            conteudo.Children.Add(Texto(
                "Depois de confirmar, arraste um retângulo sobre as paredes. As cotas saem sozinhas"
                + " e a ferramenta continua ativa para a próxima seleção. Esc sai.", "Secundario", new Thickness(0, 4, 0, 0)));

            MontarConteudo(conteudo, Linha(HorizontalAlignment.Right, new Thickness(0, 16, 0, 0), confirmar, cancelar));
        }

        /// <summary>
        /// The shared GroupName makes the two options exclude each other.
        /// </summary>
        private RadioButton Opcao(string titulo, string descricao, bool marcada) => new()
        {
            GroupName = "internas",
            Content = Descrito(titulo, descricao),
            Margin = new Thickness(0, 0, 0, 12),
            IsChecked = marcada,
        };

        // Última escolha, guardada só em memória.
        private static bool _ultimaApenasExternas = true;
    }
}
