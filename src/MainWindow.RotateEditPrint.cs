/*
 * Implements the edit and print actions of the main label canvas: quarter-turn rotation, delete,
 * copy, cut and paste of placed elements, right-click targeting, the print-settings dialog with
 * its print loop, and a printer status query. Placed elements are paired with a frame control,
 * stored in dashRectangles under the element's hash code, and the handlers look the frame up there
 * to change both together. Z-order uses the shared counter nowZindex: removals shift everything
 * above the removed element down one level, and pastes put the clone at one above the counter.
 * Copy and cut only remember copyModel and dashModel, and the paste handlers clone them later;
 * pasting at the pointer uses rightClickPoint, which the right-button handler records.
 * printset_Click moves state into a PrintWin dialog and back, then prints on a worker thread while
 * a modal CancelWin waits and can abort it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using EvreLor.utils;
using System.Data.OleDb;
using System.Windows.Controls.Primitives;
using System.Data;
using System.Drawing.Printing;
using EvreLor.IUserControl;
using Newtonsoft.Json;
using EvreLor.UserWindow;
using QRCoder;
using Microsoft.Win32;
using Image = System.Windows.Controls.Image;
using Newtonsoft.Json.Linq;
using System.Windows.Interop;

namespace EvreLor
{
    public partial class MainWindow : Window
    {
        //逆时针旋转90度
        public void Element_LeftRotate(UIElement item)
        {
            //获取列阵
            dashRectangles.TryGetValue(item.GetHashCode(), out System.Windows.Controls.UserControl dashControl);
            // The frame found in dashRectangles under the element's hash code picks the branch. A
            // DashRectangle frame turns the element by a RenderTransform and resizes the frame,
            // and a DashLine frame moves the line's end points. With no frame, or another frame
            // type, nothing changes.
            if (dashControl is DashRectangle)
            {
                // A group is built with the rotation as child 0 and the scale as child 1. The
                // existing-group branch reads them back by those positions, so that order must be
                // kept wherever such a group is created.
                ScaleTransform scale;
                RotateTransform rotate;
                //如果已经用group包装了
                if (item.RenderTransform is TransformGroup transform)
                {
                    //缩放和橫向位移保持不变
                    scale = transform.Children[1] as ScaleTransform;
                    rotate = transform.Children[0] as RotateTransform;
                    // Pivots are reset from RenderSize on each turn, so rotation and scale turn
                    // about the element's current laid-out middle.
                    scale.CenterX = item.RenderSize.Width / 2;
                    scale.CenterY = item.RenderSize.Height / 2;
                    rotate.CenterX = item.RenderSize.Width / 2;
                    rotate.CenterY = item.RenderSize.Height / 2;
                    // Each call subtracts 90 from the stored angle, so the angle accumulates:
                    // three calls from zero give -270, not 90.
                    double number = (double)rotate.GetValue(RotateTransform.AngleProperty);
                    rotate.SetValue(RotateTransform.AngleProperty, number - 90);
                    // ScaleX and ScaleY are exchanged on every quarter turn. While both are 1 the
                    // swap has no visible effect; it matters only once they differ.
                    double scaleRecord = (double)scale.GetValue(ScaleTransform.ScaleXProperty);
                    scale.SetValue(ScaleTransform.ScaleXProperty, (double)scale.GetValue(ScaleTransform.ScaleYProperty));
                    scale.SetValue(ScaleTransform.ScaleYProperty, scaleRecord);
                }
                else
                {
                    // First turn: a new RotateTransform starts at angle 0, so it becomes -90, and
                    // a new ScaleTransform starts at 1 on both axes.
                    transform = new TransformGroup();
                    scale = new ScaleTransform();
                    rotate = new RotateTransform();
                    rotate.SetValue(RotateTransform.AngleProperty, (double)rotate.GetValue(RotateTransform.AngleProperty) - 90.0);

                    double scaleRecord = (double)scale.GetValue(ScaleTransform.ScaleXProperty);
                    scale.SetValue(ScaleTransform.ScaleXProperty, (double)scale.GetValue(ScaleTransform.ScaleYProperty));
                    scale.SetValue(ScaleTransform.ScaleYProperty, scaleRecord);
                    // In this branch the rotation pivot comes from the Width and Height
                    // properties, while the scale pivot uses RenderSize.
                    rotate.CenterX = (double)item.GetValue(FrameworkElement.WidthProperty) / 2.0;
                    rotate.CenterY = (double)item.GetValue(FrameworkElement.HeightProperty) / 2.0;
                    scale.CenterX = item.RenderSize.Width / 2;
                    scale.CenterY = item.RenderSize.Height / 2;
                    transform.Children.Add(rotate);
                    transform.Children.Add(scale);
                }
                // The assignment matters for the new-group branch; in the other branch it is the
                // group already in place.
                item.RenderTransform = transform;
                // The frame's width and height are swapped to follow the element's quarter turn.
                double widthSave = dashControl.Width;
                double heightSave = dashControl.Height;


                dashControl.Width = heightSave;
                dashControl.Height = widthSave;


                // Canvas Left and Top move by half the size change on each axis, so the frame
                // keeps the same center. Example: Left 10, Top 20, width 100, height 40 becomes
                // width 40, height 100, Left 10+50-20=40, Top 20-50+20=-10, and the center stays
                // at (60, 40). Math.Abs is needed because C# % keeps the sign, so -90 % 180 is
                // -90. Both branches apply the same shift.
                if (Math.Abs((double)rotate.GetValue(RotateTransform.AngleProperty) % 180) == 90)
                {
                    dashControl.SetValue(Canvas.LeftProperty, (double)dashControl.GetValue(Canvas.LeftProperty) + widthSave / 2 - heightSave / 2);
                    dashControl.SetValue(Canvas.TopProperty, (double)dashControl.GetValue(Canvas.TopProperty) - widthSave / 2 + heightSave / 2);

                }
                else if (Math.Abs((double)rotate.GetValue(RotateTransform.AngleProperty) % 180) == 0)
                {
                    dashControl.SetValue(Canvas.LeftProperty, (double)dashControl.GetValue(Canvas.LeftProperty) + widthSave / 2 - heightSave / 2);
                    dashControl.SetValue(Canvas.TopProperty, (double)dashControl.GetValue(Canvas.TopProperty) - widthSave / 2 + heightSave / 2);
                }

            }
            else if (dashControl is DashLine)
            {
                //对称距离
                double moveLengthX = ((double)item.GetValue(Line.X1Property) - (double)item.GetValue(Line.X2Property)) / 2;
                // moveLengthX is half of X1 minus X2, and moveLengthY is half of Y2 minus Y1. With
                // these, tempX and tempY become the midpoint ((X1+X2)/2, (Y1+Y2)/2), which stays
                // fixed as the pivot.
                double moveLengthY = ((double)item.GetValue(Line.Y2Property) - (double)item.GetValue(Line.Y1Property)) / 2;

                double tempX = (double)item.GetValue(Line.X1Property) - moveLengthX;
                double tempY = (double)item.GetValue(Line.Y1Property) + moveLengthY;

                /**** 逆时针旋转的公式
                 * x1 = (x0-x_center)*cos+(y0-y_center)*sin+x_center
                 * y1=-(x0-x_center)*sin+(y0-y_center)*cos+y_center
                 * x_center=x0,y_center=y0
                 */
                double x1 = -moveLengthY;
                // The half-vector is turned a quarter turn, and the end points are placed
                // symmetrically on either side of the midpoint. Example: (0,0)-(10,0) gives
                // midpoint (5,0), x1 0 and y1 -5, so the line becomes (5,5)-(5,-5), with the same
                // length and center.
                double y1 = moveLengthX;

                // The Line's own coordinates are set first, then the same four values go to the
                // DashLine frame so the frame matches the line.
                item.SetValue(Line.X1Property, tempX + x1);
                item.SetValue(Line.Y1Property, tempY - y1);
                item.SetValue(Line.X2Property, tempX - x1);
                item.SetValue(Line.Y2Property, tempY + y1);

                //设置虚线
                DashLine dashLineOri = ((DashLine)dashControl);
                dashLineOri.X1 = tempX + x1;
                dashLineOri.Y1 = tempY - y1;
                dashLineOri.X2 = tempX - x1;
                dashLineOri.Y2 = tempY + y1;
            }
        }

        /**
         * 右旋90度
         */
        public void Element_RightRotate(UIElement item)
        {
            //获取列阵
            dashRectangles.TryGetValue(item.GetHashCode(), out System.Windows.Controls.UserControl dashControl);
            // Rectangle case: the angle grows by 90 per call and is not wrapped, so four calls
            // from zero give 360. The frame's size swap and the center-keeping shift follow as in
            // Element_LeftRotate.
            if (dashControl is DashRectangle)
            {
                ScaleTransform scale;
                RotateTransform rotate;
                //如果已经用group包装了
                if (item.RenderTransform is TransformGroup transform)
                {
                    //缩放保持不变
                    scale = transform.Children[1] as ScaleTransform;
                    rotate = transform.Children[0] as RotateTransform;

                    double number = (double)rotate.GetValue(RotateTransform.AngleProperty);
                    rotate.SetValue(RotateTransform.AngleProperty, number + 90);

                    double scaleRecord = (double)scale.GetValue(ScaleTransform.ScaleXProperty);
                    scale.SetValue(ScaleTransform.ScaleXProperty, (double)scale.GetValue(ScaleTransform.ScaleYProperty));
                    scale.SetValue(ScaleTransform.ScaleYProperty, scaleRecord);

                    // In the existing-group branch the rotation pivot is recomputed from Width and
                    // Height, and the scale pivot keeps the value it already had.
                    rotate.CenterX = (double)item.GetValue(FrameworkElement.WidthProperty) / 2.0;
                    rotate.CenterY = (double)item.GetValue(FrameworkElement.HeightProperty) / 2.0;
                }
                else
                {
                    transform = new TransformGroup();
                    scale = new ScaleTransform();
                    rotate = new RotateTransform();
                    // A fresh RotateTransform starts at 0, so the first call sets it to 90.
                    rotate.SetValue(RotateTransform.AngleProperty, (double)rotate.GetValue(RotateTransform.AngleProperty) + 90.0);
                    double scaleRecord = (double)scale.GetValue(ScaleTransform.ScaleXProperty);
                    scale.SetValue(ScaleTransform.ScaleXProperty, (double)scale.GetValue(ScaleTransform.ScaleYProperty));
                    scale.SetValue(ScaleTransform.ScaleYProperty, scaleRecord);
                    rotate.CenterX = (double)item.GetValue(FrameworkElement.WidthProperty) / 2.0;
                    rotate.CenterY = (double)item.GetValue(FrameworkElement.HeightProperty) / 2.0;
                    transform.Children.Add(rotate);
                    transform.Children.Add(scale);
                }
                item.RenderTransform = transform;
                double widthSave = dashControl.Width;
                double heightSave = dashControl.Height;


                dashControl.Width = heightSave;
                dashControl.Height = widthSave;


                // For 90 or 270, % 180 gives 90; for 180 or 360 it gives 0. Either way the frame
                // is shifted so its center stays put.
                if (Math.Abs((double)rotate.GetValue(RotateTransform.AngleProperty) % 180) == 90)
                {
                    dashControl.SetValue(Canvas.LeftProperty, (double)dashControl.GetValue(Canvas.LeftProperty) + widthSave / 2 - heightSave / 2);
                    dashControl.SetValue(Canvas.TopProperty, (double)dashControl.GetValue(Canvas.TopProperty) - widthSave / 2 + heightSave / 2);

                }
                else if (Math.Abs((double)rotate.GetValue(RotateTransform.AngleProperty) % 180) == 0)
                {
                    dashControl.SetValue(Canvas.LeftProperty, (double)dashControl.GetValue(Canvas.LeftProperty) + widthSave / 2 - heightSave / 2);
                    dashControl.SetValue(Canvas.TopProperty, (double)dashControl.GetValue(Canvas.TopProperty) - widthSave / 2 + heightSave / 2);
                }

            }
            else if (dashControl is DashLine)
            {
                //对称距离
                double moveLengthX = ((double)item.GetValue(Line.X1Property) - (double)item.GetValue(Line.X2Property)) / 2;
                // tempX and tempY below become the midpoint of the two end points, which stays
                // fixed while the end points move.
                double moveLengthY = ((double)item.GetValue(Line.Y2Property) - (double)item.GetValue(Line.Y1Property)) / 2;

                double tempX = (double)item.GetValue(Line.X1Property) - moveLengthX;
                double tempY = (double)item.GetValue(Line.Y1Property) + moveLengthY;

                /**** 逆时针旋转的公式
                 * x1 = (x0-x_center)*cos+(y0-y_center)*sin+x_center
                 * y1=-(x0-x_center)*sin+(y0-y_center)*cos+y_center
                 * x_center=x0,y_center=y0
                 */
                double x1 = -moveLengthY;
                double y1 = moveLengthX;

                // The Line and its DashLine frame get the same four coordinates, so the frame
                // follows the line.
                item.SetValue(Line.X1Property, tempX + x1);
                item.SetValue(Line.Y1Property, tempY - y1);
                item.SetValue(Line.X2Property, tempX - x1);
                item.SetValue(Line.Y2Property, tempY + y1);

                //设置虚线
                DashLine dashLineOri = ((DashLine)dashControl);
                dashLineOri.X1 = tempX + x1;
                dashLineOri.Y1 = tempY - y1;
                dashLineOri.X2 = tempX - x1;
                dashLineOri.Y2 = tempY + y1;
            }
        }

        //主window右键标签属性设置
        private void LabelProperty_Click(object sender, RoutedEventArgs e)
        {
            // Passes sender and arguments unchanged to LabelSet_Click.
            LabelSet_Click(sender, e);
        }

        /**
         * 右键删除
         */
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // rightClickObject is set by edit_zoom_MouseRightButtonDown; when it is null, nothing
            // is deleted.
            if (rightClickObject != null)
            {
                UIElement uiElement = rightClickObject as UIElement;
                // Each created element above the deleted one, and its frame, moves down one z
                // level, closing the gap. Example: levels 1, 2, 3 with level 2 deleted leave 1 and
                // 2.
                int nowIndex = Panel.GetZIndex(uiElement);
                foreach (UIElement item in createdElments)
                {
                    if (Panel.GetZIndex(item) > nowIndex)
                    {
                        // Frames are found by the element's hash code. An element missing from
                        // dashRectangles gives a null aboveFrame here.
                        dashRectangles.TryGetValue(item.GetHashCode(), out System.Windows.Controls.UserControl aboveFrame);
                        Panel.SetZIndex(item, Panel.GetZIndex(item) - 1);
                        Panel.SetZIndex(aboveFrame, Panel.GetZIndex(aboveFrame) - 1);
                    }
                }
                // The counter drops with the shift above, so the next paste at nowZindex + 1
                // leaves no gap.
                nowZindex--;
                //获取列阵
                dashRectangles.TryGetValue(uiElement.GetHashCode(), out System.Windows.Controls.UserControl dashControl);
                //删除元素
                main_canvas.Children.Remove(uiElement);
                //删除列阵
                main_canvas.Children.Remove(dashControl);
                // Element and frame leave the canvas before ShowDBButton and saveHistory run. The
                // selection is then cleaned, and rightClickObject is cleared so a repeated delete
                // finds nothing.
                ShowDBButton();
                //保存到历史记录当中
                saveHistory();
                //如果在被选择的元素中也删除
                chosedElments.Remove(uiElement);
                rightClickObject = null;
            }
        }

        /*
         * 右键粘贴
         */
        private void Paste_Click(object sender, RoutedEventArgs e)
        {
            // copyModel and dashModel are set by Copy_Click or Cut_Click; before either has run,
            // pasting does nothing.
            if (copyModel != null)
            {
                UIElement copy = CopyUtil.MyCopyUIelement(copyModel);
                UserControl frame = (UserControl)CopyUtil.MyCopyUIelement(dashModel);
                // Clone and frame share the new level nowZindex + 1, and the counter is raised to
                // that level.
                Panel.SetZIndex(copy, nowZindex + 1);
                Panel.SetZIndex(frame, nowZindex + 1);
                nowZindex++;
                // The element moves by the distance from the frame's old Left/Top to the click
                // point, which keeps the element's offset inside the frame. This reads the frame's
                // old position, so the frame is moved only afterwards. Example: element Left 12,
                // frame Left 10, click X 100 gives element 102 and frame 100.
                copy.SetValue(Canvas.LeftProperty, (double)copy.GetValue(Canvas.LeftProperty) + rightClickPoint.X - (double)frame.GetValue(Canvas.LeftProperty));
                copy.SetValue(Canvas.TopProperty, (double)copy.GetValue(Canvas.TopProperty) + rightClickPoint.Y - (double)frame.GetValue(Canvas.TopProperty));
                frame.SetValue(Canvas.LeftProperty, rightClickPoint.X);
                frame.SetValue(Canvas.TopProperty, rightClickPoint.Y);
                // The clone goes into createdElments, which the z shuffles of delete and cut walk.
                // Its frame goes into dashRectangles under the clone's hash code, the key the
                // other handlers look up.
                main_canvas.Children.Add(copy);
                main_canvas.Children.Add(frame);
                createdElments.Add(copy);
                dashRectangles.Add(copy.GetHashCode(), frame);
                // Data-grid clones get initDataGrid once they are on the canvas.
                if (copy is IDataGrid grid)
                {
                    initDataGrid(grid);
                }
            }

        }

        /// <summary>
        /// Pastes like Paste_Click but ignores the click point. Clone and frame each move 5 units
        /// right and down from the positions they carry, so the offset between them is unchanged.
        /// </summary>
        private void PasteOffset_Click(object sender, RoutedEventArgs e)
        {
            if (copyModel != null)
            {
                UIElement copy = CopyUtil.MyCopyUIelement(copyModel);
                UserControl frame = (UserControl)CopyUtil.MyCopyUIelement(dashModel);
                Panel.SetZIndex(copy, nowZindex + 1);
                Panel.SetZIndex(frame, nowZindex + 1);
                nowZindex++;
                copy.SetValue(Canvas.LeftProperty, (double)copy.GetValue(Canvas.LeftProperty) + 5);
                copy.SetValue(Canvas.TopProperty, (double)copy.GetValue(Canvas.TopProperty) + 5);
                frame.SetValue(Canvas.LeftProperty, (double)frame.GetValue(Canvas.LeftProperty) + 5);
                frame.SetValue(Canvas.TopProperty, (double)frame.GetValue(Canvas.TopProperty) + 5);
                main_canvas.Children.Add(copy);
                main_canvas.Children.Add(frame);
                createdElments.Add(copy);
                dashRectangles.Add(copy.GetHashCode(), frame);
            }

        }

        /// <summary>
        /// Copy only stores references to the element and its frame. The clone is made in Paste_Click
        /// or PasteOffset_Click.
        /// </summary>
        private void Copy_Click(object sender, RoutedEventArgs e)
        {

            // One selected element takes priority. With zero or several selected, the
            // right-clicked element is used, and with neither nothing is stored.
            if (chosedElments.Count == 1)
            {
                foreach (UIElement item in chosedElments)
                {
                    dashRectangles.TryGetValue(item.GetHashCode(), out System.Windows.Controls.UserControl dashControl);
                    // Only references are stored here. The postfix increments give the element the
                    // current nowZindex and the frame the next level, leaving the counter two
                    // higher: from 5, the element gets 5, the frame 6, and the counter ends at 7.
                    copyModel = item;
                    dashModel = dashControl;
                    Panel.SetZIndex(copyModel, nowZindex++);
                    Panel.SetZIndex(dashModel, nowZindex++);
                }
            }
            else if (rightClickObject != null)
            {
                UIElement uiElement = rightClickObject as UIElement;
                dashRectangles.TryGetValue(uiElement.GetHashCode(), out System.Windows.Controls.UserControl dashControl);
                copyModel = uiElement;
                dashModel = dashControl;
                Panel.SetZIndex(copyModel, nowZindex++);
                Panel.SetZIndex(dashModel, nowZindex++);
            }
        }

        /*
       * 右键剪切
       */
        private void Cut_Click(object sender, RoutedEventArgs e)
        {
            // Same target choice as Copy_Click: the single selected element first, otherwise the
            // right-clicked one.
            if (chosedElments.Count == 1)
            {
                foreach (UIElement item in chosedElments)
                {
                    //当前点元素的z坐标
                    int nowIndex = Panel.GetZIndex(item);
                    foreach (UIElement item1 in createdElments)
                    {
                        if (Panel.GetZIndex(item1) > nowIndex)
                        {
                            dashRectangles.TryGetValue(item1.GetHashCode(), out System.Windows.Controls.UserControl aboveFrame);
                            Panel.SetZIndex(item1, Panel.GetZIndex(item1) - 1);
                            Panel.SetZIndex(aboveFrame, Panel.GetZIndex(aboveFrame) - 1);
                        }
                    }
                    // The decrement and the two postfix increments leave nowZindex one higher than
                    // before the cut. Example: 5 drops to 4, the element gets 4, the frame 5, and
                    // the counter ends at 6.
                    nowZindex--;
                    //获取列阵
                    dashRectangles.TryGetValue(item.GetHashCode(), out System.Windows.Controls.UserControl dashControl);
                    copyModel = item;
                    dashModel = dashControl;
                    Panel.SetZIndex(copyModel, nowZindex++);
                    Panel.SetZIndex(dashModel, nowZindex++);
                    //删除元素
                    main_canvas.Children.Remove(item);
                    //删除列阵
                    main_canvas.Children.Remove(dashControl);
                    //保存到历史记录当中
                    saveHistory();
                }
                // The cut element was the only one selected; like 删除, it leaves the selection,
                // and a later shortcut does not find it as the right-clicked element.
                chosedElments.Clear();
                rightClickObject = null;
            }
            else if (rightClickObject != null)
            {
                // Right-click path, used when zero or several elements are selected: the same z
                // shuffle, counter steps and removal. Only the cut element leaves the selection;
                // other selected elements stay.
                UIElement uiElement = rightClickObject as UIElement;
                int nowIndex = Panel.GetZIndex(uiElement);
                foreach (UIElement item in createdElments)
                {
                    if (Panel.GetZIndex(item) > nowIndex)
                    {
                        dashRectangles.TryGetValue(item.GetHashCode(), out System.Windows.Controls.UserControl aboveFrame);
                        Panel.SetZIndex(item, Panel.GetZIndex(item) - 1);
                        Panel.SetZIndex(aboveFrame, Panel.GetZIndex(aboveFrame) - 1);
                    }
                }
                nowZindex--;
                //获取列阵
                dashRectangles.TryGetValue(uiElement.GetHashCode(), out System.Windows.Controls.UserControl dashControl);
                copyModel = uiElement;
                dashModel = dashControl;
                Panel.SetZIndex(copyModel, nowZindex++);
                Panel.SetZIndex(dashModel, nowZindex++);
                //删除元素
                main_canvas.Children.Remove(uiElement);
                //删除列阵
                main_canvas.Children.Remove(dashControl);
                //保存到历史记录当中
                saveHistory();
                //如果在被选择的元素中也删除
                chosedElments.Remove(uiElement);
                rightClickObject = null;
            }
        }

        /**
         * 鼠标右键
         */
        private void edit_zoom_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Recorded in main_canvas coordinates on each right press; Paste_Click puts the pasted
            // frame's top-left corner at this point.
            rightClickPoint = e.GetPosition(main_canvas);
            //如果选择多个直接终止...等待重新选择
            if (chosedElments.Count != 1)
            {
                // The topmost hit wins. Among equal z-indices, the first hit in Children order is
                // kept. When nothing is under the click it is null, which disables delete and copy
                // of a clicked element.
                rightClickObject = ElementAt(rightClickPoint);
            }
            else
            {
                //选择元素只有一个
                rightClickObject = chosedElments.ElementAt(0);
            }
        }

        /**
        *打印设置点击事件
        */
        private void printset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog receives the window's printer, record and data settings by field
                // assignment, and they come back only if it closes with closeType 1.
                print_dialog = new PrintWin();
                print_dialog.PrinterName = this.printerName;
                // With this window as Owner, the dialog stays above it, and CenterOwner centers it
                // there.
                print_dialog.Owner = this;
                print_dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                print_dialog.ResizeMode = ResizeMode.NoResize;


                //传值
                print_dialog.dpuIsChecked = this.dpuIsChecked;
                print_dialog.dpucurrentDT = this.dpucurrentDT;
                print_dialog.dpuDTS = this.dpuDTS;
                print_dialog.dpuCurrentCL = this.dpuCurrentCL;
                print_dialog.dpums1 = this.dpums1;
                print_dialog.dpums2 = this.dpums2;
                print_dialog.dpuCurrentFilePath = this.dpuCurrentFilePath;
                print_dialog.dpuSelectIndex = this.dpuSelectIndex;



                print_dialog.dpuSS = this.dpuSS;

                print_dialog.isDB = isDB;
                print_dialog.copies = copies;
                print_dialog.recordSet = recordSet;
                print_dialog.printRecords = printRecords;
                print_dialog.isRFID = isRFID;
                print_dialog.RotateBtn = RotateBtn;
                // main_canvas and dashRectangles are reference types, so the dialog receives the
                // live canvas and frame map, not copies.
                print_dialog.main_canvas = main_canvas;
                print_dialog.dashRectangles = dashRectangles;
                // getScaleCondition runs before scaleRate is read, so any value it sets there
                // reaches the dialog.
                getScaleCondition();
                print_dialog.scaleRate = scaleRate;
                print_dialog.isContainImage = isContainImage;
                print_dialog.DefaultPath = DefaultPath;
                print_dialog.lengthScale = lengthScale;
                // ShowDialog returns false both on cancel and when the window closes without
                // DialogResult true, so the dialog's closeType decides whether to print.
                if (print_dialog.ShowDialog() == false)
                {
                    if (print_dialog.closeType == 1)
                    {
                        //点击打印按键是一样的道理
                        isDB = print_dialog.isDB;
                        copies = print_dialog.copies;
                        recordSet = print_dialog.recordSet;
                        printRecords = print_dialog.printRecords;

                        dpuIsChecked = print_dialog.dpuIsChecked;
                        dpucurrentDT = print_dialog.dpucurrentDT;
                        dpuDTS = print_dialog.dpuDTS;
                        dpuCurrentCL = print_dialog.dpuCurrentCL;
                        dpums1 = print_dialog.dpums1;
                        dpums2 = print_dialog.dpums2;
                        dpuCurrentFilePath = print_dialog.dpuCurrentFilePath;
                        dpuSelectIndex = print_dialog.dpuSelectIndex;

                        isRFID = print_dialog.isRFID;
                        printerName = print_dialog.PrinterName;
                        // The dialog's printer index is applied now and recomputed from
                        // printerName after printing.
                        PrinterList.SelectedIndex = print_dialog.printerIndex;
                        dpuSS = print_dialog.dpuSS;
                        try
                        {
                            // Both branches block in cw.ShowDialog while a background thread
                            // prints. The modal loop keeps the UI dispatcher running, so the
                            // thread's Dispatcher.Invoke calls can execute. The surrounding
                            // try/catch covers only code on this thread, not the thread's body.
                            if (isDB)
                            {
                                CancelWin cw = new CancelWin();
                                cw.Owner = this;
                                cw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                cw.ResizeMode = ResizeMode.NoResize;

                                //异步线程直接运行吧
                                Thread thread = new Thread(delegate ()
                                {
                                    // Each copy prints each selected record in order, and each
                                    // value of printRecords is lowered by one before
                                    // RefreshLabelDisplay. Example: copies 2 and records [1, 3]
                                    // refresh indices 0, 2, 0, 2, four prints in all.
                                    for (int i = 0; i < copies; i++)
                                    {

                                        for (int j = 0; j < printRecords.Count; j++)
                                        {
                                            // RefreshLabelDisplay runs on the worker thread. Only
                                            // the print call is marshalled to the UI thread, where
                                            // it reads ms, PrinterList.Text and the canvas size.
                                            RefreshLabelDisplay(printRecords[j] - 1);
                                            Dispatcher.Invoke(delegate ()
                                            {
                                                PrintCenterUtil.UPrintImage(ms, PrinterList.Text, main_canvas.Width, main_canvas.Height, 1, isRFID);
                                            });

                                        }
                                    }
                                    // After the loops, an Information message is shown on the UI
                                    // thread, then cw is closed through its own dispatcher, which
                                    // ends the wait in cw.ShowDialog.
                                    Dispatcher.Invoke(delegate ()
                                    {
                                        Information information = new Information(Information.PRINT);
                                        information.ShowDialog();
                                    });

                                    // closeType 0 tells cw.ShowDialog below that printing ended by
                                    // itself, so the thread is not aborted.
                                    cw.Dispatcher.Invoke(delegate ()
                                    {
                                        cw.closeType = 0;
                                        cw.Close();
                                    });


                                });
                                // SetApartmentState must come before Start; calling it on a
                                // started thread throws.
                                thread.SetApartmentState(ApartmentState.STA);
                                thread.Start();

                                // If the worker closed cw, closeType is 0 and no abort happens;
                                // closeType 1 aborts the thread.
                                if (cw.ShowDialog() == false)
                                {
                                    if (cw.closeType == 1)
                                    {
                                        // This only runs when the user pressed cancel or closed the
                                        // window. Abort stops the loop between or during labels.
                                        thread.Abort();
                                    }
                                }
                            }
                            else
                            {
                                CancelWin cw = new CancelWin();
                                cw.Owner = this;
                                cw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                cw.ResizeMode = ResizeMode.NoResize;

                                //异步线程直接运行吧
                                Thread thread = new Thread(delegate ()
                                {
                                    // Without database records, each copy refreshes the label with
                                    // no record index and prints once, so copies 3 gives three
                                    // prints.
                                    for (int i = 0; i < copies; i++)
                                    {
                                        RefreshLabelDisplay();
                                        Dispatcher.Invoke(delegate ()
                                        {
                                            PrintCenterUtil.UPrintImage(ms, PrinterList.Text, main_canvas.Width, main_canvas.Height, 1, isRFID);
                                        });
                                    }
                                    Dispatcher.Invoke(delegate ()
                                    {
                                        Information information = new Information(Information.PRINT);
                                        information.ShowDialog();
                                    });
                                    cw.Dispatcher.Invoke(delegate ()
                                    {
                                        cw.closeType = 0;
                                        cw.Close();
                                    });


                                });
                                // Same STA setup, start order and abort-on-cancel handling as in
                                // the database branch.
                                thread.SetApartmentState(ApartmentState.STA);
                                thread.Start();

                                if (cw.ShowDialog() == false)
                                {
                                    if (cw.closeType == 1)
                                    {
                                        thread.Abort();
                                    }
                                }
                            }
                            // After printing or cancel, the combo box is set to the installed
                            // printer whose name equals printerName. If several match, the last
                            // wins; with no match or a null name, index 0 is chosen.
                            int tempIndex = 0;
                            /*
                             * 根据之前打印机的名字选切换到那台打印机
                             */
                            for (int i = 0; i < PrinterSettings.InstalledPrinters.Count; i++)
                            {
                                if (printerName != null && printerName.Equals(PrinterSettings.InstalledPrinters[i]))
                                {
                                    tempIndex = i;
                                }
                            }
                            // This overrides the index taken from the dialog a few lines earlier.
                            PrinterList.SelectedIndex = tempIndex;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                            DealWithExceptionAsync(ex);
                        }
                        finally
                        {
                            // ms is closed in this finally and again in the outer one, whichever
                            // way printing ends.
                            ms?.Close();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors outside the inner printing block, such as building or showing the dialog,
                // are shown in a message box and passed to DealWithExceptionAsync.
                MessageBox.Show(ex.Message);
                DealWithExceptionAsync(ex);
            }
            finally
            {
                ms?.Close();
            }
        }


        /**
         * 获取rfid状态
         */
        public byte GetPrinterRFIDState()
        {
            //查询打印机的标识符
            OpratePrinter.EnumPrinter();
            //sPortName会变为需要的那个打印机的名称 防止在rfid的conf设置界面关闭打印机和读取人先关闭文件后造成崩溃
            string sPortName = null;
            // printerName must be non-null here, since Contains is called on it directly. The
            // branches are tested in order, and the first substring that matches picks the key
            // read from OpratePrinter.printer, which EnumPrinter fills just before. The last
            // branch maps two substrings to one key.
            if (printerName.Contains("2663"))
            {
                /**
                 * 保存不同型号打印机的不同标识符  不同打印机的不同端口名不一样 不可以直接print的SPOOLSS
                 */
                sPortName = (string)OpratePrinter.printer["2663"];
            }
            else if (printerName.Contains("U213"))
            {
                sPortName = (string)OpratePrinter.printer["U213"];
            }
            else if (printerName.Contains("N221"))
            {
                sPortName = (string)OpratePrinter.printer["N221"];

            }
            else if (printerName.Contains("P216"))
            {

                sPortName = (string)OpratePrinter.printer["P216"];

            }
            else if (printerName.ToString().Contains("U313") || printerName.ToString().Contains("3883"))
            {
                sPortName = (string)OpratePrinter.printer["U313"];
            }


            // A null or empty port, covering a name that matches no branch, or a failed ReadFile,
            // falls through to return 2. Otherwise PrinterMessage is refreshed from
            // OpratePrinter.LastRead, and its RFIDState is returned.
            if (!string.IsNullOrEmpty(sPortName))
            {
                //更新PrinterMessage
                if (OpratePrinter.ReadFile(sPortName))
                {
                    PrinterMessage.Init(OpratePrinter.LastRead);
                    Debug.WriteLine("rfidState:" + PrinterMessage.RFIDState);
                    return PrinterMessage.RFIDState;
                }
            }
            return 2;
        }
    }
}
