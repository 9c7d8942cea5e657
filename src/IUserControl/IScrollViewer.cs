/*
 * Swallows mouse-wheel scrolling while isCtrPress is set, so a Ctrl+wheel zoom does not also
 * scroll the view.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace EvreLor.IUserControl
{
    /// <summary>
    /// 设计区的滚动视图：按住 Ctrl 时滚轮只缩放画布（由主窗口处理），不滚动
    /// </summary>
    public class IScrollViewer : ScrollViewer
    {
        public System.Windows.Window parentWindow;
        public bool isCtrPress;

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (!isCtrPress)
            {
                base.OnMouseWheel(e);
            }
        }
    }
}
