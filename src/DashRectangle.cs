/*
 * Provides the dashed selection frame for rectangle-like elements and, through FrameHandles, the
 * zoom-dependent sizing shared with the other frames. The frame is a Grid whose first child is the
 * dashed border. The handles are ellipses pinned to edges and corners by alignment.
 * FrameHandles.Resize then sets their size and stroke, plus a negative margin so each handle
 * straddles the border. Rectangle and ellipse elements also keep their lock, print, fill and dash
 * flags here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EvreLor
{
    /// <summary>
    /// 元素的选择框：虚线边框与调整大小的控制点。
    /// Type 0 有八个控制点；Type 1（二维码，保持长宽比）只有右下角一个。
    /// 同时保存矩形、椭圆元素自身的锁定、打印、说明、填充与虚线属性。
    /// </summary>
    public class DashRectangle : UserControl
    {
        private const double HandleSize = 8;
        public int Type;
        public bool isLock;
        public bool isPrint = true;
        public string instruction = "";
        public bool isFull;
        public bool isDash;
        public bool isEllipse;
        private readonly Rectangle border = new Rectangle();
        private readonly Grid grid = new Grid();
        /// <summary>最近一次 changeBorder 的缩放</summary>
        internal double zoom;

        public DashRectangle() : this(0)
        {
        }

        public DashRectangle(int Type)
        {
            this.Type = Type;
            IsHitTestVisible = false;
            border.Stroke = Brushes.Gray;
            border.StrokeDashArray = new DoubleCollection { 4, 2 };
            grid.Children.Add(border);
            // Type 0 walks the three-by-three alignment grid and skips the centre-centre pair,
            // giving four corner and four edge-midpoint handles; any other Type gets only the
            // bottom-right one.
            if (Type == 0)
            {
                foreach (HorizontalAlignment h in new[] { HorizontalAlignment.Left, HorizontalAlignment.Center, HorizontalAlignment.Right })
                {
                    foreach (VerticalAlignment v in new[] { VerticalAlignment.Top, VerticalAlignment.Center, VerticalAlignment.Bottom })
                    {
                        if (h != HorizontalAlignment.Center || v != VerticalAlignment.Center)
                        {
                            grid.Children.Add(Handle(h, v));
                        }
                    }
                }
            }
            else
            {
                grid.Children.Add(Handle(HorizontalAlignment.Right, VerticalAlignment.Bottom));
            }
            Content = grid;
            // Zoom 2 gives unit 1, the base size, until PlaceElement passes the real zoom.
            changeBorder(2);
        }

        private static Ellipse Handle(HorizontalAlignment h, VerticalAlignment v)
        {
            return new Ellipse { Fill = Brushes.White, Stroke = Brushes.Gray, HorizontalAlignment = h, VerticalAlignment = v };
        }

        /// <summary>
        /// 画布缩放为 zoom 时，边框与控制点在屏幕上保持同样大小
        /// </summary>
        public void changeBorder(double zoom)
        {
            this.zoom = zoom;
            FrameHandles.Resize(grid, border, HandleSize, zoom);
        }
    }

    /// <summary>
    /// 选择框的边框与控制点：画布的缩放为 zoom / 2，按它的倒数设置线宽与控制点大小
    /// </summary>
    internal static class FrameHandles
    {
        /// <summary>
        /// Turns canvas zoom into drawing units: zoom 2 gives 1, zoom 4 gives 0.5 and zoom 1 gives
        /// 2, so lines and handles keep one size on screen.
        /// </summary>
        public static double Unit(double zoom)
        {
            return 2 / zoom;
        }

        public static void Resize(Panel panel, Shape border, double handleSize, double zoom)
        {
            double unit = Unit(zoom);
            border.StrokeThickness = unit;
            foreach (UIElement child in panel.Children)
            {
                // Only ellipses are handles; the border is a Rectangle and keeps its size. A
                // margin of minus half the handle size centres each handle on its edge: size 8 at
                // unit 1 gives margin -4, so a top-left handle spans -4 to 4 around the corner.
                if (child is Ellipse handle)
                {
                    handle.Width = handle.Height = handleSize * unit;
                    handle.StrokeThickness = unit;
                    handle.Margin = new Thickness(-handleSize * unit / 2);
                }
            }
        }
    }
}
