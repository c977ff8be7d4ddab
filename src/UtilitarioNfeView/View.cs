/*
 * Drives a WPF form where the user picks a note kind (Nfe, Nfce or purchase) and an action, then
 * passes the typed number or key, date and protocol to CorrigirNfe. The constructor connects to
 * the database before the controls are built. Checking a radio button only enables the inputs its
 * action needs. The boolean fields are re-read from the controls at click time, and Tipo and
 * TipoNotaDeSaida turn them into the strings CorrigirNfe expects. Verificar shows the found note's
 * other identifier. Confirma runs the chosen action, reports the outcome in a message box, then
 * resets and clears the form.
 */
namespace UtilitarioNfeView
{
    public partial class View
    {
        /// <summary>
        /// These nine fields are a snapshot of the form's choices. BtnConfirma_Click refreshes all
        /// of them before dispatching, and Tipo and TipoNotaDeSaida read them.
        /// </summary>
        private bool _nfe;
        private bool _nfce;
        private bool _corrigir;
        private bool _adicionarStatus;
        private bool _outros;
        private bool _baixarEstoque;
        private bool _gerarFinanceiro;
        private bool _aumentarEstoque;
        private bool _notaDeCompra;

        public View(string ip)
        {
            // This runs before InitializeComponent, so the ip reaches the database layer before
            // any control exists to raise an event.
            Metodos.CorrigirNfe.IniciarConexao(ip);
            InitializeComponent();
        }

        private void RbxNfe_OnChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Nfe and Nfce unlock the same three actions; the note kind only matters later,
            // through TipoNotaDeSaida.
            _nfe = RbxNfe.IsChecked ?? false;
            RbxCorrigir.IsEnabled = true;
            RbxAdicionarStatus.IsEnabled = true;
            RbxOutros.IsEnabled = true;
        }

