/*
 * A progress window for a print run on another thread: that thread writes index and total, and a
 * DispatcherTimer copies them into the text and bar every 200 ms on the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace EvreLor.UserWindow
{
    /// <summary>
    /// CancelWin.xaml 的交互逻辑：打印进度（打印线程写 index、total），可取消
    /// </summary>
    public partial class CancelWin : Window
    {
        /// <summary>1 用户取消了打印（取消按钮或关闭窗口）；打印线程打印完时置 0 再关闭窗口</summary>
        public int closeType = 1;
        public int index;
        public int total;
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };

        public CancelWin()
        {
            InitializeComponent();
            timer.Tick += (sender, e) =>
            {
                // Nothing is drawn until the print thread sets total, which also keeps Bar.Maximum
                // above zero.
                if (total > 0)
                {
                    Progress.Text = "正在打印 " + index + " / " + total;
                    Bar.Maximum = total;
                    Bar.Value = index;
                }
            };
            timer.Start();
            Closed += (sender, e) => timer.Stop();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
