/*
 * Handles the designer's arrange commands for canvas items and the record navigation used when
 * items take their data from a table or a serial count. Each chosen element has a companion
 * outline control, found in dashRectangles by the element's hash code, and every centering or
 * layer change moves both so they stay together. The layer handlers never place an item below
 * layer 1 or above nowZindex, and they shift neighbouring items to fill the gap. AllScreen fits
 * the canvas height to the scroll grid and rebuilds both rulers. Data_Click and RFID_Click copy
 * window state into modal dialogs and copy it back only when the dialog reports closeType 1.
 * Data_Click then calls ShowDBButton, which rescans the canvas to choose table or serial
 * navigation and sets the four navigation buttons.
 */
using EvreLor.entity;
using EvreLor.utils;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Ports;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EvreLor
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {


        #region 事件
        /// <summary>
        /// 控件垂直中对齐
        /// </summary>
        private void ToVCenter_Click(object sender, RoutedEventArgs e)
        {
            // Both the element and its companion are positioned, so the outline stays over the
            // item. An element with no entry in dashRectangles is skipped, because neither type
            // test matches null.
            foreach (UIElement element in chosedElments)
            {
                // dashRectangles maps an element's hash code to its outline control, so this
                // lookup works only while the element's GetHashCode stays the same as when it was
                // registered.
                dashRectangles.TryGetValue(element.GetHashCode(), out UserControl ur);
                if (ur is DashRectangle)
                {
                    // Top is half the canvas height minus half the element's own height. For a
                    // 400-high canvas and an 80-high element, Top becomes 160 and the element
                    // spans 160 to 240. The companion uses its own Height, so it is centered on
                    // its own even if its size differs.
                    element.SetValue(Canvas.TopProperty, main_canvas.RenderSize.Height / 2 - (double)element.GetValue(HeightProperty) / 2);
                    ur.SetValue(Canvas.TopProperty, main_canvas.RenderSize.Height / 2 - ur.Height / 2);
                }
                else if (ur is DashLine)
                {
                    // A line's Y1 and Y2 are offsets inside the shape, so Top is chosen to put the
                    // midpoint of Y1..Y2 on the canvas middle. With canvas height 400, Y1 10 and
                    // Y2 50, Top is 200 - 10 - 20 = 170, and the midpoint 170 + 30 lands at 200.
                    // The companion gets the same Top, worked out from the line's values rather
                    // than its own.
                    element.SetValue(Canvas.TopProperty, main_canvas.RenderSize.Height / 2 - (double)element.GetValue(System.Windows.Shapes.Line.Y1Property) - ((double)element.GetValue(System.Windows.Shapes.Line.Y2Property) - (double)element.GetValue(System.Windows.Shapes.Line.Y1Property)) / 2);
                    ur.SetValue(Canvas.TopProperty, main_canvas.RenderSize.Height / 2 - (double)element.GetValue(System.Windows.Shapes.Line.Y1Property) - ((double)element.GetValue(System.Windows.Shapes.Line.Y2Property) - (double)element.GetValue(System.Windows.Shapes.Line.Y1Property)) / 2);
                }
            }
        }

        /// <summary>
        /// 上移一层
        /// </summary>
        private void ToFront_Click(object sender, RoutedEventArgs e)
        {
            // Selected elements are handled one after another, so with several chosen, each swap
            // sees the z-indexes left by the one before.
            foreach (UIElement element in chosedElments)
            {
                dashRectangles.TryGetValue(element.GetHashCode(), out UserControl ur);
                // Z-index 0 is never moved, and nowZindex is the ceiling, so an item already at
                // the top stays put.
                int zi = Panel.GetZIndex(element);
                if (zi != 0)
                {
                    if (zi < nowZindex)
                    {
                        // Swaps with the neighbour one layer above. With zi 3 and nowZindex 5, the
                        // item at 4 drops to 3 and this element rises to 4. Only children that
                        // have a companion take part. The element itself is never matched, because
                        // its index is zi, not zi + 1.
                        foreach (UIElement p in main_canvas.Children)
                        {
                            dashRectangles.TryGetValue(p.GetHashCode(), out UserControl s);
                            if (s != null)
                            {
                                if (Panel.GetZIndex(p) == zi + 1)
                                {
                                    Panel.SetZIndex(p, zi);
                                    Panel.SetZIndex(s, zi);
                                }
                            }
                        }
                        // The companion gets the same index as the element, so the outline stays
                        // on the element's layer.
                        Panel.SetZIndex(element, zi + 1);
                        Panel.SetZIndex(ur, zi + 1);
                    }
                }
            }
        }

        /// <summary>
        /// 下移一层
        /// </summary>
        private void ToBack_Click(object sender, RoutedEventArgs e)
        {
            foreach (UIElement element in chosedElments)
            {
                dashRectangles.TryGetValue(element.GetHashCode(), out UserControl ur);
                int zi = Panel.GetZIndex(element);
                // Layer 1 is the floor, so an element at 1 or 0 does not move. With zi 3, the item
                // at 2 rises to 3 and this element drops to 2, the mirror of ToFront_Click.
                if (zi > 1)
                {
                    foreach (UIElement p in main_canvas.Children)
                    {
                        dashRectangles.TryGetValue(p.GetHashCode(), out UserControl s);
                        if (s != null)
                        {
                            if (Panel.GetZIndex(p) == zi - 1)
                            {
                                Panel.SetZIndex(p, zi);
                                Panel.SetZIndex(s, zi);
                            }
                        }
                    }
                    Panel.SetZIndex(element, zi - 1);
                    Panel.SetZIndex(ur, zi - 1);
                }
            }
        }

        /// <summary>
        /// 置顶
        /// </summary>
        private void Top_Click(object sender, RoutedEventArgs e)
        {
            foreach (UIElement element in chosedElments)
            {
                dashRectangles.TryGetValue(element.GetHashCode(), out UserControl ur);
                int zi = Panel.GetZIndex(element);
                // Same guards as ToFront_Click: nothing at z-index 0 moves, and nothing already at
                // nowZindex moves.
                if (zi != 0)
                {
                    if (zi < nowZindex)
                    {
                        // Every companion-bearing item above the element shifts down one to close
                        // the gap it leaves, then the element takes nowZindex. With zi 2 and
                        // nowZindex 5, the items at 3, 4 and 5 become 2, 3 and 4, and the element
                        // becomes 5, so the indexes stay contiguous.
                        foreach (UIElement p in main_canvas.Children)
                        {
                            dashRectangles.TryGetValue(p.GetHashCode(), out UserControl s);
                            if (s != null)
                            {
                                int i = Panel.GetZIndex(p);
                                if (i > zi)
                                {
                                    Panel.SetZIndex(p, i - 1);
                                    Panel.SetZIndex(s, i - 1);
                                }
                            }
                        }
                        Panel.SetZIndex(element, nowZindex);
                        Panel.SetZIndex(ur, nowZindex);
                    }
                }
            }
        }

        /// <summary>
        /// 置底
        /// </summary>
        private void Bottom_Click(object sender, RoutedEventArgs e)
        {
            foreach (UIElement element in chosedElments)
            {
                dashRectangles.TryGetValue(element.GetHashCode(), out UserControl ur);
                int zi = Panel.GetZIndex(element);
                // An element already at layer 1 or below stays where it is.
                if (zi > 1)
                {
                    // Every companion-bearing item from layer 1 up to just below the element
                    // shifts up one, then the element takes layer 1. With zi 4, the items at 1, 2
                    // and 3 become 2, 3 and 4. The i >= 1 test keeps items at 0 or below out, so
                    // they stay beneath layer 1.
                    foreach (UIElement p in main_canvas.Children)
                    {
                        dashRectangles.TryGetValue(p.GetHashCode(), out UserControl s);
                        if (s != null)
                        {
                            int i = Panel.GetZIndex(p);
                            if (i < zi)
                            {
                                if (i >= 1)
                                {
                                    Panel.SetZIndex(p, i + 1);
                                    Panel.SetZIndex(s, i + 1);
                                }
                            }
                        }
                    }
                    Panel.SetZIndex(element, 1);
                    Panel.SetZIndex(ur, 1);
                }
            }
        }

        /// <summary>
        /// 缩放到整个画布
        /// </summary>
        private void AllScreen_Click(object sender, RoutedEventArgs e)
        {
            AllScreen();
        }

        /// <summary>
        /// Fits the canvas height into the visible scroll grid and redraws the rulers for the new
        /// scale. zoom_scale holds twice the factor that is actually applied. A 600-high grid and a
        /// 1200-high canvas give zoom_scale 1.0 and a ScaleTransform of 0.5, and the label reads
        /// 100%.
        /// </summary>
        public void AllScreen()
        {
            zoom_scale = MC_Scroll_Grid.ActualHeight / main_canvas.Height * 2;

            // Expects RenderTransform to be a TransformGroup whose second child is a
            // ScaleTransform. With any other setup a cast yields null and the following lines
            // throw.
            TransformGroup tg = main_canvas.RenderTransform as TransformGroup;
            ScaleTransform c = tg.Children[1] as ScaleTransform;

            c.ScaleX = zoom_scale / 2;
            c.ScaleY = zoom_scale / 2;
            // The scale is centered on the canvas middle, so the canvas shrinks or grows around
            // its center.
            c.CenterX = main_canvas.RenderSize.Width / 2;
            c.CenterY = main_canvas.RenderSize.Height / 2;

            // The on-screen tick spacing is the unit step 1 / lengthScale multiplied by the
            // applied scale, zoom_scale / 2.
            double num = 1 / lengthScale * zoom_scale / 2;


            // The rulers are rebuilt, not updated. The old tick bar is cleared, and a new one gets
            // the spacing, the scaled canvas width and the axis panel's current size, then is told
            // to redraw.
            XTickBar tickBar = new XTickBar();
            tickBar.TickFrequency = num;
            tickBar.canvasWidth = main_canvas.Width * zoom_scale / 2;
            tickBar.Height = x_axis.ActualHeight;
            tickBar.Width = x_axis.ActualWidth;
            x_axis.Children.Clear();
            x_axis.Children.Add(tickBar);
            tickBar.InvalidateVisual();


            // The vertical ruler is rebuilt the same way, using the scaled canvas height.
            YTickBar yTickBar = new YTickBar();
            yTickBar.TickFrequency = num;
            yTickBar.canvasHight = main_canvas.Height * zoom_scale / 2;
            yTickBar.Height = y_axis.ActualHeight;
            yTickBar.Width = y_axis.ActualWidth;
            y_axis.Children.Clear();
            y_axis.Children.Add(yTickBar);
            yTickBar.InvalidateVisual();

            // The percentage is truncated, not rounded, so a zoom_scale of 0.876 shows 87%.
            this.wz_scale.Text = ((int)(zoom_scale * 100)).ToString() + "%";

            // Runs after the new scale is set, so it sees the updated transform.
            ChangeBoder();
        }

        private void Rectangle_Click(object sender, RoutedEventArgs e)
        {
            // The cursors array is indexed by the MouseIcon value, so its order must match the
            // order of the enum.
            current_cursor = MouseIcon.Rectangle;
            edit_zoom.Cursor = cursors[(int)current_cursor];
        }

        /// <summary>
        /// Inclusive hit test against the rectangle's canvas position and size. With Left 10 and
        /// Width 20, any X from 10 to 30 counts, so a point on an edge is inside. If Left, Top,
        /// Width or Height was never set, WPF returns NaN, every comparison fails and the result is
        /// false.
        /// </summary>
        private bool pIsInRec(Point p, System.Windows.Shapes.Rectangle rectangle)
        {
            if (p.X >= (double)rectangle.GetValue(Canvas.LeftProperty) && p.X <= (double)rectangle.GetValue(Canvas.LeftProperty) + (double)rectangle.GetValue(WidthProperty) && p.Y >= (double)rectangle.GetValue(Canvas.TopProperty) && p.Y <= (double)rectangle.GetValue(Canvas.TopProperty) + (double)rectangle.GetValue(HeightProperty))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void Data_Click(object sender, RoutedEventArgs e)
        {
            // The dialog edits the window's data-source state held in the dpu fields. They are
            // copied in before the dialog shows and copied back only on acceptance, so cancelling
            // leaves them unchanged.
            UserWindow.DataPopUp dataPP = new UserWindow.DataPopUp();
            dataPP.Owner = this;
            dataPP.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dataPP.ResizeMode = ResizeMode.NoResize;

            dataPP.isChecked = dpuIsChecked;
            dataPP.currentDT = dpucurrentDT;
            dataPP.DTS = dpuDTS;
            dataPP.currentCL = dpuCurrentCL;
            dataPP.ms1 = dpums1;
            dataPP.ms2 = dpums2;
            dataPP.currentFilePath = dpuCurrentFilePath;
            dataPP.currentIndex = dpuSelectIndex;
            dataPP.currentSS = dpuSS;

            // ShowDialog returns false whenever DialogResult was not set to true, so acceptance is
            // signalled by closeType 1 rather than by the returned value.
            var result = dataPP.ShowDialog();
            if (result == false)
            {
                if (dataPP.closeType == 1)
                {
                    dpuIsChecked = dataPP.isChecked;
                    dpucurrentDT = dataPP.currentDT;
                    dpuDTS = dataPP.DTS;
                    dpuCurrentCL = dataPP.currentCL;
                    dpums1 = dataPP.ms1;
                    dpums2 = dataPP.ms2;
                    dpuCurrentFilePath = dataPP.currentFilePath;
                    dpuSelectIndex = dataPP.currentIndex;
                    dpuSS = dataPP.currentSS;
                    // 换了数据源，原来选的记录不再适用
                    printRecords = null;
                    recordSet = null;
                    // A table taken here starts again at record 1, as 第一条 does. ShowData reads
                    // that row, so it runs only when the table has one.
                    if (dpucurrentDT != null)
                    {
                        dataIndex = 1;
                        if (dpucurrentDT.Rows.Count > 0)
                        {
                            ShowData();
                        }
                        // Button states are refreshed only when a table is present. With no table,
                        // the navigation buttons keep their earlier state.
                        ShowDBButton();
                    }
                }
            }
        }

        private void RFID_Click(object sender, RoutedEventArgs e)
        {
            // The RFID dialog gets the current table and column list to choose from. Only the RFID
            // setting is written back, on closeType 1, and the navigation buttons are not
            // recomputed here even though ShowDBButton reads rfidProperty.
            UserWindow.RFIDPU rP = new UserWindow.RFIDPU();
            rP.currentCL = this.dpuCurrentCL;
            rP.currentDT = this.dpucurrentDT;
            rP.Owner = this;
            rP.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            rP.ResizeMode = ResizeMode.NoResize;
            rP.RFIDProperty = this.rfidProperty;
            var result = rP.ShowDialog();
            if (result == false)
            {
                if (rP.closeType == 1)
                {
                    this.rfidProperty = rP.RFIDProperty;
                }
            }
        }
        #endregion

        #region 生成规则
        /// <summary>
        /// 判断按钮展示
        /// </summary>
        private void ShowDBButton()
        {
            // dataFlag is recomputed from scratch on each call. listMin is not reset here, so
            // across calls it can only fall or stay the same, keeping the smallest serial count
            // seen.
            dataFlag = false;
            bool listFlag = false;
            // A field with dataType 1 sets dataFlag. A field with dataType 2 and more than one
            // record sets listFlag. listMin becomes the smallest recordeNumber among those serial
            // fields, so navigation stops at the shortest series. Two labels with 5 and 3 records
            // give listMin 5, then 3. Child types not tested here are ignored.
            foreach (UIElement element in main_canvas.Children)
            {
                if (element is IUserControl.ILabel)
                {
                    IUserControl.ILabel text = (IUserControl.ILabel)element;
                    if (text.ctbp.dataType == 1) dataFlag = true;
                    if (text.ctbp.dataType == 2 && text.ctbp.advancedProperty.recordeNumber > 1)
                    {
                        listFlag = true;
                        if (this.listMin == 0 || text.ctbp.advancedProperty.recordeNumber < this.listMin)
                        {
                            this.listMin = text.ctbp.advancedProperty.recordeNumber;
                        }
                    }
                }
                else if (element is IUserControl.CodeBarImage)
                {
                    IUserControl.CodeBarImage code = (IUserControl.CodeBarImage)element;
                    if (code.dataType == 1) dataFlag = true;
                    if (code.dataType == 2 && code.advancedProperty.recordeNumber > 1)
                    {
                        listFlag = true;
                        if (this.listMin == 0 || code.advancedProperty.recordeNumber < this.listMin)
                        {
                            this.listMin = code.advancedProperty.recordeNumber;
                        }
                    }
                }
                else if (element is IUserControl.QRCodeImage)
                {
                    IUserControl.QRCodeImage qR = (IUserControl.QRCodeImage)element;
                    if (qR.dataType == 1) dataFlag = true;
                    if (qR.dataType == 2 && qR.advancedProperty.recordeNumber > 1)
                    {
                        listFlag = true;
                        if (this.listMin == 0 || qR.advancedProperty.recordeNumber < this.listMin)
                        {
                            this.listMin = qR.advancedProperty.recordeNumber;
                        }
                    }
                }
                else if (element is IUserControl.IDataGrid)
                {
                    IUserControl.IDataGrid dG = (IUserControl.IDataGrid)element;
                    // A data grid contributes every cell in every row of cellProperties, and each
                    // cell is tested like a single label.
                    foreach (List<IUserControl.IDataGrid.CellProperty> list in dG.cellProperties)
                    {
                        foreach (IUserControl.IDataGrid.CellProperty s in list)
                        {
                            if (s.dataType == 1) dataFlag = true;
                            if (s.dataType == 2 && s.advancedProperty.recordeNumber > 1)
                            {
                                listFlag = true;
                                if (this.listMin == 0 || s.advancedProperty.recordeNumber < this.listMin)
                                {
                                    this.listMin = s.advancedProperty.recordeNumber;
                                }
                            }
                        }
                    }
                }
            }
            // The RFID setting is not on the canvas, but it is counted the same way as a canvas
            // field.
            if (rfidProperty != null)
            {
                if (rfidProperty.dataType == 1) dataFlag = true;
                if (rfidProperty.dataType == 2 && rfidProperty.advancedProperty.recordeNumber > 1)
                {
                    listFlag = true;
                    if (this.listMin == 0 || rfidProperty.advancedProperty.recordeNumber < this.listMin)
                    {
                        this.listMin = rfidProperty.advancedProperty.recordeNumber;
                    }
                }
            }

            // A bound field counts only when a table is loaded, a serial field always. Data-table
            // mode takes precedence over serial mode.
            dataFlag = dataFlag && dpucurrentDT != null;
            if (dataFlag)
            {
                // The position shown is capped at the row count, so dataIndex 7 in a 5-row table
                // shows 5/5.
                if (dataIndex > dpucurrentDT.Rows.Count)
                {
                    DTIndex.Text = "数据库记录数：" + dpucurrentDT.Rows.Count + "/" + dpucurrentDT.Rows.Count;
                }
                else
                {
                    DTIndex.Text = "数据库记录数：" + dataIndex + "/" + dpucurrentDT.Rows.Count;
                }
                DTIndex.Visibility = Visibility.Visible;
                // The serial counter is capped at listMin in the same way.
                if (dataIndex > listMin)
                {
                    ListIndex.Text = "序列号记录数：" + listMin + "/" + listMin;
                }
                else
                {
                    ListIndex.Text = "序列号记录数：" + dataIndex + "/" + listMin;
                }
                ListIndex.Visibility = Visibility.Visible;
                // At the first record, first and previous are disabled and shown gray, while next
                // and last are enabled and shown green unless the table has one row.
                if (dataIndex == 1)
                {
                    bool severalRows = dpucurrentDT.Rows.Count > 1;
                    DT_First.IsEnabled = false;
                    // Each button's Content must be an Image. Plain icon names give the gray,
                    // disabled look and the _green names give the enabled look, loaded from
                    // relative image paths.
                    Image dt1 = (Image)DT_First.Content;
                    BitmapImage bmi1 = new BitmapImage();
                    bmi1.BeginInit();
                    bmi1.UriSource = new Uri(@"image/first.png", UriKind.Relative);
                    bmi1.EndInit();
                    dt1.Source = bmi1;

                    DT_Pre.IsEnabled = false;
                    Image dt2 = (Image)DT_Pre.Content;
                    BitmapImage bmi2 = new BitmapImage();
                    bmi2.BeginInit();
                    bmi2.UriSource = new Uri(@"image/prex.png", UriKind.Relative);
                    bmi2.EndInit();
                    dt2.Source = bmi2;

                    DT_Next.IsEnabled = severalRows;
                    Image dt3 = (Image)DT_Next.Content;
                    BitmapImage bmi3 = new BitmapImage();
                    bmi3.BeginInit();
                    bmi3.UriSource = new Uri(severalRows ? @"image/next_green.png" : @"image/next.png", UriKind.Relative);
                    bmi3.EndInit();
                    dt3.Source = bmi3;

                    DT_Last.IsEnabled = severalRows;
                    Image dt4 = (Image)DT_Last.Content;
                    BitmapImage bmi4 = new BitmapImage();
                    bmi4.BeginInit();
                    bmi4.UriSource = new Uri(severalRows ? @"image/last_green.png" : @"image/last.png", UriKind.Relative);
                    bmi4.EndInit();
                    dt4.Source = bmi4;
                }
                else if (dataIndex == dpucurrentDT.Rows.Count)
                {
                    DT_First.IsEnabled = true;
                    Image dt1 = (Image)DT_First.Content;
                    BitmapImage bmi1 = new BitmapImage();
                    bmi1.BeginInit();
                    bmi1.UriSource = new Uri(@"image/first_green.png", UriKind.Relative);
                    bmi1.EndInit();
                    dt1.Source = bmi1;

                    DT_Pre.IsEnabled = true;
                    Image dt2 = (Image)DT_Pre.Content;
                    BitmapImage bmi2 = new BitmapImage();
                    bmi2.BeginInit();
                    bmi2.UriSource = new Uri(@"image/prex_green.png", UriKind.Relative);
                    bmi2.EndInit();
                    dt2.Source = bmi2;

                    DT_Next.IsEnabled = false;
                    Image dt3 = (Image)DT_Next.Content;
                    BitmapImage bmi3 = new BitmapImage();
                    bmi3.BeginInit();
                    bmi3.UriSource = new Uri(@"image/next.png", UriKind.Relative);
                    bmi3.EndInit();
                    dt3.Source = bmi3;

                    DT_Last.IsEnabled = false;
                    Image dt4 = (Image)DT_Last.Content;
                    BitmapImage bmi4 = new BitmapImage();
                    bmi4.BeginInit();
                    bmi4.UriSource = new Uri(@"image/last.png", UriKind.Relative);
                    bmi4.EndInit();
                    dt4.Source = bmi4;
                }
                else
                {
                    // Any other position enables all four buttons.
                    DT_First.IsEnabled = true;
                    Image dt1 = (Image)DT_First.Content;
                    BitmapImage bmi1 = new BitmapImage();
                    bmi1.BeginInit();
                    bmi1.UriSource = new Uri(@"image/first_green.png", UriKind.Relative);
                    bmi1.EndInit();
                    dt1.Source = bmi1;

                    DT_Pre.IsEnabled = true;
                    Image dt2 = (Image)DT_Pre.Content;
                    BitmapImage bmi2 = new BitmapImage();
                    bmi2.BeginInit();
                    bmi2.UriSource = new Uri(@"image/prex_green.png", UriKind.Relative);
                    bmi2.EndInit();
                    dt2.Source = bmi2;

                    DT_Next.IsEnabled = true;
                    Image dt3 = (Image)DT_Next.Content;
                    BitmapImage bmi3 = new BitmapImage();
                    bmi3.BeginInit();
                    bmi3.UriSource = new Uri(@"image/next_green.png", UriKind.Relative);
                    bmi3.EndInit();
                    dt3.Source = bmi3;

                    DT_Last.IsEnabled = true;
                    Image dt4 = (Image)DT_Last.Content;
                    BitmapImage bmi4 = new BitmapImage();
                    bmi4.BeginInit();
                    bmi4.UriSource = new Uri(@"image/last_green.png", UriKind.Relative);
                    bmi4.EndInit();
                    dt4.Source = bmi4;
                }
            }
            else if (listFlag)
            {
                // In serial mode, listMin is the last record. DTIndex keeps whatever visibility it
                // already had.
                ListIndex.Text = "序列号记录数：" + dataIndex + "/" + listMin;
                ListIndex.Visibility = Visibility.Visible;
                // At record 1, next and last are enabled without a row check. That works because
                // listMin is set here only from counts above 1, so a second record exists.
                if (dataIndex == 1)
                {
                    DT_First.IsEnabled = false;
                    Image dt1 = (Image)DT_First.Content;
                    BitmapImage bmi1 = new BitmapImage();
                    bmi1.BeginInit();
                    bmi1.UriSource = new Uri(@"image/first.png", UriKind.Relative);
                    bmi1.EndInit();
                    dt1.Source = bmi1;

                    DT_Pre.IsEnabled = false;
                    Image dt2 = (Image)DT_Pre.Content;
                    BitmapImage bmi2 = new BitmapImage();
                    bmi2.BeginInit();
                    bmi2.UriSource = new Uri(@"image/prex.png", UriKind.Relative);
                    bmi2.EndInit();
                    dt2.Source = bmi2;

                    DT_Next.IsEnabled = true;
                    Image dt3 = (Image)DT_Next.Content;
                    BitmapImage bmi3 = new BitmapImage();
                    bmi3.BeginInit();
                    bmi3.UriSource = new Uri(@"image/next_green.png", UriKind.Relative);
                    bmi3.EndInit();
                    dt3.Source = bmi3;

                    DT_Last.IsEnabled = true;
                    Image dt4 = (Image)DT_Last.Content;
                    BitmapImage bmi4 = new BitmapImage();
                    bmi4.BeginInit();
                    bmi4.UriSource = new Uri(@"image/last_green.png", UriKind.Relative);
                    bmi4.EndInit();
                    dt4.Source = bmi4;
                }
                else if (dataIndex == listMin)
                {
                    // At the end of the series the buttons flip: the backward buttons are enabled
                    // and the forward buttons disabled.
                    DT_First.IsEnabled = true;
                    Image dt1 = (Image)DT_First.Content;
                    BitmapImage bmi1 = new BitmapImage();
                    bmi1.BeginInit();
                    bmi1.UriSource = new Uri(@"image/first_green.png", UriKind.Relative);
                    bmi1.EndInit();
                    dt1.Source = bmi1;

                    DT_Pre.IsEnabled = true;
                    Image dt2 = (Image)DT_Pre.Content;
                    BitmapImage bmi2 = new BitmapImage();
                    bmi2.BeginInit();
                    bmi2.UriSource = new Uri(@"image/prex_green.png", UriKind.Relative);
                    bmi2.EndInit();
                    dt2.Source = bmi2;

                    DT_Next.IsEnabled = false;
                    Image dt3 = (Image)DT_Next.Content;
                    BitmapImage bmi3 = new BitmapImage();
                    bmi3.BeginInit();
                    bmi3.UriSource = new Uri(@"image/next.png", UriKind.Relative);
                    bmi3.EndInit();
                    dt3.Source = bmi3;

                    DT_Last.IsEnabled = false;
                    Image dt4 = (Image)DT_Last.Content;
                    BitmapImage bmi4 = new BitmapImage();
                    bmi4.BeginInit();
                    bmi4.UriSource = new Uri(@"image/last.png", UriKind.Relative);
                    bmi4.EndInit();
                    dt4.Source = bmi4;
                }
                else
                {
                    DT_First.IsEnabled = true;
                    Image dt1 = (Image)DT_First.Content;
                    BitmapImage bmi1 = new BitmapImage();
                    bmi1.BeginInit();
                    bmi1.UriSource = new Uri(@"image/first_green.png", UriKind.Relative);
                    bmi1.EndInit();
                    dt1.Source = bmi1;

                    DT_Pre.IsEnabled = true;
                    Image dt2 = (Image)DT_Pre.Content;
                    BitmapImage bmi2 = new BitmapImage();
                    bmi2.BeginInit();
                    bmi2.UriSource = new Uri(@"image/prex_green.png", UriKind.Relative);
                    bmi2.EndInit();
                    dt2.Source = bmi2;

                    DT_Next.IsEnabled = true;
                    Image dt3 = (Image)DT_Next.Content;
                    BitmapImage bmi3 = new BitmapImage();
                    bmi3.BeginInit();
                    bmi3.UriSource = new Uri(@"image/next_green.png", UriKind.Relative);
                    bmi3.EndInit();
                    dt3.Source = bmi3;

                    DT_Last.IsEnabled = true;
                    Image dt4 = (Image)DT_Last.Content;
                    BitmapImage bmi4 = new BitmapImage();
                    bmi4.BeginInit();
                    bmi4.UriSource = new Uri(@"image/last_green.png", UriKind.Relative);
                    bmi4.EndInit();
                    dt4.Source = bmi4;
                }
            }
            else
            {
                // This branch runs when there is neither a loaded table with a bound field nor a
                // serial field. All four buttons are disabled and gray, and both counter texts are
                // left as they were.
                DT_First.IsEnabled = false;
                Image dt1 = (Image)DT_First.Content;
                BitmapImage bmi1 = new BitmapImage();
                bmi1.BeginInit();
                bmi1.UriSource = new Uri(@"image/first.png", UriKind.Relative);
                bmi1.EndInit();
                dt1.Source = bmi1;

                DT_Pre.IsEnabled = false;
                Image dt2 = (Image)DT_Pre.Content;
                BitmapImage bmi2 = new BitmapImage();
                bmi2.BeginInit();
                bmi2.UriSource = new Uri(@"image/prex.png", UriKind.Relative);
                bmi2.EndInit();
                dt2.Source = bmi2;

                DT_Next.IsEnabled = false;
                Image dt3 = (Image)DT_Next.Content;
                BitmapImage bmi3 = new BitmapImage();
                bmi3.BeginInit();
                bmi3.UriSource = new Uri(@"image/next.png", UriKind.Relative);
                bmi3.EndInit();
                dt3.Source = bmi3;

                DT_Last.IsEnabled = false;
                Image dt4 = (Image)DT_Last.Content;
                BitmapImage bmi4 = new BitmapImage();
                bmi4.BeginInit();
                bmi4.UriSource = new Uri(@"image/last.png", UriKind.Relative);
                bmi4.EndInit();
                dt4.Source = bmi4;
            }
        }
        #endregion
    }
}