        private void RbxNfce_OnChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            RbxCorrigir.IsEnabled = true;
            RbxAdicionarStatus.IsEnabled = true;
            RbxOutros.IsEnabled = true;
        }

        private void RbxNotaDeCompra_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // A purchase note only supports the stock increase, so just Corrigir and Confirma are
            // unlocked here. RbxCorrigir_OnChecked then enables the number box and the stock box.
            _notaDeCompra = RbxNotaDeCompra.IsChecked ?? false;
            RbxCorrigir.IsEnabled = true;
            BtnConfirma.IsEnabled = true;
        }

        private void RbxCorrigir_OnChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            _notaDeCompra = RbxNotaDeCompra.IsChecked ?? false;

            // A purchase note needs only its number and the stock-increase box. Sale notes get the
            // common inputs plus the stock-decrease and financial boxes.
            if (_notaDeCompra)
            {
                TxtNumero.IsEnabled = true;
                CbxAumentarEstoque.IsEnabled = true;
            }
            else
            {
                AtivarCampos();
                AtivarCamposEspecificosCorrigir();
            }
        }

        private void LimparCampos()
        {
            TxtNumero.Text = "";
            TxtChaveDeAcesso.Text = "";
            TxtDataHora.Text = "";
            TxtProtocolo.Text = "";
        }

        private void AtivarCampos()
        {
            TxtNumero.IsEnabled = true;
            TxtDataHora.IsEnabled = true;
            TxtProtocolo.IsEnabled = true;
            BtnConfirma.IsEnabled = true;
            BtnVerificar.IsEnabled = true;
            // The status position list belongs only to AdicionarStatus, so it is hidden for
            // Corrigir and Outros.
            CbxStatus.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void AtivarCamposEspecificosCorrigir()
        {
            CbxBaixarEstoque.IsEnabled = true;
            CbxGerarFinanceiro.IsEnabled = true;
        }

        /// <summary>
        /// Date stays disabled here because AdicionarStatus takes none. The status list's
        /// SelectedIndex becomes the position it writes.
        /// </summary>
        private void AtivarCamposEspecificosStatus()
        {
            TxtNumero.IsEnabled = true;
            TxtProtocolo.IsEnabled = true;

            BtnConfirma.IsEnabled = true;
            BtnVerificar.IsEnabled = true;

            CbxStatus.Visibility = System.Windows.Visibility.Visible;
            CbxAumentarEstoque.IsEnabled = true;
        }

        /// <summary>
        /// Returns the form to its starting state: the key box is hidden, the inputs and action
        /// choices are disabled, and each radio and check box handled here is unchecked, so the
        /// next operation starts by choosing a note kind again.
        /// </summary>
        public void DesativarCampo()
        {
            TxtChaveDeAcesso.Visibility = System.Windows.Visibility.Collapsed;
            TxtNumero.IsEnabled = false;
            TxtDataHora.IsEnabled = false;
            TxtProtocolo.IsEnabled = false;
            BtnConfirma.IsEnabled = false;
            BtnVerificar.IsEnabled = false;
            RbxCorrigir.IsChecked = false;
            RbxAdicionarStatus.IsChecked = false;
            RbxOutros.IsChecked = false;
            CbxBaixarEstoque.IsChecked = false;
            CbxGerarFinanceiro.IsChecked = false;
            RbxCorrigir.IsEnabled = false;
            RbxAdicionarStatus.IsEnabled = false;
            RbxOutros.IsEnabled = false;

            RbxNfe.IsChecked = false;
            RbxNfce.IsChecked = false;

            CbxStatus.Visibility = System.Windows.Visibility.Collapsed;
            CbxAumentarEstoque.IsChecked = false;
            RbxNotaDeCompra.IsChecked = false;
        }

        private void RbxAdicionarStatus_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            AtivarCamposEspecificosStatus();
        }

        private void RbxOutros_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            AtivarCampos();
        }

        private void BtnVerificar_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The note kind is read here because TipoNotaDeSaida depends on _nfe.
                _nfe = RbxNfe.IsChecked ?? false;
                _nfce = RbxNfce.IsChecked ?? false;

                // For a 44-character key the box shows the note's number, otherwise its access
                // key, so the user can confirm the match. A lookup with no row or a database error
                // is shown as a message by the catch.
                TxtChaveDeAcesso.Text = Metodos.CorrigirNfe.VerificarNumeroChave(TxtNumero.Text, TipoNotaDeSaida());
                TxtChaveDeAcesso.Visibility = System.Windows.Visibility.Visible;
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void BtnConfirma_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // All nine fields are re-read from the controls, so dispatch never depends on which
            // Checked handlers fired.
            _nfe = RbxNfe.IsChecked ?? false;
            _nfce = RbxNfce.IsChecked ?? false;
            _corrigir = RbxCorrigir.IsChecked ?? false;
            _outros = RbxOutros.IsChecked ?? false;
            _adicionarStatus = RbxAdicionarStatus.IsChecked ?? false;
            _notaDeCompra = RbxNotaDeCompra.IsChecked ?? false;
            _baixarEstoque = CbxBaixarEstoque.IsChecked ?? false;
            _gerarFinanceiro = CbxGerarFinanceiro.IsChecked ?? false;
            _aumentarEstoque = CbxAumentarEstoque.IsChecked ?? false;

            try
            {
                // Purchase notes bypass Tipo and run only when Aumentar Estoque is checked;
                // otherwise a reminder is shown and nothing is written.
                if (_notaDeCompra)
                {
                    if (_aumentarEstoque)
                    {
                        Metodos.CorrigirNfe.CorrigirNotaCompra(TxtNumero.Text);
                        System.Windows.MessageBox.Show("Procedimento concluido com sucesso!");
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Marque a opção Aumentar Estoque");
                    }
                }
                else
                {
                    if (Tipo() == "Corrigir")
                    {
                        // Corrigir requires both the date and the protocol. Throwing here jumps to
                        // the catch, which shows the text and skips the success message.
                        if (TxtDataHora.Text == "")
                        {
                            throw new System.Exception("Data de Efetivação não foi informada.");
                        }
                        if (TxtProtocolo.Text == "")
                        {
                            throw new System.Exception("Protocolo não foi informado.");
                        }

                        // Convert.ToDateTime parses with the current culture, so an unreadable
                        // date throws into the same catch.
                        Metodos.CorrigirNfe.Corrigir(TxtNumero.Text, System.Convert.ToDateTime(TxtDataHora.Text), TxtProtocolo.Text, Tipo(), TipoNotaDeSaida(), _baixarEstoque, _gerarFinanceiro);
                    }
                    else if (Tipo() == "Outros")
                    {
                        // TxtChaveDeAcesso supplies the replacement number or key. After Verificar
                        // it holds the note's own other identifier unless the user edits it.
                        Metodos.CorrigirNfe.Outros(TxtNumero.Text, TipoNotaDeSaida(), TxtDataHora.Text, TxtProtocolo.Text, TxtChaveDeAcesso.Text);
                    }
                    else
                    {
                        // SelectedIndex is -1 when no status is chosen, and it is passed on
                        // unchanged as the position.
                        Metodos.CorrigirNfe.AdicionarStatus(TxtNumero.Text, TxtProtocolo.Text, TipoNotaDeSaida(),
                            CbxStatus.SelectedIndex, _aumentarEstoque);
                    }

                    System.Windows.MessageBox.Show("Procedimento concluido com sucesso!");
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            // This runs after success and after a caught error alike, so a failed attempt also
            // clears the inputs and unchecks every choice.
            DesativarCampo();
            LimparCampos();
        }

        private string Tipo()
        {
            // Corrigir takes precedence over Outros. When neither is checked, the result is
            // AdicionarStatus.
            return _corrigir ? "Corrigir" : (_outros ? "Outros" : "AdicionarStatus");
        }

        private string TipoNotaDeSaida()
        {
            // Anything but Nfe, including Nfce or no choice at all, maps to the consumer sale
            // type.
            return _nfe ? "NotaFiscalDeVenda" : "NotaFiscalDeVendaConsumidorFinal";
        }

        /// <summary>
        /// This keeps the field in step with the box; BtnConfirma_Click reads the box again before
        /// use.
        /// </summary>
        private void CbxBaixarEstoque_OnChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            _baixarEstoque = CbxBaixarEstoque.IsChecked ?? false;
        }

        private void CbxGerarFinanceiro_OnChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            _gerarFinanceiro = CbxGerarFinanceiro.IsChecked ?? false;
        }

        private void CbxAumentarEstoque_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            _aumentarEstoque = CbxAumentarEstoque.IsChecked ?? false;
        }
    }
}
