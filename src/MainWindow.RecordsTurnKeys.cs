/*
 * Moves a canvas of labels, barcodes, QR codes and data grids through the records of a data table,
 * turns that canvas a quarter turn, and maps Ctrl shortcuts and file dialogs onto the window's
 * handlers, as part of MainWindow. ShowData fills elements from row dataIndex of dpucurrentDT or
 * from a counter. The first, previous, next and last handlers move dataIndex, then call ShowData
 * and ShowDBButton. MCrotate_Click swaps the canvas size and moves elements together with their
 * dash overlays from dashRectangles, then calls ChangeBoder and ResetRulers. The key handlers keep
 * isCtrPress in step with the left Ctrl key, and opening a file first offers a save through
 * AskSaveThen.
 */
using Newtonsoft.Json;
using EvreLor.entity;
using EvreLor.IUserControl;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Image = System.Windows.Controls.Image;
namespace EvreLor
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Refreshes each canvas element from record dataIndex, which is 1-based: record 1 is
        /// dpucurrentDT.Rows[0]. Elements with dataType 1 take their text from bound columns and
        /// dataType 2 from a counter; any other dataType is left alone. For dataType 1 the row is
        /// indexed without a check, so dataIndex must lie within the table's rows.
        /// </summary>
        public void ShowData()
        {
            foreach (var item in this.main_canvas.Children)
            {
                if (item is IUserControl.ILabel)
                {

                    IUserControl.ILabel label = (IUserControl.ILabel)item;
                    if (label.ctbp.dataType == 1)
                    {
                        // The record's bound columns are joined in order with no separator:
                        // columns holding "12" and "ab" give "12ab". The last column is read after
                        // the loop, so columnBind must hold at least one name.
                        string rowText = "";
                        List<string> columnBind = label.ctbp.columnBind;
                        for (int i = 0; i < columnBind.Count - 1; i++)
                        {
                            rowText += (dpucurrentDT.Rows[dataIndex - 1][columnBind[i]]?.ToString());
                        }
                        rowText += dpucurrentDT.Rows[dataIndex - 1][columnBind[columnBind.Count - 1]].ToString();

                        // inText is set first, because ReSetProperty re-renders the label from it.
                        label.ctbp.inText = rowText;
                        label.ReSetProperty();

                        // The label's dash overlay is stored in dashRectangles under the label's
                        // hash code. If no overlay is stored, uc stays null and is passed on as
                        // null.
                        UserControl uc;
                        dashRectangles.TryGetValue(label.GetHashCode(), out uc);
                        ResetILabelDash(label, uc);
                    }
                    // Counter labels show the value of record dataIndex: valueStart ± stepSize ×
                    // (dataIndex - 1). valueStart itself is not changed, so going back a record
                    // shows the previous value.
                    if (label.ctbp.dataType == 2)
                    {
                        // Only scaleType 0 is counted. For other scale types the text is left as
                        // it was, and the label is still re-rendered below.
                        if (label.ctbp.advancedProperty.scaleType == 0)
                        {
                            if (label.ctbp.advancedProperty.increaseModel == 0)
                            {
                                // increaseModel 0 counts up and any other value counts down. With
                                // valueStart 10, stepSize 2 and prefix "A", record 1 shows "A10"
                                // and record 2 "A12".
                                label.ctbp.inText = label.ctbp.advancedProperty.prefix + (label.ctbp.advancedProperty.valueStart + label.ctbp.advancedProperty.stepSize * (dataIndex - 1)).ToString();
                            }
                            else
                            {
                                label.ctbp.inText = label.ctbp.advancedProperty.prefix + (label.ctbp.advancedProperty.valueStart - label.ctbp.advancedProperty.stepSize * (dataIndex - 1)).ToString();
                            }
                        }

                        // Runs for every counter label, including those whose text was left
                        // unchanged above.
                        label.ReSetProperty();

                        UserControl uc;
                        dashRectangles.TryGetValue(label.GetHashCode(), out uc);
                        ResetILabelDash(label, uc);
                    }
                }
                else if (item is IUserControl.CodeBarImage)
                {
                    IUserControl.CodeBarImage codeBarImage = (IUserControl.CodeBarImage)item;
                    // Barcodes repeat the label logic: bound columns are joined with no separator,
                    // and the counter follows the record. CreateCodeBar must run after inText
                    // is set so the image matches the new text.
                    if (codeBarImage.dataType == 1)
                    {
                        string rowText = "";
                        List<string> columnBind = codeBarImage.columnBind;
                        for (int i = 0; i < columnBind.Count - 1; i++)
                        {
                            rowText += (dpucurrentDT.Rows[dataIndex - 1][columnBind[i]]?.ToString());
                        }
                        rowText += dpucurrentDT.Rows[dataIndex - 1][columnBind[columnBind.Count - 1]].ToString();

                        codeBarImage.inText = rowText;
                        // The image is rebuilt only after inText holds the joined text.
                        codeBarImage.CreateCodeBar();
                    }
                    if (codeBarImage.dataType == 2)
                    {
                        if (codeBarImage.advancedProperty.scaleType == 0)
                        {
                            if (codeBarImage.advancedProperty.increaseModel == 0)
                            {
                                codeBarImage.inText = codeBarImage.advancedProperty.prefix + (codeBarImage.advancedProperty.valueStart + codeBarImage.advancedProperty.stepSize * (dataIndex - 1)).ToString();
                            }
                            else
                            {
                                codeBarImage.inText = codeBarImage.advancedProperty.prefix + (codeBarImage.advancedProperty.valueStart - codeBarImage.advancedProperty.stepSize * (dataIndex - 1)).ToString();
                            }
                        }

                        // Runs even when scaleType is not 0, so the image is rebuilt from
                        // unchanged text.
                        codeBarImage.CreateCodeBar();
                    }
                }
                else if (item is IUserControl.QRCodeImage)
                {
                    IUserControl.QRCodeImage qrCodeImage = (IUserControl.QRCodeImage)item;
                    // Follows the same steps as the barcode, with CreateQRcode building the image.
                    if (qrCodeImage.dataType == 1)
                    {
                        string rowText = "";
                        List<string> columnBind = qrCodeImage.columnBind;
                        for (int i = 0; i < columnBind.Count - 1; i++)
                        {
                            rowText += (dpucurrentDT.Rows[dataIndex - 1][columnBind[i]]?.ToString());
                        }
                        rowText += dpucurrentDT.Rows[dataIndex - 1][columnBind[columnBind.Count - 1]].ToString();

                        qrCodeImage.inText = rowText;
                        qrCodeImage.CreateQRcode();
                    }
                    if (qrCodeImage.dataType == 2)
                    {
                        if (qrCodeImage.advancedProperty.scaleType == 0)
                        {
                            if (qrCodeImage.advancedProperty.increaseModel == 0)
                            {
                                qrCodeImage.inText = qrCodeImage.advancedProperty.prefix + (qrCodeImage.advancedProperty.valueStart + qrCodeImage.advancedProperty.stepSize * (dataIndex - 1)).ToString();
                            }
                            else
                            {
                                qrCodeImage.inText = qrCodeImage.advancedProperty.prefix + (qrCodeImage.advancedProperty.valueStart - qrCodeImage.advancedProperty.stepSize * (dataIndex - 1)).ToString();
                            }
                        }


                        qrCodeImage.CreateQRcode();
                    }
                }
                else if (item is IUserControl.IDataGrid)
                {
                    // Each grid on the canvas has initDataGridDS run before initDataGrid, and both
                    // are called again on every record change.
                    IUserControl.IDataGrid iDataGrid = (IUserControl.IDataGrid)item;
                    initDataGridDS(iDataGrid);
                    initDataGrid(iDataGrid);
                }
            }
            // The RFID setting is not a canvas child, so it is handled after the loop, and only
            // once one has been set.
            if (rfidProperty!=null)
            {
                if (rfidProperty.dataType==1)
                {
                    // Bound columns are joined exactly as they are for labels.
                    string rowText = "";
                    List<string> columnBind = rfidProperty.columnBind;
                    for (int i = 0; i < columnBind.Count - 1; i++)
                    {
                        rowText += (dpucurrentDT.Rows[dataIndex - 1][columnBind[i]]?.ToString());
                    }
                    rowText += dpucurrentDT.Rows[dataIndex - 1][columnBind[columnBind.Count - 1]].ToString();

                    rfidProperty.inText = rowText;
                }
                if (rfidProperty.dataType==2)
                {
                    // The counter only advances up to recordeNumber records; past that, inText
                    // keeps whatever value it held before. Unlike labels, there is no prefix and
                    // no scaleType check. With valueStart 100, stepSize 5 and recordeNumber 3,
                    // records 1 to 3 give 100, 105 and 110, and stepping on to record 4 leaves
                    // 110.
                    if (dataIndex<=rfidProperty.advancedProperty.recordeNumber)
                    {
                        // increaseModel 0 counts up, as for labels and codes.
                        if (rfidProperty.advancedProperty.increaseModel == 0)
                        {
                            rfidProperty.inText = (rfidProperty.advancedProperty.valueStart + rfidProperty.advancedProperty.stepSize * (dataIndex - 1)).ToString() ?? "";
                        }
                        else
                        {
                            rfidProperty.inText = (rfidProperty.advancedProperty.valueStart - rfidProperty.advancedProperty.stepSize * (dataIndex - 1)).ToString() ?? "";
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 按钮点击第一次事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DT_First_Click(object sender, RoutedEventArgs e)
        {
            // Each navigation handler sets dataIndex first, then ShowData redraws the elements,
            // and ShowDBButton is called last.
            this.dataIndex = 1;
            ShowData();
            ShowDBButton();
        }
        /// <summary>
        /// 按钮点击上一个事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DT_Pre_Click(object sender, RoutedEventArgs e)
        {
            // No lower bound is checked here. The Ctrl+Left shortcut calls this only while DT_Pre
            // is enabled.
            dataIndex--;
            ShowData();
            ShowDBButton();
        }
        /// <summary>
        /// 按钮点击下一个事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DT_Next_Click(object sender, RoutedEventArgs e)
        {
            // No upper bound is checked here. The Ctrl+Right shortcut calls this only while
            // DT_Next is enabled.
            dataIndex++;
            ShowData();
            ShowDBButton();
        }
        /// <summary>
        /// 按钮点击最后一个事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DT_Last_Click(object sender, RoutedEventArgs e)
        {
            if (dpucurrentDT != null)
            {
                // Jumps to the last row; without bound fields never below listMin. With 3 rows
                // and listMin 5, dataIndex becomes 5 in serial mode and 3 in data mode.
                this.dataIndex = dataFlag || dpucurrentDT.Rows.Count > listMin ? dpucurrentDT.Rows.Count : listMin;
            }
            else
            {
                // With no table loaded, the last record is listMin.
                this.dataIndex = listMin;
            }
            ShowData();
            ShowDBButton();
        }
        /// <summary>
        /// bt.Tag holds one of left, up, right or down, and each click moves it one step around
        /// that cycle. From left the icon becomes arrow_right and Tag becomes up; from up,
        /// arrow_down and right; from right, arrow_left and down; from down, arrow_up and left. A
        /// Tag with any other text leaves the icon alone, but the canvas is still turned.
        /// </summary>
        private async void MCrotate_Click(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            if (bt.Tag.ToString().Equals("left"))
            {
                BitmapImage bi3 = new BitmapImage();
                bi3.BeginInit();
                bi3.UriSource = new System.Uri("image/arrow_right.png", UriKind.Relative);
                bi3.EndInit();
                Image image = (Image)bt.Content;
                image.Source = bi3;
                bt.Tag = "up";
            }
            else if (bt.Tag.ToString().Equals("up"))
            {
                BitmapImage bi3 = new BitmapImage();
                bi3.BeginInit();
                bi3.UriSource = new System.Uri("image/arrow_down.png", UriKind.Relative);
                bi3.EndInit();
                Image image = (Image)bt.Content;
                image.Source = bi3;
                bt.Tag = "right";
            }
            else if (bt.Tag.ToString().Equals("right"))
            {
                BitmapImage bi3 = new BitmapImage();
                bi3.BeginInit();
                bi3.UriSource = new System.Uri("image/arrow_left.png", UriKind.Relative);
                bi3.EndInit();
                Image image = (Image)bt.Content;
                image.Source = bi3;
                bt.Tag = "down";
            }
            else if (bt.Tag.ToString().Equals("down"))
            {
                BitmapImage bi3 = new BitmapImage();
                bi3.BeginInit();
                bi3.UriSource = new System.Uri("image/arrow_up.png", UriKind.Relative);
                bi3.EndInit();
                Image image = (Image)bt.Content;
                image.Source = bi3;
                bt.Tag = "left";
            }

            // Width and height are swapped, so a 300 by 200 canvas becomes 200 by 300. Every later
            // step uses the new size.
            double mwidth = main_canvas.Width;
            main_canvas.Width = main_canvas.Height;
            main_canvas.Height = mwidth;
            // The canvas is scaled and turned about its centre, so both follow the new size;
            // ChangeBoder below sizes MC_Border.
            TransformGroup canvasTransform = (TransformGroup)main_canvas.RenderTransform;
            // The canvas RenderTransform must be a TransformGroup with the rotation at index 0 and
            // the scale at index 1. Both are cast directly, so any other layout throws.
            RotateTransform canvasRotate = (RotateTransform)canvasTransform.Children[0];
            ScaleTransform canvasScale = (ScaleTransform)canvasTransform.Children[1];
            canvasRotate.CenterX = canvasScale.CenterX = main_canvas.Width / 2;
            canvasRotate.CenterY = canvasScale.CenterY = main_canvas.Height / 2;
            foreach (FrameworkElement item in main_canvas.Children)
            {
                // uc is null for elements that have no overlay in dashRectangles.
                UserControl uc;
                dashRectangles.TryGetValue(item.GetHashCode(), out uc);
                if (item is IUserControl.BGImage)
                {
                    TransformGroup transformGroup = item.RenderTransform as TransformGroup;
                    // A background image is centred on the new canvas using its rendered size.
                    item.SetValue(Canvas.LeftProperty, (main_canvas.Width - item.RenderSize.Width) / 2);
                    item.SetValue(Canvas.TopProperty, (main_canvas.Height - item.RenderSize.Height) / 2);
                    if (transformGroup != null)
                    {
                        ScaleTransform scaleTransform = transformGroup.Children[1] as ScaleTransform;
                        RotateTransform rotateTransform = transformGroup.Children[0] as RotateTransform;

                        // The image is turned a further 90 degrees, and ScaleX and ScaleY are
                        // swapped so the stretch follows the turned axes: ScaleX 2 and ScaleY 1
                        // become 1 and 2.
                        rotateTransform.SetValue(RotateTransform.AngleProperty, (double)rotateTransform.GetValue(RotateTransform.AngleProperty) + 90);
                        double a = (double)scaleTransform.GetValue(ScaleTransform.ScaleXProperty);
                        scaleTransform.SetValue(ScaleTransform.ScaleXProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleYProperty));
                        scaleTransform.SetValue(ScaleTransform.ScaleYProperty, a);
                        // The rotation centre comes from the Width and Height properties, not from
                        // the rendered size used for placement above.
                        rotateTransform.CenterX = (double)item.GetValue(WidthProperty) / 2;
                        rotateTransform.CenterY = (double)item.GetValue(HeightProperty) / 2;
                        item.RenderTransform = transformGroup;
                    }
                    else
                    {
                        // Without a group, one is built in the same order, rotation first and
                        // scale second, so later clicks find them at indexes 0 and 1. The new
                        // scale is 1 by 1, so the swap changes nothing on this first turn.
                        transformGroup = new TransformGroup();
                        ScaleTransform scaleTransform = new ScaleTransform();
                        RotateTransform rotateTransform = new RotateTransform();
                        rotateTransform.SetValue(RotateTransform.AngleProperty, (double)rotateTransform.GetValue(RotateTransform.AngleProperty) + 90);
                        double a = (double)scaleTransform.GetValue(ScaleTransform.ScaleXProperty);
                        scaleTransform.SetValue(ScaleTransform.ScaleXProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleYProperty));
                        scaleTransform.SetValue(ScaleTransform.ScaleYProperty, a);
                        rotateTransform.CenterX = (double)item.GetValue(WidthProperty) / 2;
                        rotateTransform.CenterY = (double)item.GetValue(HeightProperty) / 2;
                        transformGroup.Children.Add(rotateTransform);
                        transformGroup.Children.Add(scaleTransform);
                        item.RenderTransform = transformGroup;
                    }


                }
                else
                {
                    // Only elements with an overlay are moved and passed to ElementRightRotate.
                    // Any other element keeps its Canvas position.
                    if (uc != null)
                    {
                        if (uc is DashRectangle)
                        {
                            // The centre (cw, ch) is turned a quarter clockwise to (new width -
                            // ch, cw). On a canvas that was 200 wide and 100 high, and is now 100
                            // by 200, a centre at (50, 30) moves to (70, 50). The overlay is then
                            // centred on the same point using its own size.
                            double cw =  (double)item.GetValue(Canvas.LeftProperty) + item.RenderSize.Width / 2;
                            double ch =  (double)item.GetValue(Canvas.TopProperty) + item.RenderSize.Height / 2;
                            item.SetValue(Canvas.LeftProperty, main_canvas.Width - ch - item.RenderSize.Width / 2);
                            item.SetValue(Canvas.TopProperty, cw - item.RenderSize.Height / 2);
                           
                            uc.SetValue(Canvas.LeftProperty, main_canvas.Width - ch - uc.RenderSize.Width / 2);
                            uc.SetValue(Canvas.TopProperty, cw - uc.RenderSize.Height / 2);
                        }
                        else if (uc is DashLine)
                        {
                            DashLine dl = uc as DashLine;
                            Line line = item as Line;

                            // A line's X1 to Y2 are relative to its Canvas.Left and Canvas.Top,
                            // which stay unchanged. Its centre in canvas coordinates is the
                            // midpoint of its spans plus that offset.
                            double left = (double)item.GetValue(Canvas.LeftProperty);
                            double top = (double)item.GetValue(Canvas.TopProperty);
                            double width = line.X2 - line.X1;
                            double height = line.Y2 - line.Y1;
                            double cw = left + line.X1 + width / 2;
                            double ch = top + line.Y1 + height / 2;
                            // bt.Tag already holds the new state here. Every branch gives the same
                            // new centre x, main_canvas.Width - ch.
                            if (bt.Tag.ToString().Equals("right"))
                            {
                                ch = main_canvas.Width - ch;
                            }
                            else if (bt.Tag.ToString().Equals("left"))
                            {
                                ch = main_canvas.Width - ch;
                            }
                            else if (bt.Tag.ToString().Equals("up"))
                            {
                                ch = main_canvas.Width - ch;
                            }
                            else if (bt.Tag.ToString().Equals("down"))
                            {
                                ch = main_canvas.Width - ch;
                            }
                            // The line keeps its X span and Y span and is only moved, so that its
                            // midpoint lands on (ch, cw) once the unchanged left and top are
                            // subtracted. The DashLine overlay gets the same four coordinates.
                            line.X1 = ch - width / 2 - left;
                            line.X2 = ch + width / 2 - left;
                            line.Y1 = cw - height / 2 - top;
                            line.Y2 = cw + height / 2 - top;

                            dl.X1 = ch - width / 2 - left;
                            dl.X2 = ch + width / 2 - left;
                            dl.Y1 = cw - height / 2 - top;
                            dl.Y2 = cw + height / 2 - top;
                        }
                        else if (uc is ExcelRectangle)
                        {

                            double left = (double)item.GetValue(Canvas.LeftProperty);
                            double top = (double)item.GetValue(Canvas.TopProperty);





                            // An ExcelRectangle is moved by the same centre mapping as a
                            // DashRectangle.
                            double cw = left + item.RenderSize.Width / 2;
                            double ch = top + item.RenderSize.Height / 2;
                            item.SetValue(Canvas.LeftProperty, main_canvas.Width - ch - item.RenderSize.Width / 2);
                            item.SetValue(Canvas.TopProperty, cw - item.RenderSize.Height / 2);



                            uc.SetValue(Canvas.LeftProperty, main_canvas.Width - ch - uc.RenderSize.Width / 2);
                            uc.SetValue(Canvas.TopProperty, cw - uc.RenderSize.Height / 2);
                        }
                        else
                        {

                        }

                        // ElementRightRotate runs after the move for every element that has an
                        // overlay, including overlay types that were not moved above.
                        ElementRightRotate(item);
                    }

                }

                uc = null;
            }

            // Runs after the canvas swap so the shown label and the scroll area are sized from the
            // new dimensions.
            ChangeBoder();
            // Rulers are reset last, once the canvas and borders have their new sizes.
            ResetRulers();
        }
        /// <summary>
        /// 改变scrollviewer的大小
        /// </summary>
        public void ChangeBoder()
        {
            // The rotation is read from index 0 of the canvas TransformGroup. Only an angle of
            // exactly 0 or 180 counts as upright; any other angle swaps width and height for the
            // shown size.
            TransformGroup transformGroup = this.main_canvas.RenderTransform as TransformGroup;
            RotateTransform rotateTransform = transformGroup.Children[0] as RotateTransform;
            if (rotateTransform.Angle == 0 || rotateTransform.Angle == 180)
            {
                // MC_Border is the label as shown: the canvas at half of zoom_scale.
                this.MC_Border.Width = main_canvas.Width * zoom_scale / 2;
                this.MC_Border.Height = main_canvas.Height * zoom_scale / 2;
                // The scroll area grows with the shown label once that label is wider than
                // pMaxWidth, and otherwise stays at defaultWidth - 20. With canvas width 800 and
                // zoom_scale 1 the shown width is 400, so with pMaxWidth 500, MCS_Border.Width
                // becomes defaultWidth - 20.
                if (main_canvas.Width * zoom_scale / 2 > this.pMaxWidth)
                {
                    this.MCS_Border.Width = main_canvas.Width * zoom_scale / 2;
                }
                else
                {
                    this.MCS_Border.Width = defaultWidth - 20;
                }
                // Height follows the same rule, using pMaxHeight and defaultHeight.
                if (main_canvas.Height * zoom_scale / 2 > this.pMaxHeight)
                {
                    this.MCS_Border.Height = main_canvas.Height * zoom_scale / 2;
                }
                else
                {
                    this.MCS_Border.Height = defaultHeight - 20;
                }
            }
            else
            {
                // After a quarter turn the canvas height gives the shown width and the canvas
                // width gives the shown height, and the same pMax checks follow.
                this.MC_Border.Width = main_canvas.Height * zoom_scale / 2;
                this.MC_Border.Height = main_canvas.Width * zoom_scale / 2;
                if (main_canvas.Height * zoom_scale / 2 > this.pMaxWidth)
                {
                    this.MCS_Border.Width = main_canvas.Height * zoom_scale / 2;
                }
                else
                {
                    this.MCS_Border.Width = defaultWidth - 20;
                }
                if (main_canvas.Width * zoom_scale / 2 > this.pMaxHeight)
                {
                    this.MCS_Border.Height = main_canvas.Width * zoom_scale / 2;
                }
                else
                {
                    this.MCS_Border.Height = defaultHeight - 20;
                }
            }
            // Each overlay on the canvas is passed the current zoom_scale through changeBorder,
            // after the borders are sized.
            foreach (var item in this.main_canvas.Children)
            {
                if (item is DashRectangle)
                {
                    DashRectangle ud = item as DashRectangle;
                    ud.changeBorder(zoom_scale);
                }
                else if (item is DashLine)
                {
                    DashLine ud = item as DashLine;
                    ud.changeBorder(zoom_scale);
                }
                else if (item is ExcelRectangle)
                {
                    ExcelRectangle ud = item as ExcelRectangle;
                    ud.changeBorder(zoom_scale);
                }
            }
        }
        /// <summary>
        /// 画布按键按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditGrid_KeyDown(object sender, KeyEventArgs e)
        {
            Debug.WriteLine("down" + e.Key.ToString());
            // Only the left Ctrl key sets the flags; pressing the right Ctrl key leaves them as
            // they are.
            if (e.Key == Key.LeftCtrl)
            {
                // The flag is kept both on MC_Scroll and in the window's own isCtrPress, and
                // EditGrid_KeyUp clears both together.
                this.MC_Scroll.isCtrPress = true;
                isCtrPress = true;
            }
        }
        /// <summary>
        /// 画布按键抬起事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditGrid_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl)
            {
                this.MC_Scroll.isCtrPress = false;
                isCtrPress = false;
            }
        }

        /// <summary>
        /// A Ctrl release while a dialog was open went to the dialog, so on coming back the flags
        /// follow the left Ctrl key as it is now.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            this.MC_Scroll.isCtrPress = isCtrPress = Keyboard.IsKeyDown(Key.LeftCtrl);
        }
        /// <summary>
        /// 保存按键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog())
            {
                // The start folder is built by plain string concatenation, so DefaultPath must end
                // with its separator.
                string path = this.DefaultPath + "FileResource\\MyModel";
                Debug.WriteLine(path);
                saveFileDialog1.InitialDirectory = path;
                saveFileDialog1.Filter = "DrawTools Files(*.pq)|*.pq";
                saveFileDialog1.RestoreDirectory = true;

                // Cancelling does nothing. The success message shows only when SaveFile returns
                // true.
                if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (SaveFile(saveFileDialog1.FileName))
                    {
                        System.Windows.MessageBox.Show("保存成功！", "提示", MessageBoxButton.OK);
                    }
                }
            }
        }
        /// <summary>
        /// 打开文件按键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenFile_Click(object sender, RoutedEventArgs e)
        {
            // OpenFile runs only once AskSaveThen lets it, which may follow a save.
            AskSaveThen(() => OpenFile());
        }

        /// <summary>
        /// 画布上有内容时先问是否保存该模板；不保存，或保存成功后，做 next（打开、新建）
        /// </summary>
        private void AskSaveThen(Action next)
        {
            // A canvas with one child or none counts as empty, and next runs at once with no
            // prompt.
            if (main_canvas.Children.Count > 1)
            {
                if (System.Windows.MessageBox.Show("是否保存该模板？", "提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    using (System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog())
                    {
                        // Unlike Save_Click, this dialog starts in c:\.
                        saveFileDialog1.InitialDirectory = "c:\\";
                        saveFileDialog1.Filter = "DrawTools Files(*.pq)|*.pq";
                        saveFileDialog1.RestoreDirectory = true;

                        if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            if (SaveFile(saveFileDialog1.FileName))
                            {
                                // next runs only after a successful save. If the dialog is
                                // cancelled or the save fails, nothing is done.
                                if (System.Windows.MessageBox.Show("保存成功！", "提示", MessageBoxButton.OK) == MessageBoxResult.OK)
                                {
                                    next();
                                }
                            }
                        }
                    }
                }
                else
                {
                    next();
                }
            }
            else
            {
                next();
            }
        }
        /// <summary>
        /// 按键事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            // Each shortcut requires Ctrl alone, so Ctrl+Shift combinations do nothing. The
            // handlers get null sender and args, so they must not use them. The ifs are
            // independent and e.Handled is set only by a Ctrl+D that deleted, so any other key
            // still reaches other handlers.
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.P)
            {
                // Ctrl+P and Ctrl+L call printset_Click and printpreview_Click. Ctrl+N, Ctrl+O and
                // Ctrl+S call the new, open and save handlers.
                printset_Click(null, null);
            }
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.L)
            {
                printpreview_Click(null, null);
            }
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.N)
            {
                NewFile_Click(null, null);
            }
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.O)
            {
                OpenFile_Click(null, null);
            }
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.S)
            {
                Save_Click(null, null);
            }
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.D)
            {
                // The design area binds Ctrl+D to 删除 as well, but its KeyDown comes only after
                // 数据源 has closed and OnActivated has taken isCtrPress from the released Ctrl. So
                // whether the key deletes is decided before the dialog opens, the delete is done
                // once it is closed, and the key is then handled so it does not delete twice.
                bool delete = isCtrPress && MC_Scroll_Grid.IsKeyboardFocusWithin;
                // Data_Click runs for every Ctrl+D, and Delete_Click follows it only when delete
                // was decided beforehand.
                Data_Click(null, null);
                if (delete)
                {
                    Delete_Click(null, null);
                }
                e.Handled = delete;
            }
            // Ctrl+Up goes to the first record, Ctrl+Left and Ctrl+Right step one record, and
            // Ctrl+Down goes to the last record, each only while its button is enabled.
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.Up && DT_First.IsEnabled)
            {
                // Checking IsEnabled keeps each shortcut within the same limits as its button.
                DT_First_Click(null, null);
            }
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.Left && DT_Pre.IsEnabled)
            {
                DT_Pre_Click(null, null);
            }
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.Right && DT_Next.IsEnabled)
            {
                DT_Next_Click(null, null);
            }
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.Down && DT_Last.IsEnabled)
            {
                DT_Last_Click(null, null);
            }
        }
    }
}
