/*
 * The start-up dialog, where each button ends the window with its own closeType. The caller then
 * reads ChosedFilePath for a .pq template or JsonContent for an imported JSON template.
 */
using Microsoft.Win32;
using System.IO;
using System.Windows;

namespace EvreLor.UserWindow
{
    /// <summary>
    /// ChoseFilewin.xaml 的交互逻辑：开始时选择打开模板、新建标签或导入 JSON 模板
    /// </summary>
    public partial class ChoseFilewin : Window
    {
        /// <summary>程序目录，模板默认放在其中的 FileResource/MyModel</summary>
        public string DefaultPath;
        /// <summary>1 打开模板文件, 2 新建标签, 3 导入 JSON 模板</summary>
        public int closeType = 0;
        public string ChosedFilePath;
        public string JsonContent;

        public ChoseFilewin()
        {
            InitializeComponent();
        }

        private string ChooseFile(string filter)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = filter;
            // DefaultPath is joined directly to the folder name, so it is expected to end with a
            // separator.
            ofd.InitialDirectory = Path.GetFullPath(DefaultPath + "FileResource/MyModel");
            // A cancelled file dialog gives null, and the callers then keep this window open.
            return ofd.ShowDialog(this) == true ? ofd.FileName : null;
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            ChosedFilePath = ChooseFile("DrawTools Files(*.pq)|*.pq");
            if (ChosedFilePath != null)
            {
                this.Close();
                this.closeType = 1;
            }
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            this.closeType = 2;
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            string path = ChooseFile("JSON 模板|*.json");
            if (path != null)
            {
                // The JSON file is read here, so the caller gets only its text, not its path.
                JsonContent = File.ReadAllText(path);
                this.Close();
                this.closeType = 3;
            }
        }
    }
}
