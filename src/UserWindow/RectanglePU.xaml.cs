/*
 * Edits a dashed-rectangle element in a dialog. Window_Loaded shows the inner Rectangle's stroke
 * width and corner radii and the DashRectangle's size, position and flags in display units.
 * Confirm_Click writes them back divided by MainWindow.lengthScale. When the shape carries a
 * rotate-and-scale TransformGroup, Confirm_Click folds a rotation that is a multiple of 90 degrees
 * into the width and height and resets the transforms. shape and rectangle must both be set, with
 * rectangle a DashRectangle, before the window is shown.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Diagnostics;
using EvreLor.IUserControl;

namespace EvreLor.UserWindow
{
    /// <summary>
    /// RectanglePU.xaml 的交互逻辑
    /// </summary>
    public partial class RectanglePU : Window
    {
        /// <summary>
        /// Inner Rectangle of the element; it receives the stroke, radius, fill and dash settings
        /// and the same position and size as rectangle.
        /// </summary>
        public Rectangle shape = null;
        public UserControl rectangle = null;
        /// <summary>
        /// Set to 1 by Confirm_Click only; Cancel and the close button leave it at 0.
        /// </summary>
        public int closeType;
        public RectanglePU()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // An `as` cast: any other UserControl gives null, and the first dashRectangle access
            // then throws.
            DashRectangle dashRectangle = this.rectangle as DashRectangle;
            // Canvas units times lengthScale give display units; for example, stroke 1.5 with
            // lengthScale 2 shows "3". Appending "" turns the number into text.
            this.LineWidth.Text = (shape.StrokeThickness * MainWindow.lengthScale) + "";
            this.RadiusX.Text = (shape.RadiusX * MainWindow.lengthScale) + "";
            this.RadiusY.Text = (shape.RadiusY * MainWindow.lengthScale) + "";
            this.ControlWidth.Text = (dashRectangle.Width * MainWindow.lengthScale) + "";
            this.ControlHeight.Text = (dashRectangle.Height * MainWindow.lengthScale) + "";
            this.IsFill.IsChecked = dashRectangle.isFull;
            this.CanvaLeft.Text = ((double)dashRectangle.GetValue(Canvas.LeftProperty) * MainWindow.lengthScale) + "";
            this.CanvaTop.Text = ((double)dashRectangle.GetValue(Canvas.TopProperty) * MainWindow.lengthScale) + "";
            this.IsLock.IsChecked = dashRectangle.isLock;
            this.IsPrint.IsChecked = dashRectangle.isPrint;
            this.IsDash.IsChecked = dashRectangle.isDash;
            this.instruction.Text = dashRectangle.instruction;
        }
        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // Empty or malformed numbers keep the dialog open, before anything is changed.
            if (!NumberBoxes.Parse(CanvaLeft, CanvaTop, ControlWidth, ControlHeight, RadiusX, RadiusY, LineWidth))
            {
                return;
            }
            // A hard cast, so a rectangle that is not a DashRectangle throws here, before any of
            // its properties change.
            DashRectangle dashRectangle = (DashRectangle)rectangle;
            dashRectangle.instruction = instruction.Text;
            dashRectangle.isLock = IsLock.IsChecked.Value;
            dashRectangle.isPrint = IsPrint.IsChecked.Value;
            dashRectangle.isDash = (bool)IsDash.IsChecked;
            double left, top, width, height;
            double radiusX; double radiusY;
            double lineWidth;
            // Empty text or text the key filter still lets through, such as "1..2", was turned
            // away by the guard at the top.
            left = double.Parse(this.CanvaLeft.Text) / MainWindow.lengthScale;
            // Divides by lengthScale to get canvas units; for example, 40 with lengthScale 2
            // becomes 20.
            top = double.Parse(this.CanvaTop.Text) / MainWindow.lengthScale;
            width = double.Parse(this.ControlWidth.Text) / MainWindow.lengthScale;
            height = double.Parse(this.ControlHeight.Text) / MainWindow.lengthScale;
            radiusX = double.Parse(this.RadiusX.Text) / MainWindow.lengthScale;
            radiusY = double.Parse(this.RadiusY.Text) / MainWindow.lengthScale;
            lineWidth = double.Parse(this.LineWidth.Text) / MainWindow.lengthScale;

            double oldRectangleLeft = (double)dashRectangle.GetValue(Canvas.LeftProperty);
            double oldRectangleTop = (double)dashRectangle.GetValue(Canvas.TopProperty);


            double offsetX = (width - this.shape.Width) / 2;
            double offsetY = (height - this.shape.Height) / 2;

            // 获取shape的变换组
            TransformGroup group = this.shape.RenderTransform as TransformGroup;

            // 改变线宽度
            shape.StrokeThickness = lineWidth;
            // 改变角度
            shape.RadiusX = radiusX;
            shape.RadiusY = radiusY;
            // Writes the current dash pattern to the debug output before it is replaced below.
            Debug.WriteLine(shape.StrokeDashArray);
            // 改变线虚实
            if (this.IsFill.IsChecked == true)
            {
                // Filled rectangles are solid black; unfilled ones get a transparent brush rather
                // than no fill.
                dashRectangle.isFull = true;
                shape.Fill = Brushes.Black;
            }
            else
            {
                dashRectangle.isFull = false;
                shape.Fill = Brushes.Transparent;
            }
            // Dash lengths are multiples of StrokeThickness, so at thickness 2 the pattern 5, 2,
            // 1, 2 draws a 10 dash, a 4 gap, a 2 dot and a 4 gap.
            if (this.IsDash.IsChecked == true)
            {
                shape.StrokeDashArray = new DoubleCollection
                {
                    5.0,
                    2.0,
                    1.0,
                    2.0,
                };
            }
            else
            {
                shape.StrokeDashArray = null;
            }
            // The rest of the handler still runs after Close, so the position and size below are
            // applied as the window closes.
            this.Close();
            this.closeType = 1;
            // 对线的变换进行操作
            if (group != null)
            {
                // 使变换组居中
                ScaleTransform scaleTransfrom = group.Children[1] as ScaleTransform;
                // The group is read as rotation at index 0 and scale at index 1; both are
                // recentred on the rendered size, and their angle and scale are written back
                // unchanged.
                RotateTransform rotaTransform = group.Children[0] as RotateTransform;
                rotaTransform.CenterX = this.shape.RenderSize.Width / 2;
                rotaTransform.CenterY = this.shape.RenderSize.Height / 2;
                scaleTransfrom.CenterX = this.shape.RenderSize.Width / 2;
                scaleTransfrom.CenterY = this.shape.RenderSize.Height / 2;

                rotaTransform.SetValue(RotateTransform.AngleProperty, (double)rotaTransform.GetValue(RotateTransform.AngleProperty));
                scaleTransfrom.SetValue(ScaleTransform.ScaleXProperty, (double)scaleTransfrom.GetValue(ScaleTransform.ScaleXProperty));
                scaleTransfrom.SetValue(ScaleTransform.ScaleYProperty, (double)scaleTransfrom.GetValue(ScaleTransform.ScaleYProperty));

            }
            shape.RenderTransform = group;
            // 如果线存在变换效果
            if (group != null)
            {
                ScaleTransform scaleTransfrom = group.Children[1] as ScaleTransform;
                RotateTransform rotaTransform = group.Children[0] as RotateTransform;

                // The angle is truncated to int, and C# % keeps the sign of the left operand, so
                // quarter turns come out as 90, 270, -90 or -270; for example, 630 gives 270 and
                // -450 gives -90. A quarter turn swaps the entered sizes: width 40 and height 10
                // make both the element and the shape 10 wide and 40 tall. Each matched case then
                // resets the angle to 0 and the scale to 1.
                if ((int)rotaTransform.Angle % 360 == -90 || (int)rotaTransform.Angle % 360 == 270)
                {
                    shape.SetValue(Canvas.LeftProperty, left);
                    shape.SetValue(Canvas.TopProperty, top);

                    dashRectangle.Width = height;
                    dashRectangle.Height = width;
                    dashRectangle.SetValue(Canvas.LeftProperty, left);
                    dashRectangle.SetValue(Canvas.TopProperty, top);

                    shape.Width = height;
                    shape.Height = width;
                    rotaTransform.Angle = 0;
                    scaleTransfrom.ScaleX = 1;
                    scaleTransfrom.ScaleY = 1;

                }
                else if ((int)rotaTransform.Angle % 360 == -180 || (int)rotaTransform.Angle % 360 == 180)
                {
                    // A half turn keeps the entered width and height.
                    shape.SetValue(Canvas.LeftProperty, left);
                    shape.SetValue(Canvas.TopProperty, top);

                    dashRectangle.Width = width;
                    dashRectangle.Height = height;
                    dashRectangle.SetValue(Canvas.LeftProperty, left);
                    dashRectangle.SetValue(Canvas.TopProperty, top);

                    shape.Width = width;
                    shape.Height = height;
                    rotaTransform.Angle = 0;
                    scaleTransfrom.ScaleX = 1;
                    scaleTransfrom.ScaleY = 1;
                }
                else if ((int)rotaTransform.Angle % 360 == -270 || (int)rotaTransform.Angle % 360 == 90)
                {
                    // Same swap as the 270 case, for the opposite quarter turn.
                    shape.SetValue(Canvas.LeftProperty, left);
                    shape.SetValue(Canvas.TopProperty, top);

                    dashRectangle.Width = height;
                    dashRectangle.Height = width;
                    dashRectangle.SetValue(Canvas.LeftProperty, left);
                    dashRectangle.SetValue(Canvas.TopProperty, top);

                    shape.Width = height;
                    shape.Height = width;
                    rotaTransform.Angle = 0;
                    scaleTransfrom.ScaleX = 1;
                    scaleTransfrom.ScaleY = 1;
                }
                else if ((int)rotaTransform.Angle % 360 == 0)
                {
                    // A whole turn keeps the entered sizes. An angle matching no case, such as 45,
                    // leaves the position, size and transforms as they were, though stroke,
                    // radius, fill and dash are already applied.
                    shape.SetValue(Canvas.LeftProperty, left);
                    shape.SetValue(Canvas.TopProperty, top);

                    dashRectangle.Width = width;
                    dashRectangle.Height = height;
                    dashRectangle.SetValue(Canvas.LeftProperty, left);
                    dashRectangle.SetValue(Canvas.TopProperty, top);

                    shape.Width = width;
                    shape.Height = height;
                    rotaTransform.Angle = 0;
                    scaleTransfrom.ScaleX = 1;
                    scaleTransfrom.ScaleY = 1;
                }
            }
            else
            {
                // Without a transform group the values are applied directly, with no swap.
                shape.SetValue(Canvas.LeftProperty, left);
                shape.SetValue(Canvas.TopProperty, top);

                dashRectangle.Width = width;
                dashRectangle.Height = height;
                dashRectangle.SetValue(Canvas.LeftProperty, left);
                dashRectangle.SetValue(Canvas.TopProperty, top);

                shape.Width = width;
                shape.Height = height;
            }
        }
        /// <summary>
        /// 点击返回主面板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 帮助说明
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Help_Click(object sender, RoutedEventArgs e)
        {
        }
        // 仅能输入数字
        private void Num_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Limits the number boxes to digits. Any key pressed with Shift held is suppressed.
            // Apart from the two digit rows, Delete, Backspace, Tab, Enter and the keypad decimal
            // point, every key is marked handled. That blocks the main-row period, minus and the
            // arrow keys too.
            bool isShiftDown = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;

            if (isShiftDown)
            {
                e.Handled = true;
                return;
            }
            if (
                (e.Key >= Key.D0 && e.Key <= Key.D9)
                || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                || (e.Key == Key.Delete || e.Key == Key.Back || e.Key == Key.Tab || e.Key == Key.Enter || e.Key == Key.Decimal)
                )
            {

            }
            else
            {
                e.Handled = true;
            }
        }
    }
}
