/*
 * Steps the editing canvas's zoom level up or down, rescales elements inside it, and picks the
 * placement tool the editor cursor shows. The zoom buttons and the mouse wheel each round
 * zoom_scale to the next step: 0.5 per step at 1 and above, 0.1 per step below 1. Each step writes
 * half of zoom_scale into the ScaleTransform at index 1 of main_canvas's TransformGroup. It then
 * rebuilds both ruler tick bars, writes the percentage into wz_scale and calls ChangeBoder.
 * Zoomin_Child and Zoomout_Child walk a visual tree and resize widths, heights, canvas positions
 * and font sizes by one 0.5 step. The tool handlers set current_cursor and show the matching entry
 * of cursors on edit_zoom.
 */
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EvreLor
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Raises zoom_scale by one step, only while it lies in [0.1, 10); at 10 or above, or below
        /// 0.1, the click does nothing.
        /// </summary>
        private void Zoomin_Click(object sender, RoutedEventArgs e)
        {
            // Half-step range: the value is rounded down to a multiple of 0.5 and then raised by
            // 0.5, so 1.0 becomes 1.5, an off-grid 1.3 also becomes 1.5, and 9.5 becomes the 10
            // ceiling.
            if (zoom_scale < 10 && zoom_scale >= 1)
            {
                // Converting to decimal rounds the double to 15 significant digits before
                // dividing, so leftover binary drift from earlier steps does not drop the step
                // count by one; the int cast then truncates the positive quotient, which acts as a
                // floor.
                int temp = (int)Decimal.Divide((decimal)zoom_scale, (decimal)0.5);
                zoom_scale = 0.5 * temp + 0.5;
                // Index 1 of main_canvas's TransformGroup must be a ScaleTransform; if
                // RenderTransform is not a TransformGroup, the as-cast yields null and the next
                // line throws a NullReferenceException.
                var transgroup = main_canvas.RenderTransform as TransformGroup;
                var scaletransform = transgroup.Children[1] as ScaleTransform;
                // The rendered scale is half of zoom_scale: a zoom_scale of 1.5 draws the canvas
                // at 0.75 while the label reads 150%.
                scaletransform.ScaleX = zoom_scale / 2;
                scaletransform.ScaleY = zoom_scale / 2;
                // The scale is centred on the middle of the canvas's laid-out size, so the canvas
                // grows and shrinks about its centre rather than its top-left corner.
                scaletransform.CenterX = main_canvas.RenderSize.Width / 2;
                scaletransform.CenterY = main_canvas.RenderSize.Height / 2;
                // The tick spacing follows the rendered scale divided by lengthScale; for example,
                // zoom_scale 2 with lengthScale 0.5 gives 1 / 0.5 * 2 / 2 = 2.
                double division_num = 1 / lengthScale * zoom_scale / 2;

                // A new tick bar is built on every step, and the axis host is cleared first so
                // that it holds only the current ruler.
                XTickBar x_tick_bar = new XTickBar();
                x_tick_bar.TickFrequency = division_num;
                // The ruler is told the canvas width at the rendered scale, so its ticks span what
                // is actually drawn.
                x_tick_bar.canvasWidth = this.main_canvas.Width * zoom_scale / 2;
                // The bar takes the host's laid-out size; ActualHeight and ActualWidth stay 0
                // until the host has been arranged at least once.
                x_tick_bar.Height = x_axis.ActualHeight;
                x_tick_bar.Width = x_axis.ActualWidth;
                x_axis.Children.Clear();
                x_axis.Children.Add(x_tick_bar);
                x_tick_bar.InvalidateVisual();
                YTickBar y_tick_bar = new YTickBar();
                y_tick_bar.TickFrequency = division_num;
                y_tick_bar.canvasHight = this.main_canvas.Height * zoom_scale / 2;
                y_tick_bar.Height = y_axis.ActualHeight;
                y_tick_bar.Width = y_axis.ActualWidth;
                y_axis.Children.Clear();
                y_axis.Children.Add(y_tick_bar);
                y_tick_bar.InvalidateVisual();

                // The cast truncates, so the label drops any fraction of a percent: 1.5 shows as
                // "150%".
                wz_scale.Text = ((int)(zoom_scale * 100)).ToString() + "%";
                // Runs last, after zoom_scale and the transform hold their new values.
                ChangeBoder();
            }

            else if (zoom_scale < 1 && zoom_scale >= 0.1)
            {
                // Tenth-step range: the value is rounded down to a multiple of 0.1 and then raised
                // by 0.1, so 0.5 becomes 0.6 and 0.95 becomes 1.0, after which the half-step
                // branch takes over.
                int temp = (int)Decimal.Divide((decimal)zoom_scale, (decimal)0.1);
                zoom_scale = temp * 0.1 + 0.1;
                var transgroup = main_canvas.RenderTransform as TransformGroup;
                var scaletransform = transgroup.Children[1] as ScaleTransform;
                scaletransform.ScaleX = zoom_scale / 2;
                scaletransform.ScaleY = zoom_scale / 2;
                scaletransform.CenterX = main_canvas.RenderSize.Width / 2;
                scaletransform.CenterY = main_canvas.RenderSize.Height / 2;
                double division_num = 1 / lengthScale * zoom_scale / 2;

                XTickBar x_tick_bar = new XTickBar();
                x_tick_bar.TickFrequency = division_num;
                x_tick_bar.canvasWidth = this.main_canvas.Width * zoom_scale / 2;
                x_tick_bar.Height = x_axis.ActualHeight;
                x_tick_bar.Width = x_axis.ActualWidth;
                x_axis.Children.Clear();
                x_axis.Children.Add(x_tick_bar);
                x_tick_bar.InvalidateVisual();
                YTickBar y_tick_bar = new YTickBar();
                y_tick_bar.TickFrequency = division_num;
                y_tick_bar.canvasHight = this.main_canvas.Height * zoom_scale / 2;
                y_tick_bar.Height = y_axis.ActualHeight;
                y_tick_bar.Width = y_axis.ActualWidth;
                y_axis.Children.Clear();
                y_axis.Children.Add(y_tick_bar);
                y_tick_bar.InvalidateVisual();

                wz_scale.Text = ((int)(zoom_scale * 100)).ToString() + "%";
                ChangeBoder();
            }
        }

        /// <summary>
        /// Lowers zoom_scale by one step, only while it is above 0.2; at 0.2 or below, the click
        /// does nothing, so zooming out never reaches the 0.1 that zooming in still accepts.
        /// </summary>
        private void Zoomout_Click(object sender, RoutedEventArgs e)
        {
            if (zoom_scale > 1)
            {
                // Rounds up to a multiple of 0.5 and then subtracts 0.5, so 1.5 becomes 1.0, an
                // off-grid 1.3 also becomes 1.0, and 10 becomes 9.5.
                int temp = (int)Math.Ceiling(Decimal.Divide((decimal)zoom_scale, (decimal)0.5));
                zoom_scale = 0.5 * temp - 0.5;
                var transgroup = main_canvas.RenderTransform as TransformGroup;
                var scaletransform = transgroup.Children[1] as ScaleTransform;
                scaletransform.ScaleX = zoom_scale / 2;
                scaletransform.ScaleY = zoom_scale / 2;
                scaletransform.CenterX = main_canvas.RenderSize.Width / 2;
                scaletransform.CenterY = main_canvas.RenderSize.Height / 2;
                double division_num = 1 / lengthScale * zoom_scale / 2;

                XTickBar x_tick_bar = new XTickBar();
                x_tick_bar.TickFrequency = division_num;
                x_tick_bar.canvasWidth = this.main_canvas.Width * zoom_scale / 2;
                x_tick_bar.Height = x_axis.ActualHeight;
                x_tick_bar.Width = x_axis.ActualWidth;
                x_axis.Children.Clear();
                x_axis.Children.Add(x_tick_bar);
                x_tick_bar.InvalidateVisual();
                YTickBar y_tick_bar = new YTickBar();
                y_tick_bar.TickFrequency = division_num;
                y_tick_bar.canvasHight = this.main_canvas.Height * zoom_scale / 2;
                y_tick_bar.Height = y_axis.ActualHeight;
                y_tick_bar.Width = y_axis.ActualWidth;
                y_axis.Children.Clear();
                y_axis.Children.Add(y_tick_bar);
                y_tick_bar.InvalidateVisual();

                wz_scale.Text = ((int)(zoom_scale * 100)).ToString() + "%";
                ChangeBoder();
            }

            else if (zoom_scale <= 1 && zoom_scale > 0.2)
            {
                // Exactly 1 falls in this branch and goes to 0.9; an off-grid 0.25 rounds up to
                // 0.3 and lands on the 0.2 floor, the same result as 0.3.
                int temp = (int)Math.Ceiling(Decimal.Divide((decimal)zoom_scale, (decimal)0.1));
                zoom_scale = 0.1 * temp - 0.1;
                var transgroup = main_canvas.RenderTransform as TransformGroup;
                var scaletransform = transgroup.Children[1] as ScaleTransform;
                scaletransform.ScaleX = zoom_scale / 2;
                scaletransform.ScaleY = zoom_scale / 2;
                scaletransform.CenterX = main_canvas.RenderSize.Width / 2;
                scaletransform.CenterY = main_canvas.RenderSize.Height / 2;
                double division_num = 1 / lengthScale * zoom_scale / 2;

                XTickBar x_tick_bar = new XTickBar();
                x_tick_bar.TickFrequency = division_num;
                x_tick_bar.canvasWidth = this.main_canvas.Width * zoom_scale / 2;
                x_tick_bar.Height = x_axis.ActualHeight;
                x_tick_bar.Width = x_axis.ActualWidth;
                x_axis.Children.Clear();
                x_axis.Children.Add(x_tick_bar);
                x_tick_bar.InvalidateVisual();
                YTickBar y_tick_bar = new YTickBar();
                y_tick_bar.TickFrequency = division_num;
                y_tick_bar.canvasHight = this.main_canvas.Height * zoom_scale / 2;
                y_tick_bar.Height = y_axis.ActualHeight;
                y_tick_bar.Width = y_axis.ActualWidth;
                y_axis.Children.Clear();
                y_axis.Children.Add(y_tick_bar);
                y_tick_bar.InvalidateVisual();

                wz_scale.Text = ((int)(zoom_scale * 100)).ToString() + "%";
                ChangeBoder();
            }
        }

        /// <summary>
        /// Resizes an element and its visual descendants from the size at zoom_scale to the size at
        /// zoom_scale + 0.5, so zoom_scale must still hold the pre-step value for the whole walk.
        /// </summary>
        public void Zoomin_Child(FrameworkElement parent)
        {
            int count_child = VisualTreeHelper.GetChildrenCount(parent);
            // Buttons, StackPanels and Ellipses return before anything is scaled, so neither they
            // nor anything beneath them in the visual tree is resized.
            if (parent is Button || parent is StackPanel || parent is Ellipse) return;
            // Example: at zoom_scale 1, a width of 100 becomes 100 / 1 * 1.5 = 150; an unset width
            // is NaN and stays NaN.
            parent.Width = parent.Width / zoom_scale * (zoom_scale + 0.5);
            parent.Height = parent.Height / zoom_scale * (zoom_scale + 0.5);
            // Canvas.Left and Canvas.Top default to NaN when unset, and NaN stays NaN through this
            // arithmetic, so elements that are not positioned on a canvas are left alone.
            parent.SetValue(Canvas.LeftProperty, (double)parent.GetValue(Canvas.LeftProperty) / zoom_scale * (zoom_scale + 0.5));
            parent.SetValue(Canvas.TopProperty, (double)parent.GetValue(Canvas.TopProperty) / zoom_scale * (zoom_scale + 0.5));
            // Only TextBlock and ILabel fonts grow with the element; other text-bearing controls
            // keep their font size.
            if (parent is TextBlock)
            {
                TextBlock label_temp = (TextBlock)parent;
                label_temp.FontSize = label_temp.FontSize / zoom_scale * (zoom_scale + 0.5);
            }
            else if (parent is IUserControl.ILabel)
            {
                IUserControl.ILabel label_temp = (IUserControl.ILabel)parent;
                label_temp.FontSize = label_temp.FontSize / zoom_scale * (zoom_scale + 0.5);
            }
            // Children that are not FrameworkElements are skipped, and the walk does not descend
            // through them, so their descendants are not scaled.
            for (int i = 0; i < count_child; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                FrameworkElement test = child as FrameworkElement;
                if (test != null)
                {
                    Zoomin_Child(test);
                }
            }
        }
        /// <summary>
        /// Mirrors Zoomin_Child, shrinking from the size at zoom_scale to the size at zoom_scale -
        /// 0.5; the same element types are skipped.
        /// </summary>
        public void Zoomout_Child(FrameworkElement parent)
        {
            // The factor (zoom_scale - 0.5) / zoom_scale is zero at 0.5 and negative below it,
            // which would collapse or invalidate sizes, so no element is touched at those levels.
            if (zoom_scale <= 0.5) return;
            int count_child = VisualTreeHelper.GetChildrenCount(parent);
            if (parent is Button || parent is StackPanel || parent is Ellipse) return;
            // Example: at zoom_scale 2, a width of 100 becomes 100 / 2 * 1.5 = 75.
            parent.Width = parent.Width / zoom_scale * (zoom_scale - 0.5);
            parent.Height = parent.Height / zoom_scale * (zoom_scale - 0.5);
            parent.SetValue(Canvas.LeftProperty, (double)parent.GetValue(Canvas.LeftProperty) / zoom_scale * (zoom_scale - 0.5));
            parent.SetValue(Canvas.TopProperty, (double)parent.GetValue(Canvas.TopProperty) / zoom_scale * (zoom_scale - 0.5));
            if (parent is TextBlock)
            {
                TextBlock label_temp = (TextBlock)parent;
                label_temp.FontSize = label_temp.FontSize / zoom_scale * (zoom_scale - 0.5);
            }
            else if (parent is IUserControl.ILabel)
            {
                IUserControl.ILabel label_temp = (IUserControl.ILabel)parent;
                label_temp.FontSize = label_temp.FontSize / zoom_scale * (zoom_scale - 0.5);
            }
            for (int i = 0; i < count_child; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                FrameworkElement test = child as FrameworkElement;
                if (test != null)
                {
                    Zoomout_Child(test);
                }
            }
        }

        /// <summary>
        /// Each tool button records its MouseIcon and shows the matching cursor; cursors is indexed
        /// by the enum's integer value, so its entries must follow the enum's order.
        /// </summary>
        private void ArrowB_Click(object sender, RoutedEventArgs e)
        {
            current_cursor = MouseIcon.Default_Mouse;
            edit_zoom.Cursor = cursors[(int)current_cursor];
        }

        private void FontB_Click(object sender, RoutedEventArgs e)
        {
            current_cursor = MouseIcon.Font_Mouse;
            edit_zoom.Cursor = cursors[(int)current_cursor];
        }

        private void QRB_Click(object sender, RoutedEventArgs e)
        {
            current_cursor = MouseIcon.QR_Code;
            edit_zoom.Cursor = cursors[(int)current_cursor];
        }

        private void CodebarB_click(object sender, RoutedEventArgs e)
        {
            current_cursor = MouseIcon.Codabar;
            edit_zoom.Cursor = cursors[(int)current_cursor];
        }

        private void PictureB_Click(object sender, RoutedEventArgs e)
        {
            current_cursor = MouseIcon.Picture;
            edit_zoom.Cursor = cursors[(int)current_cursor];
        }

        private void SLB_Click(object sender, RoutedEventArgs e)
        {
            current_cursor = MouseIcon.line_oblique;
            edit_zoom.Cursor = cursors[(int)current_cursor];
        }

        private void OLB_Click(object sender, RoutedEventArgs e)
        {
            current_cursor = MouseIcon.line_straight;
            edit_zoom.Cursor = cursors[(int)current_cursor];
        }

        private void Ellipse_Click(object sender, RoutedEventArgs e)
        {
            current_cursor = MouseIcon.Eclipse;
            edit_zoom.Cursor = cursors[(int)current_cursor];
        }

        private void Excel_Click(object sender, RoutedEventArgs e)
        {
            current_cursor = MouseIcon.Excel;
            edit_zoom.Cursor = cursors[(int)current_cursor];
        }

        /// <summary>
        /// Each wheel notch moves exactly one step, whatever the size of Delta; the step rules and
        /// limits match the zoom buttons, and a Delta of 0 changes nothing.
        /// </summary>
        private void edit_zoom_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel up in the half-step range of [1, 10): for example, 2.0 becomes 2.5.
            if (e.Delta > 0 && zoom_scale < 10 && zoom_scale >= 1)
            {
                int temp = (int)Decimal.Divide((decimal)zoom_scale, (decimal)0.5);
                zoom_scale = temp * 0.5 + 0.5;
                var transgroup = main_canvas.RenderTransform as TransformGroup;
                var scaletransform = transgroup.Children[1] as ScaleTransform;
                scaletransform.ScaleX = zoom_scale / 2;
                scaletransform.ScaleY = zoom_scale / 2;
                scaletransform.CenterX = main_canvas.RenderSize.Width / 2;
                scaletransform.CenterY = main_canvas.RenderSize.Height / 2;
                double division_num = 1 / lengthScale * zoom_scale / 2;

                XTickBar x_tick_bar = new XTickBar();
                x_tick_bar.TickFrequency = division_num;
                x_tick_bar.canvasWidth = this.main_canvas.Width * zoom_scale / 2;
                x_tick_bar.Height = x_axis.ActualHeight;
                x_tick_bar.Width = x_axis.ActualWidth;
                x_axis.Children.Clear();
                x_axis.Children.Add(x_tick_bar);
                x_tick_bar.InvalidateVisual();
                YTickBar y_tick_bar = new YTickBar();
                y_tick_bar.TickFrequency = division_num;
                y_tick_bar.canvasHight = this.main_canvas.Height * zoom_scale / 2;
                y_tick_bar.Height = y_axis.ActualHeight;
                y_tick_bar.Width = y_axis.ActualWidth;
                y_axis.Children.Clear();
                y_axis.Children.Add(y_tick_bar);
                y_tick_bar.InvalidateVisual();

                wz_scale.Text = ((int)(zoom_scale * 100)).ToString() + "%";
                ChangeBoder();
            }

            else if (e.Delta > 0 && zoom_scale < 1 && zoom_scale >= 0.1)
            {
                int temp = (int)Decimal.Divide((decimal)zoom_scale, (decimal)0.1);
                zoom_scale = temp * 0.1 + 0.1;
                var transgroup = main_canvas.RenderTransform as TransformGroup;
                var scaletransform = transgroup.Children[1] as ScaleTransform;
                scaletransform.ScaleX = zoom_scale / 2;
                scaletransform.ScaleY = zoom_scale / 2;
                scaletransform.CenterX = main_canvas.RenderSize.Width / 2;
                scaletransform.CenterY = main_canvas.RenderSize.Height / 2;
                double division_num = 1 / lengthScale * zoom_scale / 2;

                XTickBar x_tick_bar = new XTickBar();
                x_tick_bar.TickFrequency = division_num;
                x_tick_bar.canvasWidth = this.main_canvas.Width * zoom_scale / 2;
                x_tick_bar.Height = x_axis.ActualHeight;
                x_tick_bar.Width = x_axis.ActualWidth;
                x_axis.Children.Clear();
                x_axis.Children.Add(x_tick_bar);
                x_tick_bar.InvalidateVisual();
                YTickBar y_tick_bar = new YTickBar();
                y_tick_bar.TickFrequency = division_num;
                y_tick_bar.canvasHight = this.main_canvas.Height * zoom_scale / 2;
                y_tick_bar.Height = y_axis.ActualHeight;
                y_tick_bar.Width = y_axis.ActualWidth;
                y_axis.Children.Clear();
                y_axis.Children.Add(y_tick_bar);
                y_tick_bar.InvalidateVisual();

                wz_scale.Text = ((int)(zoom_scale * 100)).ToString() + "%";
                ChangeBoder();
            }

            // This starts a new if chain, but the sign of Delta excludes the wheel-up branches, so
            // at most one of the four branches runs per event.
            if (e.Delta < 0 && zoom_scale > 1)
            {
                int temp = (int)Math.Ceiling(Decimal.Divide((decimal)zoom_scale, (decimal)0.5));
                zoom_scale = 0.5 * temp - 0.5;
                var transgroup = main_canvas.RenderTransform as TransformGroup;
                var scaletransform = transgroup.Children[1] as ScaleTransform;
                scaletransform.ScaleX = zoom_scale / 2;
                scaletransform.ScaleY = zoom_scale / 2;
                scaletransform.CenterX = main_canvas.RenderSize.Width / 2;
                scaletransform.CenterY = main_canvas.RenderSize.Height / 2;
                double division_num = 1 / lengthScale * zoom_scale / 2;

                XTickBar x_tick_bar = new XTickBar();
                x_tick_bar.TickFrequency = division_num;
                x_tick_bar.canvasWidth = this.main_canvas.Width * zoom_scale / 2;
                x_tick_bar.Height = x_axis.ActualHeight;
                x_tick_bar.Width = x_axis.ActualWidth;
                x_axis.Children.Clear();
                x_axis.Children.Add(x_tick_bar);
                x_tick_bar.InvalidateVisual();
                YTickBar y_tick_bar = new YTickBar();
                y_tick_bar.TickFrequency = division_num;
                y_tick_bar.canvasHight = this.main_canvas.Height * zoom_scale / 2;
                y_tick_bar.Height = y_axis.ActualHeight;
                y_tick_bar.Width = y_axis.ActualWidth;
                y_axis.Children.Clear();
                y_axis.Children.Add(y_tick_bar);
                y_tick_bar.InvalidateVisual();

                wz_scale.Text = ((int)(zoom_scale * 100)).ToString() + "%";
                ChangeBoder();
            }

            else if (e.Delta < 0 && zoom_scale <= 1 && zoom_scale > 0.2)
            {
                int temp = (int)Math.Ceiling(Decimal.Divide((decimal)zoom_scale, (decimal)0.1));
                zoom_scale = 0.1 * temp - 0.1;
                var transgroup = main_canvas.RenderTransform as TransformGroup;
                var scaletransform = transgroup.Children[1] as ScaleTransform;
                scaletransform.ScaleX = zoom_scale / 2;
                scaletransform.ScaleY = zoom_scale / 2;
                scaletransform.CenterX = main_canvas.RenderSize.Width / 2;
                scaletransform.CenterY = main_canvas.RenderSize.Height / 2;
                double division_num = 1 / lengthScale * zoom_scale / 2;

                XTickBar x_tick_bar = new XTickBar();
                x_tick_bar.TickFrequency = division_num;
                x_tick_bar.canvasWidth = this.main_canvas.Width * zoom_scale / 2;
                x_tick_bar.Height = x_axis.ActualHeight;
                x_tick_bar.Width = x_axis.ActualWidth;
                x_axis.Children.Clear();
                x_axis.Children.Add(x_tick_bar);
                x_tick_bar.InvalidateVisual();
                YTickBar y_tick_bar = new YTickBar();
                y_tick_bar.TickFrequency = division_num;
                y_tick_bar.canvasHight = this.main_canvas.Height * zoom_scale / 2;
                y_tick_bar.Height = y_axis.ActualHeight;
                y_tick_bar.Width = y_axis.ActualWidth;
                y_axis.Children.Clear();
                y_axis.Children.Add(y_tick_bar);
                y_tick_bar.InvalidateVisual();

                wz_scale.Text = ((int)(zoom_scale * 100)).ToString() + "%";
                ChangeBoder();
            }
        }
    }
}
