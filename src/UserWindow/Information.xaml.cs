/*
 * A message window; type PRINT shows the print-finished text, and any other type keeps Message's
 * initial text.
 */
using System.Windows;

namespace EvreLor.UserWindow
{
    /// <summary>
    /// Information.xaml 的交互逻辑：提示信息
    /// </summary>
    public partial class Information : Window
    {
        /// <summary>打印完成</summary>
        public const int PRINT = 1;

        public Information(int type)
        {
            InitializeComponent();
            if (type == PRINT)
            {
                Message.Text = "打印完成！";
            }
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
