/*
 * Selection frame shown over a table: a dashed border and a single top-right handle, sized with
 * the canvas zoom through FrameHandles like the other frames.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EvreLor.IUserControl
{
    /// <summary>
    /// 表格的选择框：边框与右上角调整行列大小的控制点
    /// </summary>
    public class ExcelRectangle : UserControl
    {
        /// <summary>
        /// Twice the handle size of the other frames; at unit 1 this handle is 16 wide with a
        /// margin of -8.
        /// </summary>
        private const double HandleSize = 16;
        private readonly Rectangle border = new Rectangle();
        private readonly Grid grid = new Grid();
        /// <summary>最近一次 changeBorder 的缩放</summary>
        internal double zoom;

        public ExcelRectangle()
        {
            IsHitTestVisible = false;
            border.Stroke = Brushes.Gray;
            border.StrokeDashArray = new DoubleCollection { 4, 2 };
            grid.Children.Add(border);
            grid.Children.Add(new Ellipse { Fill = Brushes.White, Stroke = Brushes.Gray, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top });
            Content = grid;
            changeBorder(2);
        }

        /// <summary>
        /// 隐藏选择框
        /// </summary>
        public void hide()
        {
            // Hidden keeps the frame's layout size, unlike Collapsed; ClearSelection uses this for
            // table frames.
            Visibility = Visibility.Hidden;
        }

        public void changeBorder(double zoom)
        {
            this.zoom = zoom;
            FrameHandles.Resize(grid, border, HandleSize, zoom);
        }
    }
}
