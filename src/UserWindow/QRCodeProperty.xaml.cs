/*
 * Edits the properties of a QR code element in a dialog. Window_Loaded copies the QRCodeImage
 * settings and the position and size of its UserControl into the fields. The data-source combo
 * picks fixed text (0), bound table columns (1) or a serial set through AdvancedOption (2), and
 * the bound-column list drives a preview of one table row. Confirm_Click writes everything back to
 * image, moves and rescales both the image and rectangle, and regenerates the code. image and
 * rectangle must be set before the window is shown, and currentDT, currentCL and dataIndex must be
 * set when columns are bound.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using EvreLor.IUserControl;
using EvreLor.entity;

namespace EvreLor.UserWindow
{
    /// <summary>
    /// QRCodeProperty.xaml 的交互逻辑
    /// </summary>
    public partial class QRCodeProperty : Window
    {
        /// <summary>
        /// Row of currentDT whose values BindColumnToShow shows in the preview; it must be a valid
        /// row index whenever columns are bound.
        /// </summary>
        public int dataIndex = 0;
        /// <summary>
        /// Set to 1 only at the end of Confirm_Click, so a caller can tell a confirmed edit from
        /// Cancel or the close button, which leave it at 0.
        /// </summary>
        public int closeType;
        /// <summary>
        /// Table that column previews read from; BindColumnToShow needs it non-null as soon as at
        /// least one column is bound.
        /// </summary>
        public DataTable currentDT = null;
        /// <summary>
        /// Column names offered in DTlb when source 1 is picked; while it is null, picking source 1
        /// does nothing.
        /// </summary>
        public List<string> currentCL = null;
        /// <summary>
        /// Element on the canvas whose Canvas.Left, Canvas.Top and Width give the position and size
        /// shown; its Width also stands in for the height, since the code is square.
        /// </summary>
        public UserControl rectangle;
        public QRCodeImage image;
        /// <summary>
        /// Serial settings taken from AdvancedOption; Confirm_Click refuses source 2 while this is
        /// null.
        /// </summary>
        public AdvancedProperty advancedProperty;

        public QRCodeProperty()
        {
            InitializeComponent();
        }

        private void DataSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cmbDataSource = sender as ComboBox;
            // Changes that happen before the window has loaded are ignored.
            if (this.IsLoaded)
            {
                // Source 1 needs currentCL; while it is null, neither the lists nor the preview
                // change.
                if (cmbDataSource.SelectedIndex == 1 && currentCL != null)
                {
                    DSao.Visibility = Visibility.Hidden;
                    foreach (var x in currentCL)
                    {
                        DTlb.Items.Add(x);
                    }
                    // The preview keeps the saved text until a column is bound.
                    DataShow.Text = image.inText;
                }
                else if (cmbDataSource.SelectedIndex == 2)
                {
                    // For the serial source the advanced button reappears and any column bindings
                    // are dropped, since only source 1 uses them.
                    DSao.Visibility = Visibility.Visible;
                    DataShow.Text = image.inText;
                    this.bindColumn.Items.Clear();
                    this.DTlb.Items.Clear();                   
                }
                else if (cmbDataSource.SelectedIndex == 0)
                {
                    // Only this branch checks image for null; the other two read image.inText
                    // directly.
                    if (image != null)
                    {                      
                        DataShow.Text = image.inText;
                    }
                    this.bindColumn.Items.Clear();
                    this.DTlb.Items.Clear();
                }
            }
        }

        private void DTlb_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListBox DTlb = sender as ListBox;
            
            // A column that is already bound is not added again, so each name appears at most once
            // in bindColumn.
            if (DTlb.SelectedItem != null && !this.bindColumn.Items.Contains(DTlb.SelectedItem))
            {
                this.bindColumn.Items.Add(DTlb.SelectedItem);
                BindColumnToShow();
            }
        }

        private void MoveUp_Click(object sender, RoutedEventArgs e)
        {
            int i = bindColumn.SelectedIndex;
            // Swaps the selection with the item above it and keeps it selected. For example, [A,
            // B, C] with C selected becomes [A, C, B] with index 1. The top item or no selection
            // (-1) leaves the order alone.
            if (i > 0)
            {
                string tempString = bindColumn.SelectedItem.ToString();
                bindColumn.Items.RemoveAt(i);
                bindColumn.Items.Insert(i - 1, tempString);
                bindColumn.SelectedIndex = i - 1;
            }
            // The preview is rebuilt even when nothing moved.
            BindColumnToShow();
        }

        private void DeleteC_Click(object sender, RoutedEventArgs e)
        {
            int i = bindColumn.SelectedIndex;
            // -1 means nothing is selected; the list and the preview then stay as they are.
            if (i != -1)
            {
                bindColumn.Items.RemoveAt(i);
                BindColumnToShow();
            }
        }

        /// <summary>
        /// Builds the preview by reading each bound column, in list order, from row dataIndex of
        /// currentDT and joining the values with "+". For example, columns Name and Code over a row
        /// holding "Tom" and "42" give "Tom+42". An unknown column name makes the DataTable indexer
        /// throw.
        /// </summary>
        private void BindColumnToShow()
        {
            List<string> bindColumnList = new List<string>();
            foreach (var x in bindColumn.Items)
            {
                bindColumnList.Add(x.ToString());
            }
            // With no bound columns the preview is emptied before currentDT is touched, so
            // currentDT may be null in that case.
            if (bindColumnList.Count == 0)
            {
                this.DataShow.Text = "";
                return;
            }
            string str = "";
            // Every value but the last gets a trailing "+", which is why the last one is appended
            // separately below.
            for(int i = 0; i < bindColumnList.Count - 1;i++)
            {
                str = str + currentDT.Rows[dataIndex][bindColumnList[i]]?.ToString() + "+";
            }
            str += currentDT.Rows[dataIndex][bindColumnList[bindColumnList.Count - 1]].ToString();
            this.DataShow.Text = str;
        }

        private void DSao_Click(object sender, RoutedEventArgs e)
        {
            AdvancedOption advancedOption = new AdvancedOption();
            advancedOption.Owner = this;
            advancedOption.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            advancedOption.ResizeMode = ResizeMode.NoResize;
            advancedOption.IAP = advancedProperty;
            // ShowDialog returns false whenever DialogResult was not set to true; the result is
            // used only when AdvancedOption also reports closeType 1.
            bool? flag = advancedOption.ShowDialog();
            if (flag == false)
            {
                if (advancedOption.closeType == 1)
                {
                    // The preview shows the first serial; for example, prefix "SN" and valueStart
                    // 100 give "SN100".
                    this.DataShow.Text = advancedOption.IAP.prefix + advancedOption.IAP.valueStart.ToString();
                    advancedProperty = advancedOption.IAP;
                }
            }
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // Empty or malformed numbers keep the dialog open, before anything is changed.
            if (!NumberBoxes.Parse(CanvaLeft, CanvaTop, ControlWidth))
            {
                return;
            }
            // Same index order as DataSource_SelectionChanged: 0 fixed text, 1 bound columns, 2
            // serial. Any other index leaves inText and dataType as they were.
            int currentSource = DataType.SelectedIndex;
            if (currentSource == 0)
            {
                image.inText = this.DataShow.Text;
                image.dataType = 0;
            }
            else if (currentSource == 1)
            {
                // Drops the "+" separators of the preview, so "Tom+42" is stored as "Tom42".
                image.inText = "";
                foreach (string part in this.DataShow.Text.Split('+'))
                {
                    image.inText += part;
                }
                image.dataType = 1;
            }
            else if (currentSource == 2)
            {
                if(advancedProperty == null)
                {
                    // Returns before image has been changed, so the dialog stays open and none of
                    // the settings are saved.
                    MessageBox.Show("请选择高级选项，输入序列号!");
                    return;
                }
                image.inText = this.DataShow.Text;
                image.dataType = 2;
            }
            // The column list is saved for every source; switching to source 0 or 2 clears it, so
            // for those it is stored empty.
            List<string> list = new List<string>();
            foreach(var x in this.bindColumn.Items)
            {
                list.Add(x.ToString());
            }
            image.columnBind = list;
            image.instruction = instruction.Text;
            // Index 0 of Transparent means transparent, the same mapping Window_Loaded uses in
            // reverse.
            if (Transparent.SelectedIndex == 0)
            {
                image.isTransparency = true;
            }
            else
            {
                image.isTransparency = false;
            }
            image.advancedProperty = advancedProperty;
            // Nullable.Value throws if a check box is left in the null (indeterminate) state.
            image.isLock = IsLock.IsChecked.Value;
            image.isPrint = IsPrint.IsChecked.Value;

            // 改变rectangle的属性
            double left; double top;
            double width; double height;
            // Converts display units to canvas units, e.g. 40 with lengthScale 2 becomes 20.
            // Empty text or text such as "1..2", which the key filter still lets through, was
            // turned away by the guard at the top. A QR code is square, so the height is the
            // width.
            left = double.Parse(this.CanvaLeft.Text) / MainWindow.lengthScale;
            top = double.Parse(this.CanvaTop.Text) / MainWindow.lengthScale;
            width = double.Parse(this.ControlWidth.Text) / MainWindow.lengthScale;
            // Height is read from the width box too, so the element stays square whatever
            // ControlHeight holds.
            height = double.Parse(this.ControlWidth.Text) / MainWindow.lengthScale;

            // 获取旧rectangle的宽度
            double oldImageWidth = rectangle.Width;
            // The old height is the old width as well; both serve as divisors of the scale ratio
            // below.
            double oldImageHeight = rectangle.Width;
            // 缩放日位置
            double offsetX = (width - rectangle.Width) / 2;
            // The scale is centred on the image, so a size change of d moves each edge by d/2, and
            // shifting by that half keeps the left and top edges in place. For example, a width
            // going from 20 to 30 gives offsetX 5.
            double offsetY = (height - rectangle.Width) / 2;


            // 旧值
            double oldReLeft = (double)rectangle.GetValue(Canvas.LeftProperty);
            double oldReTop = (double)rectangle.GetValue(Canvas.TopProperty);

            // 前后偏移量
            double oldOffsetX = left - oldReLeft;
            // How far the user moved the element; for example, old left 10 and new left 15 give 5.
            // Together with an offsetX of 5, the image's left in that case grows by 10.
            double oldOffsetY = top - oldReTop;

            // 获取并绑定image的group
            TransformGroup group = image.RenderTransform as TransformGroup;

            // An existing group is read as rotation at index 0 and scale at index 1, the order the
            // else branch builds.
            if (group != null)
            {
                ScaleTransform scaleTransfrom = group.Children[1] as ScaleTransform;
                RotateTransform rotaTransform = group.Children[0] as RotateTransform;

                image.SetValue(Canvas.LeftProperty, (double)image.GetValue(Canvas.LeftProperty) + offsetX + oldOffsetX);
                image.SetValue(Canvas.TopProperty, (double)image.GetValue(Canvas.TopProperty) + offsetY + oldOffsetY);

                // 这里需要调整Canvas的大小
                scaleTransfrom.ScaleX = scaleTransfrom.ScaleX * width / oldImageWidth;
                // Multiplies the current scale by the size ratio; for example, ScaleX 1 with old
                // width 20 and new width 30 becomes 1.5.
                scaleTransfrom.ScaleY = scaleTransfrom.ScaleY * height / oldImageHeight;
                scaleTransfrom.CenterX = image.RenderSize.Width / 2;
                scaleTransfrom.CenterY = image.RenderSize.Height / 2;

                rotaTransform.CenterX = (double)image.GetValue(Canvas.WidthProperty) / 2;
                rotaTransform.CenterY = (double)image.GetValue(Canvas.HeightProperty) / 2;
            }
            else
            {
                // 如果是第一次创建图片，缩放中心点没有调整
                group = new TransformGroup();
                // On the first edit the new transforms start at scale 1 and angle 0, so the scale
                // becomes just the size ratio.
                ScaleTransform scaleTransfrom = new ScaleTransform();
                RotateTransform rotaTransform = new RotateTransform();

                image.SetValue(Canvas.LeftProperty, (double)image.GetValue(Canvas.LeftProperty) + offsetX + oldOffsetX);
                image.SetValue(Canvas.TopProperty, (double)image.GetValue(Canvas.TopProperty) + offsetY + oldOffsetY);

                // 这里需要调整Canvas的大小
                scaleTransfrom.ScaleX = scaleTransfrom.ScaleX * width / oldImageWidth;
                scaleTransfrom.ScaleY = scaleTransfrom.ScaleY * height / oldImageHeight;
                scaleTransfrom.CenterX = image.RenderSize.Width / 2;
                scaleTransfrom.CenterY = image.RenderSize.Height / 2;

                rotaTransform.CenterX = (double)image.GetValue(Canvas.WidthProperty) / 2;
                rotaTransform.CenterY = (double)image.GetValue(Canvas.HeightProperty) / 2;

                // Rotation goes in first and scale second, the indices every later lookup relies
                // on.
                group.Children.Add(rotaTransform);
                group.Children.Add(scaleTransfrom);

            }
            image.RenderTransform = group;



            if (group != null)
            {
                ScaleTransform scaleTransfrom = group.Children[1] as ScaleTransform;
                RotateTransform rotaTransform = group.Children[0] as RotateTransform;

                // Centres both transforms on the rendered size, replacing the rotation centre
                // taken from Width and Height above.
                scaleTransfrom.CenterX = image.RenderSize.Width / 2;
                scaleTransfrom.CenterY = image.RenderSize.Height / 2;

                rotaTransform.CenterX = image.RenderSize.Width / 2;
                rotaTransform.CenterY = image.RenderSize.Height / 2;

                // Adding 360 degrees leaves the orientation unchanged while giving the angle a new
                // value; the two scale lines below write back the values they read.
                rotaTransform.SetValue(RotateTransform.AngleProperty, (double)rotaTransform.GetValue(RotateTransform.AngleProperty) + 360);

                scaleTransfrom.SetValue(ScaleTransform.ScaleXProperty, (double)scaleTransfrom.GetValue(ScaleTransform.ScaleXProperty));
                scaleTransfrom.SetValue(ScaleTransform.ScaleYProperty, (double)scaleTransfrom.GetValue(ScaleTransform.ScaleYProperty));
            }
            else
            {
                group = new TransformGroup();
                ScaleTransform scaleTransfrom = new ScaleTransform();
                RotateTransform rotaTransform = new RotateTransform();

                rotaTransform.SetValue(RotateTransform.AngleProperty, (double)rotaTransform.GetValue(RotateTransform.AngleProperty) + 360);

                scaleTransfrom.SetValue(ScaleTransform.ScaleXProperty, (double)scaleTransfrom.GetValue(ScaleTransform.ScaleXProperty));
                scaleTransfrom.SetValue(ScaleTransform.ScaleYProperty, (double)scaleTransfrom.GetValue(ScaleTransform.ScaleYProperty));

                rotaTransform.CenterX = (double)image.GetValue(Canvas.WidthProperty) / 2;
                rotaTransform.CenterY = (double)image.GetValue(Canvas.HeightProperty) / 2;

                scaleTransfrom.CenterX = image.RenderSize.Width / 2;
                scaleTransfrom.CenterY = image.RenderSize.Height / 2;

                group.Children.Add(rotaTransform);
                group.Children.Add(scaleTransfrom);
            }
            image.RenderTransform = group;

            // Canvas.WidthProperty is the FrameworkElement.WidthProperty that Canvas inherits, so
            // these lines set the rectangle's own Width and Height.
            rectangle.SetValue(Canvas.LeftProperty, left);
            rectangle.SetValue(Canvas.TopProperty, top);
            rectangle.SetValue(Canvas.WidthProperty, width);
            rectangle.SetValue(Canvas.HeightProperty, height);


            // Regenerates the QR picture from the inText and options set above.
            image.CreateQRcode();
            this.Close();
            // Runs after Close, so closeType is 1 by the time the handler returns.
            this.closeType = 1;
        }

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

        /// <summary>
        /// Fills the fields from image and rectangle, multiplying canvas units by lengthScale for
        /// display; for example, width 20 with lengthScale 2 shows 40.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DataType.SelectedIndex = image.dataType;
            advancedProperty = image.advancedProperty;
            this.DataShow.Text = image.inText;
            this.CanvaLeft.Text = ((double)rectangle.GetValue(Canvas.LeftProperty) * MainWindow.lengthScale).ToString();
            this.CanvaTop.Text = ((double)rectangle.GetValue(Canvas.TopProperty) * MainWindow.lengthScale).ToString();
            this.ControlWidth.Text = (rectangle.Width * MainWindow.lengthScale).ToString();
            // The height box shows the width, matching the square size Confirm_Click writes.
            this.ControlHeight.Text = (rectangle.Width * MainWindow.lengthScale).ToString();
            this.IsLock.IsChecked = image.isLock;
            this.IsPrint.IsChecked = image.isPrint;
            this.Transparent.SelectedIndex = image.isTransparency ? 0 : 1;
            this.instruction.Text = image.instruction;
            // Bound columns are restored only for source 1; the other sources start with an empty
            // list.
            if (image.dataType == 1)
            {
                foreach (string column in image.columnBind)
                {
                    this.bindColumn.Items.Add(column);
                }
            }
        }

        /// <summary>
        /// Limits the number boxes to digits. Any key pressed with Shift held is suppressed. Apart
        /// from the two digit rows, Delete, Backspace, Tab, Enter and the keypad decimal point,
        /// every key is marked handled. That blocks the main-row period, minus and the arrow keys,
        /// so negative values cannot be typed.
        /// </summary>
        private void Num_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool isShiftDown = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            if (isShiftDown)
            {
                e.Handled = true;
                return;
            }
            if ((e.Key >= Key.D0 && e.Key <= Key.D9)
                || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                || (e.Key == Key.Delete || e.Key == Key.Back || e.Key == Key.Tab || e.Key == Key.Enter || e.Key == Key.Decimal))
            {
            }
            else
            {
                e.Handled = true;
            }
        }
    }
}
