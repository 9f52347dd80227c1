/*
 * Edits five on/off confirmation settings held in ConfirmParam.Current, each shown as a Yes/No
 * radio pair. Loaded copies the stored flags into the pairs, Ok writes the Yes states back and
 * calls Save, and No closes without touching the settings.
 */
using System.Windows;
using VellaTro.configure;
using VellaTro.tdcore;
using System.Windows.Controls;

namespace zaldenex
{
    public partial class ConfirmWnd
    {
        public ConfirmWnd()
        {
            this.InitializeComponent();

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Loaded += ConfirmWnd_Loaded;
        }

        private void ConfirmWnd_Loaded(object sender, RoutedEventArgs e)
        {
            this.SetFieldValue(this.OrderSubmitYes, this.OrderSubmitNo, ConfirmType.ORDER_SUBMIT);
            this.SetFieldValue(this.CloseALLYes, this.CloseALLNo, ConfirmType.POSITION_CLOSE);
            this.SetFieldValue(this.AlgoCloseALLYes, this.AlgoCloseALLNo, ConfirmType.ALGO_CLOSE_ALL);
            this.SetFieldValue(this.AlgoCloseProfitYes, this.AlgoCloseProfitNo, ConfirmType.ALGO_CLOSE_PROFIT);
            this.SetFieldValue(this.SoundYes, this.SoundNo, ConfirmType.SOUND_CONFIRM);
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked.Value expects a non-null state, which SetFieldValue provides by assigning
            // a plain bool to both buttons on load; only the Yes buttons are read, so the No
            // buttons carry no separate value.
            ConfirmParam.Current.SetParam(ConfirmType.ORDER_SUBMIT, this.OrderSubmitYes.IsChecked.Value);
            ConfirmParam.Current.SetParam(ConfirmType.POSITION_CLOSE, this.CloseALLYes.IsChecked.Value);
            ConfirmParam.Current.SetParam(ConfirmType.ALGO_CLOSE_ALL, this.AlgoCloseALLYes.IsChecked.Value);
            ConfirmParam.Current.SetParam(ConfirmType.ALGO_CLOSE_PROFIT, this.AlgoCloseProfitYes.IsChecked.Value);
            ConfirmParam.Current.SetParam(ConfirmType.SOUND_CONFIRM, this.SoundYes.IsChecked.Value);
            ConfirmParam.Current.Save();
            this.Close();
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Puts the pair in opposite states; for example, a stored true checks Yes and clears No.
        /// </summary>
        private void SetFieldValue(RadioButton yesBtn, RadioButton noBtn, ConfirmType ct)
        {
            var flag = ConfirmParam.Current.GetParam(ct);
            yesBtn.IsChecked = flag;
            noBtn.IsChecked = !flag;
        }
    }
}
