/*
 * Handles the main window's file and settings menus. It resets the canvas and saves the work to
 * the current .pq path or to one picked in a dialog. It keeps a newest-first list of recent files
 * in FileResource/MyRecentFile.xml under DefaultPath and opens files from that list. It clears or
 * views the state held in dpucurrentDT and the related dpu fields, and applies label settings from
 * a dialog. The handlers share fileNowPath, which decides whether saving needs a dialog, and a
 * canvas TransformGroup with its rotation at index 0 and its scale at index 1. InsertRecentFile
 * only writes the XML, so ShowRecentFile must run afterwards to rebuild the menu from it.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using EvreLor.IUserControl;
using QRCoder;
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Xps;
using System.Windows.Xps.Serialization;
using System.Xml;
using Font = System.Drawing.Font;
using Label = System.Windows.Controls.Label;
using Image = System.Windows.Controls.Image;

namespace EvreLor
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Rotates an element about its own centre by building a fresh TransformGroup with the
        /// rotation first and the scale second. ResetMainWindow and LabelSet_Click read that child
        /// order back by index. An angle of zero or below leaves the element's current
        /// RenderTransform untouched.
        /// </summary>
        public void rotateItemByAngle(UIElement item,double angle){
            if (angle > 0)
            {
                TransformGroup tg = new TransformGroup();
                ScaleTransform st = new ScaleTransform();
                RotateTransform rt = new RotateTransform();
                rt.SetValue(RotateTransform.AngleProperty, angle);
                //交换组件的宽高
                double temp = (double)st.GetValue(ScaleTransform.ScaleXProperty);
                st.SetValue(ScaleTransform.ScaleXProperty, st.GetValue(ScaleTransform.ScaleYProperty));
                st.SetValue(ScaleTransform.ScaleYProperty, temp);
                // The pivot is half of the element's Width and Height, so both must be set
                // explicitly; for a 100 by 40 element the pivot is (50, 20).
                rt.CenterX = (double)item.GetValue(FrameworkElement.WidthProperty) / 2;
                rt.CenterY = (double)item.GetValue(FrameworkElement.HeightProperty) / 2;
                tg.Children.Add(rt);
                tg.Children.Add(st);
                // Assigning a new group replaces any transform the element had before, so angles
                // from repeated calls do not add up.
                item.RenderTransform = tg;
            }
            
        }
        /// <summary>
        /// 重置当前窗口
        /// </summary>
        public void ResetMainWindow()
        {
            // With the right-click target dropped, later menu actions find no element from the
            // canvas being cleared.
            rightClickObject = null;
            //清除绘制的控件
            main_canvas.Children.Clear();
            //清除已创建集合
            createdElments.Clear();
            //清除虚线框集合
            dashRectangles.Clear();
            //清除历史集合
            historyIndex = 0; historyList.Clear(); 
            //清除已选集合
            chosedElments.Clear();
            //调整画布位置
            TransformGroup tg = main_canvas.RenderTransform as TransformGroup;
            // The canvas's RenderTransform must be a TransformGroup with a RotateTransform at
            // index 0 and a ScaleTransform at index 1; any other layout makes these casts yield
            // null and the next assignments throw.
            ScaleTransform st = tg.Children[1] as ScaleTransform;
            RotateTransform rt = tg.Children[0] as RotateTransform;
            st.ScaleX = 1;
            st.ScaleY = 1;
            // Both transforms pivot on the middle of the rendered canvas, so a 400 by 300 canvas
            // scales and rotates about (200, 150).
            st.CenterX = main_canvas.RenderSize.Width / 2;
            st.CenterY = main_canvas.RenderSize.Height / 2;
            rt.Angle = 0;
            rt.CenterX = main_canvas.RenderSize.Width / 2;
            rt.CenterY = main_canvas.RenderSize.Height / 2;
            // A zoom_scale of 2 matches the 200% written to wz_scale below; ChangeBoder runs only
            // after the new value is in place.
            zoom_scale = 2;
            ChangeBoder();
            //重置标签打开路径
            fileNowPath = null;
            wz_scale.Text = 200.ToString() + "%";
        }

        /// <summary>
        /// 当前文件，保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveNow_Click(object sender, RoutedEventArgs e)
        {
            //如果当前文件不为空，则保存
            if ((fileNowPath != null) && (!fileNowPath.Equals("")))
            {
                // SaveFile reports success as a bool; on false no message appears and fileNowPath
                // keeps its value.
                if (SaveFile(fileNowPath))
                {
                    MessageBox.Show("保存成功！","提示",MessageBoxButton.OK);
                }
            }
            else//否则打开保存界面
            {
                // There is no current path yet, so the user picks one. Once saved, the chosen name
                // is kept as the current path.
                using (System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog())
                {
                    dialog.InitialDirectory = "c:\\";
                    // Only .pq files are offered, and RestoreDirectory puts the process's working
                    // directory back once the dialog closes.
                    dialog.Filter = "DrawTools Files(*.pq)|*.pq"; ;
                    dialog.RestoreDirectory = true;

                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        if (SaveFile(dialog.FileName))
                        {
                            fileNowPath = dialog.FileName;
                            MessageBox.Show("保存成功！", "提示", MessageBoxButton.OK);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 添加最近打开文件
        /// </summary>
        /// <param name="fileName"></param>
        private void InsertRecentFile(string fileName)
        {
            // The resource folder is DefaultPath, the folder above the program's "bin". For
            // example, C:\app\bin\Debug\ gives C:\app\ and the list file
            // C:\app\FileResource/MyRecentFile.xml.
            string fileResourcePath = DefaultPath;
            //生成文件集合
            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources the XML refers to, such as a DTD, are not
            // fetched while loading.
            doc.XmlResolver = null;
            doc.Load(fileResourcePath + "FileResource/MyRecentFile.xml");
            // The file must have a Root element; otherwise SelectSingleNode returns null and
            // reading ChildNodes throws.
            XmlNode root = doc.SelectSingleNode("Root");
            XmlNodeList nodeList = root.ChildNodes;
            // The list holds at most ten entries. When it is full, the last (oldest) entry is
            // dropped before the newest is put first. The check only fires at exactly ten; the
            // caller skips a path the menu already lists and rebuilds the menu afterwards.
            if (nodeList.Count == 10)
            {
                // Index 9 is the tenth child, the oldest one, because new items always go in
                // front.
                root.RemoveChild(nodeList[9]);
            }
            XmlElement newItem = doc.CreateElement("Item");
            newItem.InnerText = fileName;
            // Prepending keeps the list newest first, which is also the order ShowRecentFile shows
            // in the menu.
            root.PrependChild(newItem);
            doc.Save(fileResourcePath + "FileResource/MyRecentFile.xml");
        }
        /// <summary>
        /// 显示最近打开文件
        /// </summary>
        public void ShowRecentFile()
        {
            //拿到文件路径
            string fileResourcePath = DefaultPath;
            //生成文件集合
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(fileResourcePath + "FileResource/MyRecentFile.xml");
            XmlNode root = doc.SelectSingleNode("Root");
            XmlNodeList nodeList = root.ChildNodes;
            // The menu is rebuilt from scratch on each call, so running it after InsertRecentFile
            // shows the new entry without repeating the old ones.
            RecentFile.Items.Clear();
            // Each child of Root is cast to XmlElement, so the file must hold only element
            // children under Root.
            foreach (XmlElement node in nodeList)
            {
                MenuItem item = new MenuItem();
                // The header is the full path text, and Open_RecentFile_Click reads it back to
                // know which file to open.
                item.Header = node.InnerText;
                item.Click += Open_RecentFile_Click;
                RecentFile.Items.Add(item);
            }
        }
        /// <summary>
        /// 最近文件打开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Open_RecentFile_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            // An empty canvas opens the chosen file at once; otherwise the user is first asked
            // whether to save the current template.
            if (main_canvas.Children.Count > 0)
            {
                if (MessageBox.Show("是否保存该模板？", "提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // This save always asks for a location and never writes to fileNowPath, even
                    // when one is set.
                    using (System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog())
                    {
                        dialog.InitialDirectory = "c:\\";
                        dialog.Filter = "DrawTools Files(*.pq)|*.pq";
                        dialog.RestoreDirectory = true;
                        // If the dialog is cancelled or SaveFile fails, the recent file is not
                        // opened and the current canvas stays as it is.
                        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            if (SaveFile(dialog.FileName)){
                                if (MessageBox.Show("保存成功！", "提示", MessageBoxButton.OK) == MessageBoxResult.OK)
                                {
                                    // The menu header holds the full path, so it serves both as
                                    // the file to open and, once opened, the current file path.
                                    ShowOpenFile((string)item.Header);
                                    fileNowPath = (string)item.Header;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Declining to save opens the file straight away.
                    ShowOpenFile((string)item.Header);
                    fileNowPath = (string)item.Header;
                }
            }
            else
            {
                ShowOpenFile((string)item.Header);
                fileNowPath = (string)item.Header;
            }
            // ResetRulers runs in every branch, whether or not a file was opened.
            ResetRulers();
        }


        /// <summary>
        /// 程序退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Exist_Click(object sender, RoutedEventArgs e)
        {
            // Shutdown ends the whole application, not just this window, and nothing here asks
            // about unsaved work first.
            Application.Current.Shutdown();
        }
        private void SetUp_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // The delete and view items are enabled only while dpucurrentDT holds a value, and
            // this is checked again each time the submenu opens.
            if (dpucurrentDT == null)
            {
                DeleteDT.IsEnabled = false;
                CheckDT.IsEnabled = false;
            }
            else
            {
                DeleteDT.IsEnabled = true;
                CheckDT.IsEnabled = true;
            }
        }
        private void DeleteDT_Click(object sender, RoutedEventArgs e)
        {
            // With dpucurrentDT cleared, DeleteDT and CheckDT are disabled the next time the
            // submenu opens.
            dpucurrentDT = null;
            dataIndex = 1;//排查数据取消
            DT_First.IsEnabled = false;
            //首行不可用
            Image DT_First_Content = (Image)DT_First.Content;
            // BeginInit and EndInit bracket the UriSource assignment, so the bitmap loads once
            // with its path already set.
            BitmapImage DT_First_BitMap = new BitmapImage();
            DT_First_BitMap.BeginInit();
            DT_First_BitMap.UriSource = new Uri("image/first.png",UriKind.Relative);
            DT_First_BitMap.EndInit();
            DT_First_Content.Source = DT_First_BitMap;
            //上一行图标和状态变更
            DT_Pre.IsEnabled = false;
            Image DT_Pre_Content = (Image)DT_Pre.Content;
            BitmapImage DT_Pre_BitMap = new BitmapImage();
            DT_Pre_BitMap.BeginInit();
            DT_Pre_BitMap.UriSource = new Uri("image/prex.png", UriKind.Relative);
            DT_Pre_BitMap.EndInit();
            DT_Pre_Content.Source = DT_Pre_BitMap;
            //下一行图标和状态变更
            DT_Next.IsEnabled = false;
            Image DT_Next_Content = (Image)DT_Next.Content;
            BitmapImage DT_Next_BitMap = new BitmapImage();
            DT_Next_BitMap.BeginInit();
            DT_Next_BitMap.UriSource = new Uri("image/next.png", UriKind.Relative);
            DT_Next_BitMap.EndInit();
            DT_Next_Content.Source = DT_Next_BitMap;
            //尾行图标和状态
            DT_Last.IsEnabled = false;
            Image DT_Last_Content = (Image)DT_Last.Content;
            BitmapImage DT_Last_BitMap = new BitmapImage();
            DT_Last_BitMap.BeginInit();
            DT_Last_BitMap.UriSource = new Uri("image/last.png", UriKind.Relative);
            DT_Last_BitMap.EndInit();
            DT_Last_Content.Source = DT_Last_BitMap;
        }
        private void CheckDT_Click(object sender, RoutedEventArgs e)
        {
            // The dialog receives the current dpums1, dpums2, dpuIsChecked and dpuCurrentCL
            // values. ShowDialog blocks until it closes, and nothing is read back from it
            // afterwards.
            UserWindow.ShowDTwin showDTwin = new UserWindow.ShowDTwin();
            showDTwin.ms1 = this.dpums1;
            showDTwin.ms2 = this.dpums2;
            showDTwin.isChecked = this.dpuIsChecked;
            showDTwin.currentCL = this.dpuCurrentCL;
            showDTwin.Owner = this;
            showDTwin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            showDTwin.ResizeMode = ResizeMode.NoResize;
            showDTwin.ShowDialog();
        }

        /// <summary>
        /// 标签设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LabelSet_Click(object sender, RoutedEventArgs e)
        { 
                try
                {
                    // "empty" marks that no path is known. It stays when sourcePath is an empty
                    // string, and the dialog's imageurl box then keeps its own text.
                    string originalImageUrl = "empty";
                    // 赋值原始数据
                    if (bgImage.sourcePath.Equals("image/label/9050Defualt.png"))
                    {
                        originalImageUrl = DefaultPath + bgImage.sourcePath;
                    }
                    else if (bgImage.sourcePath.Equals("image/label/9050Rectangle.png"))
                    {
                        originalImageUrl = DefaultPath + bgImage.sourcePath;
                    }
                    else if (bgImage.sourcePath.Equals("image/label/9050Circle.png"))
                    {
                        originalImageUrl = DefaultPath + bgImage.sourcePath;
                    }
                    else if (bgImage.sourcePath.Equals("image/label/4030Defualt.png"))
                    {
                        originalImageUrl = DefaultPath + bgImage.sourcePath;
                    }
                    else if (bgImage.sourcePath != "")
                    {
                        originalImageUrl = bgImage.sourcePath;
                    }
                    UserWindow.LabelSetWin setWin = new UserWindow.LabelSetWin();
                    setWin.Owner = this;
                    setWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    setWin.ResizeMode = ResizeMode.NoResize;
                    // The dialog starts from the current labelProperty and printerName, and its
                    // results are read back from the same fields after it closes.
                    setWin.labelProperty = labelProperty;
                    setWin.printerName = printerName;
                    if (originalImageUrl != "empty")
                    {
                        setWin.imageurl.Text = originalImageUrl;
                    }
                    // Changes apply only when ShowDialog returns false and closeType is 1; any
                    // other way of closing leaves the canvas as it was.
                    if (setWin.ShowDialog() == false)
                    {
                        if (setWin.closeType == 1)
                        {
                            edit_zoom.Visibility = Visibility.Visible;
                            // The background image is added to the canvas only once, so opening
                            // the settings again does not stack copies of it.
                            if (!main_canvas.Children.Contains(bgImage))
                            {
                                main_canvas.Children.Add((UIElement)bgImage);
                            }
                            labelProperty = setWin.labelProperty;
                            // The canvas size is the label size divided by lengthScale, and
                            // bgImage gets the same size below, so the background covers the
                            // canvas.
                            main_canvas.Width = labelProperty.LabelWidth / lengthScale;
                            main_canvas.Height = labelProperty.LabelHeight / lengthScale;
                            // The border grows with zoom (ChangeBoder, through CreateLabelModel).
                            // At zoom_scale 2 it equals the canvas size; at 4 it is twice the
                            // canvas size.
                            CreateLabelModel(main_canvas, labelProperty);
                            // Shapes 0 to 2 pick a built-in picture and shape 3 uses the user's
                            // image path; any other value keeps the previous sourcePath.
                            if (labelProperty.Shape == 0)
                            {
                                bgImage.sourcePath = "image/label/9050Defualt.png";
                            }
                            else if (labelProperty.Shape == 1)
                            {
                                bgImage.sourcePath = "image/label/9050Rectangle.png";
                            }
                            else if (labelProperty.Shape == 2)
                            {
                                bgImage.sourcePath = "image/label/9050Circle.png";
                            }
                            else if (labelProperty.Shape == 3)
                            {
                                bgImage.sourcePath = labelProperty.bgimageurl;
                            }
                            bgImage.Width = labelProperty.LabelWidth / lengthScale;
                            bgImage.Height = labelProperty.LabelHeight / lengthScale;
                            // Shape 3 paths are loaded as absolute URIs as given. For other
                            // shapes, a path containing "http" is loaded as is and any other path
                            // is prefixed with DefaultPath.
                            if (labelProperty.Shape == 3)
                            {
                                BitmapImage bi = new BitmapImage(new Uri(bgImage.sourcePath, UriKind.Absolute));
                                bgImage.Source = bi;
                            }
                            else
                            {
                                if (bgImage.sourcePath.Contains("http"))
                                {
                                    BitmapImage bi = new BitmapImage(new Uri(bgImage.sourcePath, UriKind.Absolute));
                                    bgImage.Source = bi;
                                }
                                else
                                {
                                    BitmapImage bi = new BitmapImage(new Uri(DefaultPath + bgImage.sourcePath, UriKind.Absolute));
                                    bgImage.Source = bi;
                                }
                            }
                            // The four text boxes show the raw label and page values from
                            // labelProperty, not the scaled canvas size.
                            lable_hight.Text = labelProperty.LabelHeight.ToString();
                            lable_width.Text = labelProperty.LabelWidth.ToString();
                            page_hight.Text = labelProperty.PageHeight.ToString();
                            page_width.Text = labelProperty.PageWidth.ToString();

                            BitmapImage imageBtn = new BitmapImage();
                            imageBtn.BeginInit();
                            // The rotate button goes back to the upward arrow, in step with the
                            // background's rotation being reset to 0 degrees below.
                            imageBtn.UriSource = new Uri("image/arrow_up.png", UriKind.Relative);
                            imageBtn.EndInit();
                            Image btnHead = (Image)RotateBtn.Content;
                            btnHead.Source = imageBtn;

                            printerName = setWin.printerName;
                            string prnName = printerName;
                            int indexCurr = 0;
                            // The loop finds the installed printer whose name equals printerName.
                            // With no match or a null name, index 0 is selected, and if several
                            // match, the last one wins.
                            for(int i = 0; i < System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count; i++) {
                               System.Drawing.Printing.PrinterSettings.StringCollection stringCollection= System.Drawing.Printing.PrinterSettings.InstalledPrinters;
                                if(prnName != null && prnName.Equals(stringCollection[i]))
                                {
                                    indexCurr = i;
                                }
                            }
                            PrinterList.SelectedIndex = indexCurr;
                            // initScreen is set only for this exact Height and Width pair and is
                            // never cleared here.
                            if(labelProperty.Height == 230 && labelProperty.Width == 380)
                            {
                                initScreen = true;
                            }
                            foreach (FrameworkElement item in main_canvas.Children)
                            {
                                UserControl rect;
                                // The lookup uses the element's hash code, which is how
                                // dashRectangles keys its entries.
                                dashRectangles.TryGetValue(item.GetHashCode(), out rect);
                                if (item is BGImage)
                                {
                                    TransformGroup tg = item.RenderTransform as TransformGroup;
                                    // Centring happens only while RotateBtn.Tag reads "up" or
                                    // "down". For example, a 400-wide canvas with a 360-wide
                                    // background gives Left = (400 - 360) / 2 = 20.
                                    if (RotateBtn.Tag == "up" || RotateBtn.Tag == "down")
                                    {
                                        // This centres the background on the resized canvas, using
                                        // the size just set above.
                                        item.SetValue(Canvas.LeftProperty, (main_canvas.Width - item.Width) / 2);
                                        item.SetValue(Canvas.TopProperty, (main_canvas.Height - item.Height) / 2);
                                    }

                                    // An existing group has its rotation at index 0 set back to 0
                                    // degrees. Without one, a new group is built in the same
                                    // rotate-then-scale order that rotateItemByAngle uses.
                                    if (tg != null)
                                    {
                                        RotateTransform rt = tg.Children[0] as RotateTransform;
                                        rt.SetValue(RotateTransform.AngleProperty, 0.0);
                                        item.RenderTransform = tg;
                                    }
                                    else
                                    {
                                        tg = new TransformGroup();
                                        ScaleTransform st = new ScaleTransform();
                                        RotateTransform rt = new RotateTransform();
                                        rt.SetValue(RotateTransform.AngleProperty, 0.0);
                                        tg.Children.Add(rt);
                                        tg.Children.Add(st);
                                        item.RenderTransform = tg;
                                    }
                                }
                                // RotateBtn.Tag and the rulers are reset inside the loop, once for
                                // each canvas child.
                                RotateBtn.Tag = "left";
                                ResetRulers();
                            }
                        }
                    }
                 }
                 catch (Exception ex)
                 {
                    // Any exception in the settings flow, such as an image URI that cannot be
                    // loaded, is shown to the user and then passed to DealWithExceptionAsync.
                    MessageBox.Show(ex.Message);
                    DealWithExceptionAsync(ex);
                 }
        }
    }
}
