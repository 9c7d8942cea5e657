/*
 * Handles part of the main window's design canvas: it turns an element a quarter-turn together
 * with its frame, moves the selection and runs clipboard shortcuts from the keyboard, sends padded
 * text to a printer matched by name, and brings a data grid forward when its current cell changes.
 * Each element is paired with its on-canvas frame through dashRectangles, keyed by the element's
 * hash code, and every move or turn updates both so the frame stays over its element.
 * chosedElments holds the current selection, and isCtrPress (mirrored on MC_Scroll) decides
 * between shortcuts and arrow moves. nowZindex only grows, so each grid raised lies above the one
 * raised before it. printerName must be set from the printer list before the print routine runs.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using EvreLor.IUserControl;
using EvreLor.utils;
using QRCoder;
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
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
        //Window打开后加载文件
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // ContentRendered is raised after the window's content has been drawn, so the open
            // handler runs only once the window is on screen. It gets a new RoutedEventArgs
            // because this event carries only EventArgs.
            OpenFile_Click(sender, new RoutedEventArgs());
        }

        //右转90度
        private void ElementRightRotate(UIElement item)
        {
            // Turns item a quarter-turn and keeps its frame fitted. The frame found here picks the
            // branch, and the branches are tested in order: a Rectangle shape with a
            // DashRectangle, any other DashRectangle, a DashLine, then an ExcelRectangle. An item
            // with no entry leaves dashRectangle null and matches none of them. It then takes the
            // last branch, which turns only the item's own RenderTransform.
            UserControl dashRectangle;
            dashRectangles.TryGetValue(item.GetHashCode(),out dashRectangle);
            //矩形、椭圆旋转
            if (item is Rectangle rectangle && dashRectangle is DashRectangle)
            {
                // A rectangle turned by a quarter is the same rectangle with Width and Height
                // exchanged about its centre. Shape and frame are turned so, and keep the same axes
                // for every resize handle.
                foreach (FrameworkElement turned in new FrameworkElement[] { rectangle, dashRectangle })
                {
                    // Example: Width 100, Height 40, Left 10, Top 20 gives Left 40 and Top -10,
                    // then Width 40 and Height 100. The centre stays at (60, 40).
                    turned.SetValue(Canvas.LeftProperty, (double)turned.GetValue(Canvas.LeftProperty) + (turned.Width - turned.Height) / 2);
                    turned.SetValue(Canvas.TopProperty, (double)turned.GetValue(Canvas.TopProperty) + (turned.Height - turned.Width) / 2);
                    double width = turned.Width;
                    turned.Width = turned.Height;
                    turned.Height = width;
                }
                // The corner radii are exchanged as well, so a rounded corner keeps its shape
                // along the turned axes.
                double radiusX = rectangle.RadiusX;
                rectangle.RadiusX = rectangle.RadiusY;
                rectangle.RadiusY = radiusX;
            }
            //裁剪框旋转
            else if ((dashRectangle is DashRectangle))
            {
                // The transforms live in a TransformGroup whose child 0 is the RotateTransform and
                // child 1 the ScaleTransform. The group built below keeps that order, and the
                // casts here rely on it.
                TransformGroup transformGroup = item.RenderTransform as TransformGroup;
                ScaleTransform scaleTransform;
                RotateTransform rotateTransform;
                if (transformGroup != null)
                {
                    scaleTransform = transformGroup.Children[1] as ScaleTransform;
                    rotateTransform = transformGroup.Children[0] as RotateTransform;
                    rotateTransform.SetValue(RotateTransform.AngleProperty, (double)rotateTransform.GetValue(RotateTransform.AngleProperty) + 90);
                    // ScaleX and ScaleY are exchanged because the scale is applied after the
                    // rotation. With the swap, the new transform equals the old appearance turned
                    // by another 90 degrees. If a ScaleX of -1 stayed in place, the mirror would
                    // remain on the screen's horizontal axis instead of turning with the element.
                    var scaleX = (double)scaleTransform.GetValue(ScaleTransform.ScaleXProperty);
                    scaleTransform.SetValue(ScaleTransform.ScaleXProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleYProperty));
                    scaleTransform.SetValue(ScaleTransform.ScaleYProperty, scaleX);
                    // The pivot is reset on every turn to the centre of the element's Width and
                    // Height, so the element turns in place.
                    rotateTransform.CenterX = (double)item.GetValue(FrameworkElement.WidthProperty) / 2;
                    rotateTransform.CenterY = (double)item.GetValue(FrameworkElement.HeightProperty) / 2;
                }
                else
                {
                    // On the first turn a fresh group starts at angle 0 and scale 1, 1. After the
                    // steps below it holds a 90 degree rotation and an unchanged scale.
                    transformGroup = new TransformGroup();
                    scaleTransform = new ScaleTransform();
                    rotateTransform = new RotateTransform();
                    rotateTransform.SetValue(RotateTransform.AngleProperty, (double)rotateTransform.GetValue(RotateTransform.AngleProperty) + 90);
                    var scaleX = (double)scaleTransform.GetValue(ScaleTransform.ScaleXProperty);
                    scaleTransform.SetValue(ScaleTransform.ScaleXProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleYProperty));
                    scaleTransform.SetValue(ScaleTransform.ScaleYProperty, scaleX);
                    rotateTransform.CenterX = (double)item.GetValue(FrameworkElement.WidthProperty) / 2;
                    rotateTransform.CenterY = (double)item.GetValue(FrameworkElement.HeightProperty) / 2;
                    transformGroup.Children.Add(rotateTransform);
                    transformGroup.Children.Add(scaleTransform);
               
                }
                // A new group has to be assigned here. An existing group is the same object and
                // has already been changed in place.
                item.RenderTransform = transformGroup;

                // Only the frame's size and position change; the element keeps its Width and
                // Height because its RenderTransform does the turning.
                var tmp = dashRectangle.Width;
                dashRectangle.Width = dashRectangle.Height;
                dashRectangle.Height = tmp;

                // After 90 degrees are added, any multiple of 90 gives 90 or 0 modulo 180 (Abs
                // covers negative angles), and both cases move the frame the same way. Left grows
                // and Top shrinks by half the old width minus half the new width. Example: a 100
                // by 40 frame at Left 10, Top 20 becomes 40 by 100 at Left 40, Top -10, with its
                // centre still at (60, 40). An angle that is not a multiple of 90 leaves the frame
                // where it was.
                if (Math.Abs((double)rotateTransform.GetValue(RotateTransform.AngleProperty) % 180) == 90)
                {
                    dashRectangle.SetValue(Canvas.LeftProperty, (double)dashRectangle.GetValue(Canvas.LeftProperty) + (double)tmp / 2 - (double)dashRectangle.Width / 2);
                    dashRectangle.SetValue(Canvas.TopProperty, (double)dashRectangle.GetValue(Canvas.TopProperty) - (double)tmp / 2 + (double)dashRectangle.Width / 2);
                }
                else if (Math.Abs((double)rotateTransform.GetValue(RotateTransform.AngleProperty) % 180) == 0)
                {
                    dashRectangle.SetValue(Canvas.LeftProperty, (double)dashRectangle.GetValue(Canvas.LeftProperty) + (double)tmp / 2 - (double)dashRectangle.Width / 2);
                    dashRectangle.SetValue(Canvas.TopProperty, (double)dashRectangle.GetValue(Canvas.TopProperty) - (double)tmp / 2 + (double)dashRectangle.Width / 2);
                }
            }
            //直线旋转
            else if (dashRectangle is DashLine)
            {
                // deltaX and deltaY are half the spans, taken with opposite signs so that midX and
                // midY land on the segment's midpoint. The new endpoints are the midpoint plus and
                // minus the exchanged half-spans, which turns the segment a quarter about its
                // midpoint and keeps its length. Example: (0,0)-(10,0) gives deltaX -5, deltaY 0,
                // midpoint (5,0), and new endpoints (5,5) and (5,-5).
                double deltaX = ((double)item.GetValue(Line.X1Property) - (double)item.GetValue(Line.X2Property)) / 2;
                double deltaY = ((double)item.GetValue(Line.Y2Property) - (double)item.GetValue(Line.Y1Property)) / 2;
                double midX = (double)item.GetValue(Line.X1Property) - deltaX;
                double midY = (double)item.GetValue(Line.Y1Property) + deltaY;
                double tmpY = -deltaY;
                double tmpX = deltaX;
                item.SetValue(Line.X1Property, midX + tmpY);
                item.SetValue(Line.Y1Property, midY - tmpX);
                item.SetValue(Line.X2Property, midX - tmpY);
                item.SetValue(Line.Y2Property, midY + tmpX);

                // A DashLine frame keeps its own endpoints, so it is given the same four values to
                // stay on the line.
                DashLine _dashLine = (DashLine)dashRectangle;
                _dashLine.X1 = midX + tmpY;
                _dashLine.Y1 = midY - tmpX;
                _dashLine.X2 = midX - tmpY;
                _dashLine.Y2 = midY + tmpX;
            }
            //Excel旋转
            else if ((dashRectangle is ExcelRectangle))
            {
                // Same transform steps as the DashRectangle branch, except that the pivot comes
                // from RenderSize. RenderSize is the size produced by layout, so it holds a number
                // even where Width or Height is left to layout.
                TransformGroup transformGroup = item.RenderTransform as TransformGroup;
                ScaleTransform scaleTransform;
                RotateTransform rotateTransform;
                if (transformGroup != null)
                {
                    scaleTransform = transformGroup.Children[1] as ScaleTransform;
                    rotateTransform = transformGroup.Children[0] as RotateTransform;

                    rotateTransform.SetValue(RotateTransform.AngleProperty, (double)rotateTransform.GetValue(RotateTransform.AngleProperty) + 90);
                    var scaleX = (double)scaleTransform.GetValue(ScaleTransform.ScaleXProperty);
                    scaleTransform.SetValue(ScaleTransform.ScaleXProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleYProperty));
                    scaleTransform.SetValue(ScaleTransform.ScaleYProperty, scaleX);

                    rotateTransform.CenterX = item.RenderSize.Width / 2;
                    rotateTransform.CenterY = item.RenderSize.Height / 2;
                }
                else
                {
                    transformGroup = new TransformGroup();
                    scaleTransform = new ScaleTransform();
                    rotateTransform = new RotateTransform();

                    rotateTransform.SetValue(RotateTransform.AngleProperty, (double)rotateTransform.GetValue(RotateTransform.AngleProperty) + 90);
                    var scaleX = (double)scaleTransform.GetValue(ScaleTransform.ScaleXProperty);
                    scaleTransform.SetValue(ScaleTransform.ScaleXProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleYProperty));
                    scaleTransform.SetValue(ScaleTransform.ScaleYProperty, scaleX);
                    rotateTransform.CenterX = item.RenderSize.Width / 2;
                    rotateTransform.CenterY = item.RenderSize.Height / 2;

                    transformGroup.Children.Add(rotateTransform);
                    transformGroup.Children.Add(scaleTransform);
                }
                item.RenderTransform = transformGroup;

                // The frame is swapped and re-centred exactly as in the DashRectangle branch.
                var tmp = dashRectangle.Width;
                dashRectangle.Width = dashRectangle.Height;
                dashRectangle.Height = tmp;

                if (Math.Abs((double)rotateTransform.GetValue(RotateTransform.AngleProperty) % 180) == 90)
                {
                    dashRectangle.SetValue(Canvas.LeftProperty, (double)dashRectangle.GetValue(Canvas.LeftProperty) + (double)tmp / 2 - (double)dashRectangle.Width / 2);
                    dashRectangle.SetValue(Canvas.TopProperty, (double)dashRectangle.GetValue(Canvas.TopProperty) - (double)tmp / 2 + (double)dashRectangle.Width / 2);
                }
                else if (Math.Abs((double)rotateTransform.GetValue(RotateTransform.AngleProperty) % 180) == 0)
                {
                    dashRectangle.SetValue(Canvas.LeftProperty, (double)dashRectangle.GetValue(Canvas.LeftProperty) + (double)tmp / 2 - (double)dashRectangle.Width / 2);
                    dashRectangle.SetValue(Canvas.TopProperty, (double)dashRectangle.GetValue(Canvas.TopProperty) - (double)tmp / 2 + (double)dashRectangle.Width / 2);
                }
            }
            //整打印纸旋转
            else
            {
                // Covers any item without a frame of a known type. Only the item's RenderTransform
                // changes, and no frame is moved or resized.
                TransformGroup transformGroup = item.RenderTransform as TransformGroup;
                if (transformGroup != null)
                {
                    ScaleTransform scaleTransform = transformGroup.Children[1] as ScaleTransform;
                    RotateTransform rotateTransform = transformGroup.Children[0] as RotateTransform;
                    rotateTransform.SetValue(RotateTransform.AngleProperty, (double)rotateTransform.GetValue(RotateTransform.AngleProperty) + 90);
                    var scaleX = (double)scaleTransform.GetValue(ScaleTransform.ScaleXProperty);
                    scaleTransform.SetValue(ScaleTransform.ScaleXProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleYProperty));
                    scaleTransform.SetValue(ScaleTransform.ScaleYProperty, scaleX);
                    // An existing group is re-pivoted on main_canvas's Width and Height, while a
                    // new group below takes the item's own Width and Height.
                    rotateTransform.CenterX = main_canvas.Width / 2;
                    rotateTransform.CenterY = main_canvas.Height / 2;
                }
                else
                {
                    transformGroup = new TransformGroup();
                    ScaleTransform scaleTransform = new ScaleTransform();
                    RotateTransform rotateTransform = new RotateTransform();
                    rotateTransform.SetValue(RotateTransform.AngleProperty, (double)rotateTransform.GetValue(RotateTransform.AngleProperty) + 90);
                    var scaleX = (double)scaleTransform.GetValue(ScaleTransform.ScaleXProperty);
                    scaleTransform.SetValue(ScaleTransform.ScaleXProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleYProperty));
                    scaleTransform.SetValue(ScaleTransform.ScaleYProperty, scaleX);
                    rotateTransform.CenterX = (double)item.GetValue(FrameworkElement.WidthProperty) / 2;
                    rotateTransform.CenterY = (double)item.GetValue(FrameworkElement.HeightProperty) / 2;
                    transformGroup.Children.Add(rotateTransform);
                    transformGroup.Children.Add(scaleTransform);
                    // Only a new group needs assigning; an existing group was changed in place.
                    item.RenderTransform = transformGroup;
                }

            }
        }

        /// <summary>
        /// Stores the chosen entry as printerName. An item that is not a string leaves printerName
        /// null.
        /// </summary>
        private void PrinterList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            printerName = (sender as ComboBox).SelectedItem as string;
        }

        /// <summary>
        /// Writes rfidProperty.inText to a printer chosen by matching printerName against fixed key
        /// fragments. Fragments are tried in the order below, and the first one found in the name
        /// selects the entry in OpratePrinter.printer. A name containing either U313 or 3883 uses
        /// the U313 entry. If no fragment matches, or the entry is empty, nothing is written.
        /// printerName must not be null here, because Contains is called on it.
        /// </summary>
        private void EvreLor(){
           
            OpratePrinter.EnumPrinter();
            string printerPath = null;
            if (printerName.Contains("2663"))
            {
                printerPath = (string)OpratePrinter.printer["2663"];
            }
            else if (printerName.Contains("U213"))
            {
                printerPath = (string)OpratePrinter.printer["U213"];
            }
            else if (printerName.ToString().Contains("N221"))
            {
                printerPath = (string)OpratePrinter.printer["N221"];
            }
            else if (printerName.ToString().Contains("P216"))
            {
                printerPath = (string)OpratePrinter.printer["P216"];
            }
            else if (printerName.ToString().Contains("U313") || printerName.ToString().Contains("3883"))
            {
                printerPath = (string)OpratePrinter.printer["U313"];
            }
            if(!string.IsNullOrEmpty(printerPath))
            {
                string outText = rfidProperty.inText;
                Debug.WriteLine("w" + outText);
                // Text shorter than 24 characters is padded with trailing zeros to exactly 24, and
                // longer text is sent unchanged. The loop bound reads inText, which does not grow,
                // so the loop runs 24 minus the original length times: "ABC" gains 21 zeros.
                if (rfidProperty.inText.Length < 24)
                {
                    for (int i = 0; i < 24 - rfidProperty.inText.Length; i++)
                    {
                        outText += "0";
                    }
                }
                OpratePrinter.WriteFile(printerPath, outText); 
            }
        }

        private void AboutUs_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start opens a fixed web address through the shell's default handler.
            System.Diagnostics.Process.Start("http://www.vendor-site.example");
        }



        /// <summary>
        /// Keyboard handling for the design area: Ctrl with C, V, X or D runs copy, paste, cut or
        /// delete. A bare arrow key moves every chosen element and its frame by one unit.
        /// </summary>
        private void MC_Scroll_Grid_KeyDown(object sender, KeyEventArgs e)
        {
            Debug.WriteLine("down"+e.Key);
            // Left Ctrl sets a flag, shared with the scroll control, until its release or until the
            // window is active again (OnActivated). Shortcuts fire only while it is set, and arrow
            // nudges only while it is clear.
            if (e.Key == Key.LeftCtrl)
            {
                // Only Left Ctrl sets the flag; Right Ctrl is not checked.
                MC_Scroll.isCtrPress = true;
                isCtrPress = true;
            }
            // The chain is tested in order, so at most one action runs per key press.
            if (isCtrPress && e.Key == Key.C)
            {
                Copy_Click(sender, e);
            }
            else if (isCtrPress && e.Key == Key.V)
            {
                Paste_Click(sender, e);
            }
            else if (isCtrPress && e.Key == Key.X)
            {
                Cut_Click(sender, e);
            }
            else if (isCtrPress && e.Key == Key.D)
            {
                Delete_Click(sender, e);
            }
            else if (!isCtrPress && e.Key == Key.Left)
            {
                UserControl dashRectangle;

                // Element and frame move by the same step so the frame stays aligned. Each chosen
                // element is expected to have an entry in dashRectangles, because its frame is
                // used without a null check.
                foreach (var element in chosedElments)
                {
                    dashRectangles.TryGetValue(element.GetHashCode(), out dashRectangle);

                    element.SetValue(Canvas.LeftProperty, (double)element.GetValue(Canvas.LeftProperty) - 1);
                    dashRectangle.SetValue(Canvas.LeftProperty, (double)dashRectangle.GetValue(Canvas.LeftProperty) - 1);

                }
            }
            else if (!isCtrPress && e.Key == Key.Right)
            {
                foreach (var element in chosedElments)
                {
                    UserControl dashRectangle;
                  dashRectangles.TryGetValue(element.GetHashCode(), out dashRectangle);

                    element.SetValue(Canvas.LeftProperty, (double)element.GetValue(Canvas.LeftProperty) + 1);
                    dashRectangle.SetValue(Canvas.LeftProperty, (double)dashRectangle.GetValue(Canvas.LeftProperty) + 1);

                }
            }
            else if (!isCtrPress && e.Key == Key.Up)
            {
                // Up and Down change Canvas.Top in the same way; a smaller Top is higher on the
                // canvas.
                UserControl dashRectangle;
                foreach (var element in chosedElments)
                {
                    dashRectangles.TryGetValue(element.GetHashCode(), out dashRectangle);

                    element.SetValue(Canvas.TopProperty, (double)element.GetValue(Canvas.TopProperty) - 1);
                    dashRectangle.SetValue(Canvas.TopProperty, (double)dashRectangle.GetValue(Canvas.TopProperty) - 1);

                }
            }
            else if (!isCtrPress && e.Key == Key.Down)
            {
                UserControl dashRectangle;
                foreach (var element in chosedElments)
                {
                    dashRectangles.TryGetValue(element.GetHashCode(), out dashRectangle);

                    element.SetValue(Canvas.TopProperty, (double)element.GetValue(Canvas.TopProperty) + 1);
                    dashRectangle.SetValue(Canvas.TopProperty, (double)dashRectangle.GetValue(Canvas.TopProperty) + 1);
                }
            }
            // An arrow has done its work here, as a nudge or with Ctrl as a record step, so it is
            // handled and WPF does not move the focus out of the design area with it; any other key
            // keeps routing to other handlers.
            e.Handled = e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down;
        }

        private void Dg_CurrentCellChanged(object sender, EventArgs e)
        {
            // sender is used as an IDataGrid without a null check, so this handler expects to be
            // attached only to such grids.
            var dg = sender as IDataGrid;

            // The grid takes the focus and the Ctrl flag is cleared on both holders. Later keys
            // are then not read as Ctrl shortcuts until Left Ctrl is pressed again.
            dg.Focus();
            MC_Scroll.isCtrPress = false;
            isCtrPress = false;
            UserControl frame;
            dashRectangles.TryGetValue(dg.GetHashCode(), out frame);
            // nowZindex only grows, so the grid and its frame get a value above every element
            // raised before them; both receive the same value.
            nowZindex += 1;
            Panel.SetZIndex(dg, nowZindex);
            Panel.SetZIndex(frame, nowZindex);
            //隐藏其余的辅助框
            foreach (UIElement item in chosedElments)
            {
                // Grid frames are ExcelRectangle and are hidden with their own hide method; every
                // other frame is set to Visibility.Hidden.
                UserControl dashRectangle;
                dashRectangles.TryGetValue(item.GetHashCode(), out dashRectangle);

                if (item is IDataGrid)
                {
                    ExcelRectangle excelRectangle = dashRectangle as ExcelRectangle;
                    excelRectangle.hide();
                }
                else
                {
                    dashRectangle.Visibility = Visibility.Hidden;
                }
            }
            // The selection is cleared only after the loop that iterates it; afterwards it holds
            // just this grid.
            chosedElments.Clear();
            chosedElments.Add(dg);

            // Both click points take the pointer position relative to main_canvas, so whatever
            // reads them next starts from the pointer's place at this cell change.
            leftClickPoint = Mouse.GetPosition(main_canvas);
            canvasLeftClickPoint = Mouse.GetPosition(main_canvas);
        }

        private void Dg_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            Debug.WriteLine("进入单元格编辑");
            // Starting an edit records the same two pointer positions as a cell change, relative
            // to main_canvas.
            leftClickPoint = Mouse.GetPosition(main_canvas);
            canvasLeftClickPoint = Mouse.GetPosition(main_canvas);
        }
    }
}
