using System.Collections.Generic;
using System.Windows;

namespace EvreLor.ViewModel
{
    /// <summary>
    /// 升级窗口的视图模型：记录由它管理的窗口，窗口关闭时移除
    /// </summary>
    public class MainWindowViewModel
    {
        private readonly List<Window> windows = new List<Window>();

        public void RegisterWindow(Window window)
        {
            windows.Add(window);
            window.Closed += (sender, e) => windows.Remove(window);
        }
    }
}
