/*
 * Shows this machine's code and lets the user paste or enter a license string, previewing its rule
 * count and expiry before saving. CreateLicenseBuilder decrypts a license with a public key read
 * from resources and deserializes it into a LicenseBuilder. Both the preview and Submit_Click use
 * it. LoadFile fills the box from the stored license file. Submit_Click writes the text to that
 * file only after the license validates against the machine code.
 */
using VellaTro.utility;
using System;
using System.IO;
using System.Windows;
using MahApps.Metro.Controls;
using zaldenex.core;

namespace zaldenex.gdlocal
{
    /// <summary>
    /// RegistryCodeWnd.xaml 的交互逻辑
    /// </summary>
    public partial class RegistryCodeWnd : MetroWindow 
    {
        public RegistryCodeWnd()
        {
            InitializeComponent();
            // The paste handler is attached on Loaded, once the text box is part of the loaded
            // window.
            this.Loaded += RegistryCodeWnd_Loaded;
            MaCode.Text = Helper.GetMachineCode();
        }
        private void RegistryCodeWnd_Loaded(object sender, RoutedEventArgs e)
        {
            DataObject.AddPastingHandler(RegCodeText, TextBoxPlus_PastingEvent);
        }

        /// <summary>
        /// Not called by the constructor. An empty license file leaves the preview fields as they
        /// are.
        /// </summary>
        public void LoadFile() {
            RegCodeText.Text= ConfigFile.ReadFileContent(ConfigFile.GetLicenseFilePath());
            if (RegCodeText.Text.Length > 0) {
                ParseLicence(RegCodeText.Text.Trim());
            }
        }

        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string publicKey = UITools.GetResourceFile("pub.key");
                LicenseBuilder licence = CreateLicenseBuilder(RegCodeText.Text.Trim());
                // A license that cannot be decrypted or parsed gives null from
                // CreateLicenseBuilder. This call then throws, and the catch reports a wrong code.
                if (!licence.IsVaild(MaCode.Text, "1.0.0.1"))
                {
                    Helper.showErrorMsg($"注册码过期，请联系技术人员重新申请!");
                }
                else {
                    // The trimmed text overwrites the license file that LoadFile reads back.
                    using (StreamWriter sw = new StreamWriter(ConfigFile.GetLicenseFilePath())) {
                        sw.Write(RegCodeText.Text.Trim());
                    }
                    Helper.showMsg($"注册成功！");
                    this.Close();
                }
               
            }
            catch (Exception) {
                Helper.showErrorMsg($"注册码错误，请联系技术人员重新申请!");
            }
           
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #region 验证注册码
        private void TextBoxPlus_PastingEvent(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                // The pasted text itself is parsed, because the text box has not yet been updated
                // when this event fires.
                string licence = (string)e.DataObject.GetData(typeof(String));
                ParseLicence(licence);
            }
        }

        private void ParseLicence(string licence)
        {
            if (licence.Length == 0) {
                RuleCountText.Text = "--";
                ExpireText.Text = "--";
                ExpireDayText.Text = "0";
                return;
            }
            LicenseBuilder licenseBuilder = CreateLicenseBuilder(licence);
            // An unparsable license leaves the previous preview values in place.
            if (licenseBuilder != null)
            {
                RuleCountText.Text = licenseBuilder.GdCount.ToString();
                // One is added so that the expiry day itself counts. For example, GetLeaveDay of 0
                // shows 1, and -3 gives -2, which is shown as 0.
                Int32 exDay = licenseBuilder.GetLeaveDay() + 1;
                ExpireText.Text = licenseBuilder.Expire.ToShortDateString();
                ExpireDayText.Text = exDay > 0 ? exDay.ToString() : "0";
            }
        }
        private LicenseBuilder CreateLicenseBuilder(string licence)
        {
            try
            {
                string publicKey = UITools.GetResourceFile("pub.key");
                LicenseBuilder licenseBuilder = JsonTools.JsonDeserialize<LicenseBuilder>(CryptoBuilder.DecryptByPublicKey(licence, publicKey));
                return licenseBuilder;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion
    }
}
