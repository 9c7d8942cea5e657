/*
 * Edits the properties of a CodeBarImage element and of the rectangle that frames it on a canvas.
 * Window_Loaded copies the image's fields, and the rectangle's position and size multiplied by
 * MainWindow.lengthScale, into the controls. The data-type choice switches between fixed text,
 * columns bound from row dataIndex of currentDT, and a serial value set through an AdvancedOption
 * dialog. Confirm_Click writes the values back, moves and rescales the image, resizes the
 * rectangle, calls CreateCodeBar and sets closeType to 1. The caller must set image and rectangle
 * before showing the window, and currentCL and currentDT before binding is chosen.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Windows.Input;
using EvreLor.IUserControl;
using EvreLor.entity;

namespace EvreLor.UserWindow
{
    /// <summary>
    /// CodeBarProperty.xaml 的交互逻辑
    /// </summary>
    public partial class CodeBarProperty : Window
    {
        /// <summary>
        /// Row of currentDT whose values BindColumnToShow joins into the preview text.
        /// </summary>
        public int dataIndex = 0;
        public DataTable currentDT = null;
        /// <summary>
        /// Column names offered in DTlb when the binding data type is selected; when null, that
        /// choice changes nothing.
        /// </summary>
        public List<string> currentCL = null;
        /// <summary>
        /// Stays 0 on cancel or a closed window, and becomes 1 only at the end of a completed
        /// Confirm_Click.
        /// </summary>
        public int closeType = 0;
        /// <summary>
        /// Element whose Canvas.Left, Canvas.Top, Width and Height are shown and edited here, in
        /// canvas units.
        /// </summary>
        public UserControl rectangle;
        /// <summary>
        /// Must be non-null before the window loads, because Window_Loaded reads its fields
        /// directly.
        /// </summary>
        public CodeBarImage image;
        /// <summary>
        /// Serial settings, taken from the image on load, replaced by a confirmed AdvancedOption
        /// dialog, and required by Confirm_Click when the serial type is chosen.
        /// </summary>
        public AdvancedProperty advancedProperty;



        public CodeBarProperty()
        {
            InitializeComponent();
        }

        private void DataSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox c = sender as ComboBox;
                // Ignores selection changes raised before the window has loaded.
                if (IsLoaded)
                {
                    //选择绑定数据
                    if (c.SelectedIndex == 1 && currentCL != null) 
                    {
                        // Binding mode hides the serial button and lists the available columns,
                        // while the preview keeps the image's current text until a column is
                        // added.
                        DSao.Visibility = Visibility.Hidden;
                        foreach (string cs in currentCL)
                        {
                            DTlb.Items.Add(cs);
                        }
                        DataShow.Text = image.inText;
                    }
                    //绑定序列
                    else if (c.SelectedIndex == 2)
                    {
                        // Serial mode shows the button that opens the advanced options and empties
                        // both column lists.
                        DSao.Visibility = Visibility.Visible;
                        DataShow.Text = image.inText;
                        bindColumn.Items.Clear();
                        DTlb.Items.Clear();
                    }
                    //固定数据
                    else if (c.SelectedIndex == 0)
                    {
                        // This is the only branch that checks image for null before reading
                        // inText.
                        if (image != null)
                        {
                            this.DataShow.Text = image.inText;
                        }
                        bindColumn.Items.Clear();
                        DTlb.Items.Clear();
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        private void DTlb_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListBox c = sender as ListBox;
            // A column can appear only once in bindColumn, so a second double-click on it does
            // nothing.
            if (c.SelectedItem != null && !bindColumn.Items.Contains(c.SelectedItem))
            {
                bindColumn.Items.Add(c.SelectedItem);
                BindColumnToShow();
            }
        }

        private void MoveUp_Click(object sender, RoutedEventArgs e)
        {
            // Moves the selected column one place earlier; for example, the item at index 2 goes
            // to index 1 and stays selected. Index 0 or no selection (-1) leaves the list as it
            // is.
            int index = bindColumn.SelectedIndex;
            if (index > 0)
            {
                string text = bindColumn.SelectedItem.ToString();
                bindColumn.Items.RemoveAt(index);
                bindColumn.Items.Insert(index - 1, text);
                bindColumn.SelectedIndex = index - 1;
            }
            // The preview is rebuilt even when nothing moved, because order decides the joined
            // text.
            BindColumnToShow();
        }

        private void DeleteC_Click(object sender, RoutedEventArgs e)
        {
            int index = bindColumn.SelectedIndex;
            if (index != -1)
            {
                bindColumn.Items.RemoveAt(index);
                BindColumnToShow();
            }
        }

        /// <summary>
        /// Joins the values of the bound columns from row dataIndex of currentDT in list order,
        /// with '+' between them. For example, columns A and B holding "12" and "X" give "12+X". A
        /// column missing from the table makes the row indexer throw.
        /// </summary>
        private void BindColumnToShow()
        {
            try
            {
                List<string> bindList = new List<string>();
                foreach (object cs in bindColumn.Items)
                {
                    bindList.Add(cs.ToString());
                }
                // With no bound columns, the preview is cleared instead of reading the table.
                if (bindList.Count == 0)
                {
                    DataShow.Text = "";
                    return;
                }
                string text = "";
                for (int i = 0; i < bindList.Count - 1; i++)
                {
                    text += currentDT.Rows[dataIndex][bindList[i]]?.ToString() + '+';
                }
                // The last value gets no trailing '+', so the separators number one fewer than the
                // columns.
                text += currentDT.Rows[dataIndex][bindList[bindList.Count - 1]].ToString();
                DataShow.Text = text;
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void DSao_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the options modally over this window, starting from the current serial
                // settings.
                AdvancedOption aop = new AdvancedOption();
                aop.Owner = this;
                aop.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                aop.ResizeMode = ResizeMode.NoResize;
                aop.IAP = advancedProperty;
                bool? result = aop.ShowDialog();
                // The preview and settings change only when the dialog returns false with
                // closeType 1. For example, prefix "A" with valueStart 7 shows "A7".
                if (result == false)
                {
                    if (aop.closeType == 1)
                    {
                        DataShow.Text = aop.IAP.prefix + aop.IAP.valueStart.ToString();
                        this.advancedProperty = aop.IAP;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        //确认
        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Empty or malformed numbers keep the dialog open, before anything is changed.
                if (!NumberBoxes.Parse(CanvaLeft, CanvaTop, ControlWidth, ControlHeight))
                {
                    return;
                }
                // The branches follow the same index order as DataSource_SelectionChanged: 0
                // fixed, 1 bound, 2 serial.
                int imageSelectIndex = DataType.SelectedIndex;
                if (imageSelectIndex == 0)
                {
                    image.inText = this.DataShow.Text;
                    image.dataType = 0;//固定数据
                }
                else if (imageSelectIndex == 1)
                {
                    image.inText = "";
                    // Removes the '+' separators from the preview, so "12+X" is stored as "12X".
                    foreach (string cs in DataShow.Text.Split(new char[] { '+' }))
                    {
                        image.inText += cs;
                    }
                    image.dataType = 1;//绑定数据
                }
                else if (imageSelectIndex == 2)
                {
                    // The serial type is refused before any image field changes, and the dialog
                    // stays open.
                    if (advancedProperty == null)
                    {
                        MessageBox.Show("请选择高级选项，输入序列号!");
                        return;
                    }
                    image.inText = DataShow.Text;
                    image.dataType = 2;//序列号
                }
                //绑定数据
                List<string> bindList = new List<string>();
                // The column list is saved whatever the data type, so Window_Loaded can restore it
                // when the type is 1.
                foreach (object cs in bindColumn.Items)
                {
                    bindList.Add(cs.ToString());
                }
                image.columnBind = bindList;
                image.instruction = instruction.Text;
                //透底
                if (Transparent.SelectedIndex == 0) { image.isTransparency = true; }
                else { image.isTransparency = false; }
                image.advancedProperty = advancedProperty;
                image.codeSystem = codeSystem.SelectedIndex;
                image.isShowString = (bool)IsShowString.IsChecked;
                image.isLock = (bool)IsLock.IsChecked;
                image.isPrint = (bool)IsPrint.IsChecked;
                // Turns the displayed numbers back into canvas units, the inverse of
                // Window_Loaded. With lengthScale 2, a left of "100" becomes 50.
                double x = double.Parse(this.CanvaLeft.Text) / MainWindow.lengthScale, y = double.Parse(this.CanvaTop.Text) / MainWindow.lengthScale, w = double.Parse(this.ControlWidth.Text) / MainWindow.lengthScale, h = double.Parse(this.ControlHeight.Text) / MainWindow.lengthScale;
                double rw = rectangle.Width, rh = rectangle.Height;
                double rx = (double)rectangle.GetValue(Canvas.LeftProperty), ry = (double)rectangle.GetValue(Canvas.TopProperty);
                // dw and dh are half the change in size, because the scale below is applied about
                // the image's centre; dx and dy are the move of the top-left corner.
                double dw = (w - rectangle.Width) / 2, dh = (h - rectangle.Height) / 2;
                double dx = x - rx, dy = y - ry;
                TransformGroup group = image.RenderTransform as TransformGroup;
                if (group != null)
                {
                    // The group must hold the rotation at index 0 and the scale at index 1; the
                    // else branch below builds it in that order.
                    ScaleTransform scaleTransform = group.Children[1] as ScaleTransform;
                    RotateTransform rotateTransform = group.Children[0] as RotateTransform;
                    image.SetValue(Canvas.LeftProperty, ((double)image.GetValue(Canvas.LeftProperty)) + dw + dx);
                    image.SetValue(Canvas.TopProperty, ((double)image.GetValue(Canvas.TopProperty)) + dh + dy);
                    // Scales by the ratio of new to old rectangle size; for example, width 100 to
                    // 150 with ScaleX 1 gives 1.5.
                    scaleTransform.ScaleX = scaleTransform.ScaleX * w / rw;
                    scaleTransform.ScaleY = scaleTransform.ScaleY * h / rh;

                    scaleTransform.CenterX = image.RenderSize.Width / 2;
                    scaleTransform.CenterY = image.RenderSize.Height / 2;
                    rotateTransform.CenterX = (double)image.GetValue(Canvas.WidthProperty) / 2;
                    rotateTransform.CenterY = (double)image.GetValue(Canvas.HeightProperty) / 2;
                }
                else
                {
                    // Without a transform group, only the position follows the edit; the image is
                    // not rescaled here.
                    image.SetValue(Canvas.LeftProperty, ((double)image.GetValue(Canvas.LeftProperty)) + dw + dx);
                    image.SetValue(Canvas.TopProperty, ((double)image.GetValue(Canvas.TopProperty)) + dh + dy);
                }
                image.RenderTransform = group;

                if (group != null)
                {
                    ScaleTransform scaleTransform = group.Children[1] as ScaleTransform;
                    RotateTransform rotateTransform = group.Children[0] as RotateTransform;
                    scaleTransform.CenterX = image.RenderSize.Width / 2;
                    scaleTransform.CenterY = image.RenderSize.Height / 2;
                    rotateTransform.CenterX = image.RenderSize.Width / 2;
                    rotateTransform.CenterY = image.RenderSize.Height / 2;
                    // Adding 360 degrees leaves the visible orientation unchanged, and the scale
                    // values are written back as they are.
                    rotateTransform.SetValue(RotateTransform.AngleProperty, (double)rotateTransform.GetValue(RotateTransform.AngleProperty) + 360);
                    scaleTransform.SetValue(ScaleTransform.ScaleXProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleXProperty));
                    scaleTransform.SetValue(ScaleTransform.ScaleYProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleYProperty));
                }
                else
                {
                    // A new group starts at angle 360 and scale 1, with the rotation first and the
                    // scale second.
                    group = new TransformGroup();
                    ScaleTransform scaleTransform = new ScaleTransform();
                    RotateTransform rotateTransform = new RotateTransform();
                    rotateTransform.SetValue(RotateTransform.AngleProperty, (double)rotateTransform.GetValue(RotateTransform.AngleProperty) + 360);
                    scaleTransform.SetValue(ScaleTransform.ScaleXProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleXProperty));
                    scaleTransform.SetValue(ScaleTransform.ScaleYProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleYProperty));
                    rotateTransform.CenterX = (double)image.GetValue(Canvas.WidthProperty) / 2;
                    rotateTransform.CenterY = (double)image.GetValue(Canvas.HeightProperty) / 2;
                    scaleTransform.CenterX = image.RenderSize.Width / 2;
                    scaleTransform.CenterY = image.RenderSize.Height / 2;
                    group.Children.Add(rotateTransform);
                    group.Children.Add(scaleTransform);
                }
                image.RenderTransform = group;
                // The rectangle takes the entered geometry only after the image has been adjusted,
                // because the steps above read its old size and position.
                rectangle.SetValue(Canvas.LeftProperty, x);
                rectangle.SetValue(Canvas.TopProperty, y);
                rectangle.SetValue(Canvas.WidthProperty, w);
                rectangle.SetValue(Canvas.HeightProperty, h);
                // Rebuilds the image once all of its properties and transforms are set.
                image.CreateCodeBar();
                Close();
                closeType = 1;
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without writing anything back, so closeType stays 0.
            Close();
        }
        private void Help_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Restores the dialog from the image; the rectangle's geometry is multiplied by
                // lengthScale for display.
                DataType.SelectedIndex = image.dataType;
                this.advancedProperty = image.advancedProperty;
                this.DataShow.Text = image.inText;
                this.CanvaLeft.Text = ((double)rectangle.GetValue(Canvas.LeftProperty) * MainWindow.lengthScale).ToString();
                this.CanvaTop.Text = ((double)rectangle.GetValue(Canvas.TopProperty) * MainWindow.lengthScale).ToString();
                this.ControlWidth.Text = (rectangle.Width * MainWindow.lengthScale).ToString();
                this.ControlHeight.Text = (rectangle.Height * MainWindow.lengthScale).ToString();
                this.codeSystem.SelectedIndex = image.codeSystem;
                this.IsLock.IsChecked = image.isLock;
                this.IsPrint.IsChecked = image.isPrint;
                this.IsShowString.IsChecked = image.isShowString;
                this.Transparent.SelectedIndex = image.isTransparency ? 0 : 1;
                this.instruction.Text = image.instruction;
                // Bound columns are restored only when the saved data type is the binding type.
                if (image.dataType == 1)
                {
                    //添加绑定数据
                    foreach (string s in image.columnBind)
                    {
                        this.bindColumn.Items.Add(s);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void Num_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Any key pressed with Shift held is blocked, so shifted digit keys cannot enter
                // symbols.
                bool isShiftDown = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
                if (isShiftDown)
                {
                    e.Handled = true;
                }
                else
                {
                    // Allows only top-row and numpad digits, Delete, Backspace, Tab, Enter and the
                    // numpad decimal key; arrow keys and the main-keyboard period are rejected.
                    if ((e.Key < Key.D0 || e.Key > Key.D9) && (e.Key < Key.NumPad0 || e.Key > Key.NumPad9) && (e.Key != Key.Delete && e.Key != Key.Back && e.Key != Key.Tab && e.Key != Key.Enter && e.Key != Key.Decimal))
                    {
                        e.Handled = true;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
