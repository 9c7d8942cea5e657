/*
 * Draws a dashed gray line over a straight-line element, with a round handle at each end, and
 * takes no mouse input. Setting any endpoint or calling changeBorder with the canvas zoom ends in
 * Redraw, which centres each handle on its endpoint at the current unit size. Line shapes carry no
 * lock, print, note or dash flags, so these live on this frame, and MainWindow.IsPrinted reads the
 * print flag from here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EvreLor
{
    /// <summary>
    /// 直线的选择框：与直线重合的虚线和两端的控制点。
    /// X1..Y2 是相对于自身 Canvas.Left/Top 的端点，设置后重画；type 1 的直线保持水平或垂直。
    /// 同时保存直线的锁定、打印、说明与虚线属性。
    /// </summary>
    public class DashLine : UserControl
    {
        private const double HandleSize = 8;
        public int type;
        public bool isLock;
        public bool isPrint = true;
        public bool isDash;
        public string instruction = "";
        private readonly Line line = new Line();
        private readonly Ellipse start = new Ellipse();
        private readonly Ellipse end = new Ellipse();
        private readonly Canvas canvas = new Canvas();
        private double unit = 1;
        /// <summary>最近一次 changeBorder 的缩放</summary>
        internal double zoom;

        public DashLine()
        {
            // Hit testing is off so clicks reach the line and canvas underneath;
            // MainWindow.ElementAt finds lines through the line's own IsMouseOver.
            IsHitTestVisible = false;
            line.Stroke = Brushes.Gray;
            line.StrokeDashArray = new DoubleCollection { 4, 2 };
            canvas.Children.Add(line);
            foreach (Ellipse handle in new[] { start, end })
            {
                handle.Fill = Brushes.White;
                handle.Stroke = Brushes.Gray;
                canvas.Children.Add(handle);
            }
            Content = canvas;
            // Zoom 2 gives unit 1, the base size, until PlaceElement passes the real zoom.
            changeBorder(2);
        }

        /// <summary>
        /// Each setter writes through to the dashed line and then redraws, so the handle follows
        /// the endpoint at once.
        /// </summary>
        public double X1 { get { return line.X1; } set { line.X1 = value; Redraw(); } }
        public double Y1 { get { return line.Y1; } set { line.Y1 = value; Redraw(); } }
        public double X2 { get { return line.X2; } set { line.X2 = value; Redraw(); } }
        public double Y2 { get { return line.Y2; } set { line.Y2 = value; Redraw(); } }

        /// <summary>
        /// 画布缩放为 zoom 时，虚线与控制点在屏幕上保持同样大小
        /// </summary>
        public void changeBorder(double zoom)
        {
            this.zoom = zoom;
            unit = FrameHandles.Unit(zoom);
            line.StrokeThickness = unit;
            Redraw();
        }

        private void Redraw()
        {
            double size = HandleSize * unit;
            Place(start, line.X1, line.Y1, size);
            Place(end, line.X2, line.Y2, size);
        }

        private void Place(Ellipse handle, double x, double y, double size)
        {
            handle.Width = handle.Height = size;
            handle.StrokeThickness = unit;
            // Offsetting by half the size centres the handle: at unit 1 a handle is 8 wide, so an
            // endpoint at (10, 20) puts its top-left corner at (6, 16).
            Canvas.SetLeft(handle, x - size / 2);
            Canvas.SetTop(handle, y - size / 2);
        }
    }
}
