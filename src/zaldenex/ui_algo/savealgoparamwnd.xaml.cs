/*
 * Saves a parameter string as a named template file for one algo type and registers that name with
 * AlgoTemplete. The file is placed under the application base directory followed by algo, then a
 * folder named after the type's numeric value, then the name. For example, type 3 and name abc end
 * in algo\3\abc.
 */
namespace zaldenex.ui_algo
{
    using VellaTro.dll;
    using VellaTro.tdcore.algo;
    using VellaTro.utility;

    using MahApps.Metro.Controls;

    using System.IO;
    using System.Windows;


    public partial class SaveParamWnd : MetroWindow
    {
        private static string _rootDir = System.AppDomain.CurrentDomain.BaseDirectory + "algo";

        private AlgoType m_algoType;
        private string m_param;

        public SaveParamWnd(AlgoType algoType,string param)
        {
            m_algoType = algoType;
            m_param = param;

            InitializeComponent();
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// Returns the trimmed name, or null when it is empty (the box is then focused) or already
        /// used for this type.
        /// </summary>
        private string getName()
        {
            string name = ParamName.Text;
            name = name.Trim();

            if(name.Length==0)
            {
                ParamName.Focus();
                return null;
            }

            if (AlgoTemplete.Current.Exists(m_algoType, name))
            {
                return null;
            }

            return name;
        }
        private void Button_Submit(object sender, RoutedEventArgs e)
        {
            try
            {
                string name = getName();
                if( name ==null)
                {
                    // One message covers both cases that getName rejects.
                    Helper.showErrorMsg(string.Format("请输有效的名称(不能为空或重名)!"));
                    return;
                }

                string path = string.Format("{0}\\{1}", _rootDir, (int)m_algoType);
                // Creating a directory that already exists does nothing, so only the first save of
                // a type actually creates it.
                Directory.CreateDirectory(path);

                using (StreamWriter writer = File.CreateText(string.Format("{0}\\{1}", path, name)))
                {
                    writer.Write(m_param);
                    writer.Flush();
                    writer.Close();
                }

                // The name is registered only after the write succeeds; a failed write goes to the
                // catch and leaves the template list unchanged.
                AlgoTemplete.Current.Add(m_algoType, name);
                this.Close();
            }
            catch (System.Exception ex)
            {
                Helper.showErrorMsg( string.Format( "输入错误,{0}", ex.Message));
            }
        }

        private void Button_Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
