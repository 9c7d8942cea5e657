/*
 * Runs the main window's design surface. Mouse handlers place new elements or select existing
 * ones, tables are laid out from their IDataGrid model, and the print path renders the label and
 * turns bitmaps black and white. Each element PlaceElement adds goes into createdElments, and its
 * selection frame is stored in dashRectangles under the element's hash code. The current selection
 * lives in chosedElments, and saveHistory snapshots positions into historyList. PlaceElement must
 * register an element before initDataGrid or ResetILabelDash can find its frame. Printing hides
 * frames and non-printed elements only for the length of one render.
 */
using EvreLor.entity;
using EvreLor.IUserControl;
using EvreLor.utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Line = System.Windows.Shapes.Line;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Size = System.Windows.Size;

namespace EvreLor
{
    /// <summary>
    /// 设计区的放置、选择与历史，表格布局，打印时的标签渲染
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// 新建文本使用所选字体
        /// </summary>
        private void font_blank_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty selection leaves the previous TextFontFamily in place.
            if (font_blank.SelectedItem != null)
            {
                TextFontFamily = font_blank.SelectedItem.ToString();
            }
        }

        private void HardWareUpgrate_Click(object sender, RoutedEventArgs e)
        {
            UserWindow.HardWareUpgrateWin win = new UserWindow.HardWareUpgrateWin();
            win.Owner = this;
            win.ShowDialog();
        }

        private void HardWareUpgrateCopy_Click(object sender, RoutedEventArgs e)
        {
            UserWindow.HardWareUpgrateCopy win = new UserWindow.HardWareUpgrateCopy();
            win.Owner = this;
            win.DataContext = new ViewModel.MainWindowViewModel();
            win.ShowDialog();
        }

        /// <summary>
        /// 新建标签：像打开一样先问是否保存，然后清空画布，像文件选择窗口的新建一样设置新标签（不带数据文件）并重画标尺
        /// </summary>
        private void NewFile_Click(object sender, RoutedEventArgs e)
        {
            // The reset, path clear, label setup and ruler redraw all run inside the delegate
            // handed to AskSaveThen.
            AskSaveThen(delegate ()
            {
                ResetMainWindow();
                dpuCurrentFilePath = "";
                LabelSet_Click(sender, e);
                ResetRulers();
            });
        }

        #region 放置与选择
        /// <summary>
        /// 左键按下：选了绘图工具时在按下处放置该元素（拖动时 MainZoom_MouseMove 调整它的大小）；
        /// 选择工具时选中鼠标下的元素准备移动，或在空白处开始框选；在控制点上时开始调整大小
        /// </summary>
        private void edit_zoom_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MC_Scroll_Grid.Focus();
            // The position is in main_canvas coordinates, with the canvas zoom and rotation
            // already undone, so placed elements land in label units rather than screen pixels.
            Point p = e.GetPosition(main_canvas);
            // Both start points are kept for the drag that follows in the move handler.
            leftClickPoint = p;
            canvasLeftClickPoint = p;
            // Drawing tools act only inside the label: on a 400 by 300 canvas a press at (-5, 10)
            // places nothing. Points on the edges count as inside.
            bool onLabel = new Rect(0, 0, main_canvas.Width, main_canvas.Height).Contains(p);
            switch (current_cursor)
            {
                case MouseIcon.Font_Mouse:
                    if (onLabel)
                    {
                        ILabel label = new ILabel();
                        label.FontSize = TextSize;
                        label.ctbp.fontFamily = TextFontFamily;
                        label.ctbp.inText = "文本";
                        // ReSetProperty measures the default text and sets Width and Height, which
                        // become the frame size and the transform centre below.
                        label.ReSetProperty();
                        label.Cursor = cursors[(int)MouseIcon.Default_Mouse];
                        label.ContextMenu = null;
                        PlaceElement(label, new DashRectangle(), p, new Size(label.Width, label.Height));
                    }
                    break;
                case MouseIcon.QR_Code:
                    if (onLabel)
                    {
                        QRCodeImage qr = new QRCodeImage { inText = "123456", Width = 80, Height = 80 };
                        qr.CreateQRcode();
                        // The QR code gets the one-handle frame (Type 1); the barcode below gets
                        // the eight-handle frame.
                        PlaceElement(qr, new DashRectangle(1), p, new Size(qr.Width, qr.Height));
                    }
                    break;
                case MouseIcon.Codabar:
                    if (onLabel)
                    {
                        CodeBarImage code = new CodeBarImage { inText = "123456", Width = 240, Height = 80 };
                        code.CreateCodeBar();
                        PlaceElement(code, new DashRectangle(), p, new Size(code.Width, code.Height));
                    }
                    break;
                case MouseIcon.Picture:
                    if (onLabel)
                    {
                        PlacePicture(p);
                    }
                    break;
                case MouseIcon.line_straight:
                case MouseIcon.line_oblique:
                    if (onLabel)
                    {
                        // Lines get no transform (size null) and keep a NaN Width, so their frame
                        // keeps its own size; both endpoints start at 0 and the drag sets them.
                        Line line = new Line { Stroke = System.Windows.Media.Brushes.Black, StrokeThickness = 2 };
                        DashLine dashLine = new DashLine { type = current_cursor == MouseIcon.line_straight ? 1 : 0 };
                        PlaceElement(line, dashLine, p, null);
                    }
                    break;
                case MouseIcon.Rectangle:
                case MouseIcon.Eclipse:
                    if (onLabel)
                    {
                        // Rectangle and ellipse both start as a 1 by 1 Rectangle shape; only the
                        // frame's isEllipse flag tells them apart.
                        Rectangle rect = new Rectangle { Stroke = System.Windows.Media.Brushes.Black, StrokeThickness = 2, Width = 1, Height = 1 };
                        DashRectangle frame = new DashRectangle { Width = 1, Height = 1, isEllipse = current_cursor == MouseIcon.Eclipse };
                        PlaceElement(rect, frame, p, new Size(1, 1));
                    }
                    break;
                case MouseIcon.Excel:
                    if (onLabel)
                    {
                        PlaceTable(p);
                    }
                    break;
                case MouseIcon.Default_Mouse:
                    // The default tool finds elements through their selection frames and lines
                    // rather than by WPF hit testing, because frames ignore the mouse.
                    UIElement element = ElementAt(p);
                    if (element == null)
                    {
                        // 空白处：开始框选
                        ClearSelection();
                        // The band starts almost empty at the press point and stays above every
                        // element through the maximum Z index until the button is released.
                        choseRec.Width = 0.1;
                        choseRec.Height = 0.1;
                        Canvas.SetLeft(choseRec, p.X);
                        Canvas.SetTop(choseRec, p.Y);
                        Panel.SetZIndex(choseRec, int.MaxValue);
                        main_canvas.Children.Add(choseRec);
                    }
                    else
                    {
                        // Without Ctrl, pressing an element outside the current selection replaces
                        // that selection; pressing one that is already selected keeps the whole
                        // group, so the group moves together.
                        if (!isCtrPress && !chosedElments.Contains(element))
                        {
                            ClearSelection();
                        }
                        Select(element);
                        // Size_All marks a move in progress for the drag; MouseUp sets the default
                        // tool back.
                        current_cursor = MouseIcon.Size_All;
                        edit_zoom.Cursor = cursors[(int)MouseIcon.Size_All];
                    }
                    break;
            }
        }

        /// <summary>
        /// 左键松开：结束框选（选中完全在框内的元素），回到选择工具并记录历史
        /// </summary>
        private void edit_zoom_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The band is on the canvas only during a band selection.
            if (main_canvas.Children.Contains(choseRec))
            {
                Rect band = new Rect(Canvas.GetLeft(choseRec), Canvas.GetTop(choseRec), choseRec.Width, choseRec.Height);
                main_canvas.Children.Remove(choseRec);
                foreach (UIElement element in createdElments)
                {
                    // Contains(Rect) needs full enclosure: a band at (0, 0) of 100 by 100 selects
                    // an element spanning (10, 10) to (90, 90), but not one reaching x 110.
                    // Elements no longer on the canvas but still in createdElments are skipped.
                    if (main_canvas.Children.Contains(element) && band.Contains(BoundsOf(element)))
                    {
                        Select(element);
                    }
                }
            }
            current_cursor = MouseIcon.Default_Mouse;
            edit_zoom.Cursor = cursors[(int)MouseIcon.Default_Mouse];
            // History is recorded on every release, including a plain click that moved nothing.
            saveHistory();
        }

        /// <summary>
        /// 把新元素和它的选择框放到 p，登记并作为唯一选中的元素；size 不为 null 时元素有以它的中心旋转、缩放的变换
        /// </summary>
        private void PlaceElement(FrameworkElement element, UserControl frame, Point p, Size? size)
        {
            // The new element becomes the only selection.
            ClearSelection();
            // Only elements with a set Width copy their size to the frame; lines keep the frame's
            // own size, and tables get theirs from initDataGrid.
            if (!double.IsNaN(element.Width))
            {
                frame.Width = element.Width;
                frame.Height = element.Height;
            }
            if (size != null)
            {
                // Rotate must stay first and Scale second, because ResetILabelDash casts
                // Children[0] and Children[1] to those types. Both centre on the element's middle,
                // e.g. (40, 40) for an 80 by 80 QR code.
                TransformGroup group = new TransformGroup();
                group.Children.Add(new RotateTransform(0, size.Value.Width / 2, size.Value.Height / 2));
                group.Children.Add(new ScaleTransform(1, 1, size.Value.Width / 2, size.Value.Height / 2));
                element.RenderTransform = group;
            }
            ((dynamic)frame).changeBorder(zoom_scale);
            Canvas.SetLeft(element, p.X);
            Canvas.SetTop(element, p.Y);
            Canvas.SetLeft(frame, p.X);
            Canvas.SetTop(frame, p.Y);
            // Each new element gets the next Z index, so it draws above earlier ones. Its frame
            // shares that index and, being added after the element, draws on top of it.
            nowZindex++;
            Panel.SetZIndex(element, nowZindex);
            Panel.SetZIndex(frame, nowZindex);
            main_canvas.Children.Add(element);
            main_canvas.Children.Add(frame);
            createdElments.Add(element);
            // Dictionary.Add throws if an element with the same hash code is already registered.
            dashRectangles.Add(element.GetHashCode(), frame);
            Select(element);
        }

        /// <summary>
        /// 图片工具：选择图片文件，按图片的长宽比放置
        /// </summary>
        private void PlacePicture(Point p)
        {
            // The tool resets first, so a cancelled dialog still leaves the selection tool active.
            current_cursor = MouseIcon.Default_Mouse;
            edit_zoom.Cursor = cursors[(int)MouseIcon.Default_Mouse];
            using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog())
            {
                dialog.Filter = "图片文件 (*.jpg,*.png,*.gif,*.ico)|*.jpg;*.png;*.gif;*.ico";
                dialog.RestoreDirectory = true;
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                // 图片保留在内存流中，保存模板时写入它的字节
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                // File.ReadAllBytes closes the file right away, and OnLoad decodes the stream at
                // EndInit.
                bitmap.StreamSource = new MemoryStream(File.ReadAllBytes(dialog.FileName));
                bitmap.EndInit();
                InputImage image = new InputImage { Source = bitmap, Stretch = Stretch.Fill, sourcePath = dialog.FileName };
                image.Width = 160;
                // Width is fixed at 160 and height follows the aspect ratio in integer arithmetic:
                // 800 by 600 gives 120, and 300 by 200 gives 106. Math.Max guards against a zero
                // pixel width.
                image.Height = 160 * bitmap.PixelHeight / Math.Max(bitmap.PixelWidth, 1);
                PlaceElement(image, new DashRectangle(), p, new Size(image.Width, image.Height));
            }
        }

        /// <summary>
        /// 表格工具：三行三列的空表格
        /// </summary>
        private void PlaceTable(Point p)
        {
            // Three columns of 80 and three rows of 32, so the transform centre below is the
            // middle of 240 by 96.
            IDataGrid grid = new IDataGrid { rows = 3, cols = 3, colWidth = 80, rowHeight = 32, borderThickness = 1 };
            for (int i = 1; i <= 3; i++)
            {
                // Size entries are numbered from 1, but initDataGrid reads them by list position.
                grid.colWidths.Add(new IDataGrid.ColProperty { index = i, value = grid.colWidth });
                grid.rowHeights.Add(new IDataGrid.RowProperty { index = i, value = grid.rowHeight });
            }
            // An empty ItemsSource gives initDataGrid no shown text, so all nine cells start
            // blank.
            grid.ItemsSource = new List<object>();
            PlaceElement(grid, new ExcelRectangle(), p, new Size(grid.colWidth * grid.cols, grid.rowHeight * grid.rows));
            // initDataGrid runs after PlaceElement because it looks the frame up in dashRectangles
            // and copies the table's Canvas position to it.
            initDataGrid(grid);
        }

        /// <summary>
        /// 鼠标下的元素（左键与右键共用）：选择框包含该点的元素、鼠标所在的线，层次最高的优先，层次相同时取先加入画布的
        /// </summary>
        private UIElement ElementAt(Point p)
        {
            UIElement found = null;
            foreach (UIElement item in main_canvas.Children)
            {
                // Children without a registered frame, such as the background image or the band,
                // leave frame null and are not hit.
                dashRectangles.TryGetValue(item.GetHashCode(), out UserControl frame);
                // Rectangle frames are tested against their bounds with strict inequalities, so a
                // point exactly on an edge misses. Lines use the line's own IsMouseOver, which
                // follows the live mouse rather than p.
                bool hit = frame is DashRectangle
                    ? p.X > Canvas.GetLeft(frame) && p.X < Canvas.GetLeft(frame) + frame.Width && p.Y > Canvas.GetTop(frame) && p.Y < Canvas.GetTop(frame) + frame.Height
                    : frame is DashLine && item.IsMouseOver;
                if (hit && (found == null || Panel.GetZIndex(item) > Panel.GetZIndex(found)))
                {
                    found = item;
                }
            }
            return found;
        }

        private Rect BoundsOf(UIElement element)
        {
            // Maps RenderSize from the element's own space through its render transform and Canvas
            // offset; a rotated element gives the axis-aligned box around it.
            return element.TransformToAncestor(main_canvas).TransformBounds(new Rect(element.RenderSize));
        }

        private void Select(UIElement element)
        {
            // Elements without a frame are still added to the selection; only the frame is made
            // visible.
            chosedElments.Add(element);
            if (dashRectangles.TryGetValue(element.GetHashCode(), out UserControl frame))
            {
                frame.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 取消所有选择并隐藏它们的选择框
        /// </summary>
        private void ClearSelection()
        {
            foreach (UIElement element in chosedElments)
            {
                dashRectangles.TryGetValue(element.GetHashCode(), out UserControl frame);
                // Table frames hide through hide(); other frames are set to Hidden directly, with
                // the same result.
                if (frame is ExcelRectangle table)
                {
                    table.hide();
                }
                else if (frame != null)
                {
                    frame.Visibility = Visibility.Hidden;
                }
            }
            chosedElments.Clear();
        }

        public bool isInCircle(Point p, Point centre, double r)
        {
            // Compares squared distances, so no square root is needed. A point on the circle
            // counts: (3, 4) against centre (0, 0) with r 5 gives 25 <= 25.
            double dx = p.X - centre.X, dy = p.Y - centre.Y;
            return dx * dx + dy * dy <= r * r;
        }

        /// <summary>
        /// 记录画布上每个元素的位置、大小与层次
        /// </summary>
        private void saveHistory()
        {
            // Keyed by hash code, like dashRectangles.
            Dictionary<int, HistoryItemProperty> state = new Dictionary<int, HistoryItemProperty>();
            foreach (UIElement element in createdElments)
            {
                // Elements come from PlaceElement as FrameworkElements; any other UIElement in
                // createdElments would throw here.
                FrameworkElement item = (FrameworkElement)element;
                state[item.GetHashCode()] = new HistoryItemProperty
                {
                    Left = Canvas.GetLeft(item),
                    Top = Canvas.GetTop(item),
                    Width = item.Width,
                    Height = item.Height,
                    ZIndex = Panel.GetZIndex(item)
                };
            }
            // historyIndex points at the newest snapshot.
            historyList.Add(state);
            historyIndex = historyList.Count - 1;
        }
        #endregion

        #region 元素与画布
        /// <summary>
        /// 文本大小改变后，使旋转与缩放中心和选择框与新的大小一致（frame 可为 null）
        /// </summary>
        public void ResetILabelDash(ILabel label, UserControl frame)
        {
            // Without a two-transform group, the label counts as unscaled and unrotated.
            double scaleX = 1, scaleY = 1, angle = 0;
            if (label.RenderTransform is TransformGroup group && group.Children.Count == 2)
            {
                RotateTransform rotate = (RotateTransform)group.Children[0];
                ScaleTransform scale = (ScaleTransform)group.Children[1];
                // The centres move to the new middle even when frame is null, so later rotation
                // and scaling pivot on the resized label.
                rotate.CenterX = scale.CenterX = label.Width / 2;
                rotate.CenterY = scale.CenterY = label.Height / 2;
                scaleX = scale.ScaleX;
                scaleY = scale.ScaleY;
                angle = rotate.Angle;
            }
            if (frame == null)
            {
                return;
            }
            // The frame takes the scaled size, swapped at 90 or 270 degrees. A 100 by 20 label
            // with scale 1.5 and angle 90 gives a 30 by 150 frame, placed at the label's left + 50
            // - 15. Angles such as 45 keep the unswapped size.
            double width = label.Width * Math.Abs(scaleX), height = label.Height * Math.Abs(scaleY);
            if (Math.Abs(angle % 180) == 90)
            {
                double swap = width;
                width = height;
                height = swap;
            }
            frame.Width = width;
            frame.Height = height;
            // The frame is centred on the label's middle, matching the transform centres above.
            Canvas.SetLeft(frame, Canvas.GetLeft(label) + label.Width / 2 - width / 2);
            Canvas.SetTop(frame, Canvas.GetTop(label) + label.Height / 2 - height / 2);
        }

        /// <summary>
        /// 改变大小后的画布：变换中心在画布中心，背景图在 0,0、层次 0（元素从 1 开始）
        /// </summary>
        public void CreateLabelModel(Canvas canvas, LabelProperty label)
        {
            // Expects the canvas transform to be a group with Rotate first and Scale second, the
            // same shape RenderLabel reads. Both are centred on the canvas middle, e.g. (200, 150)
            // for a 400 by 300 canvas.
            TransformGroup group = (TransformGroup)canvas.RenderTransform;
            RotateTransform rotate = (RotateTransform)group.Children[0];
            ScaleTransform scale = (ScaleTransform)group.Children[1];
            rotate.CenterX = scale.CenterX = canvas.Width / 2;
            rotate.CenterY = scale.CenterY = canvas.Height / 2;
            Canvas.SetLeft(bgImage, 0);
            Canvas.SetTop(bgImage, 0);
            Panel.SetZIndex(bgImage, 0);
            ChangeBoder();
        }
        #endregion

        #region 表格
        /// <summary>
        /// 按 rows、cols、列宽、行高、边框、换行与单元格属性布置表格，并使选择框与它同样大小
        /// </summary>
        public void initDataGrid(IDataGrid dg)
        {
            // 单元格属性补足为 rows × cols，新增的单元格取表格当前显示的文字
            List<object> shown = dg.ItemsSource as List<object> ?? new List<object>();
            // Missing rows are appended and short rows padded up to cols; entries beyond rows or
            // cols stay in the list but are not shown.
            for (int i = 0; i < dg.rows; i++)
            {
                if (dg.cellProperties.Count <= i)
                {
                    dg.cellProperties.Add(new List<IDataGrid.CellProperty>());
                }
                List<IDataGrid.CellProperty> row = dg.cellProperties[i];
                for (int j = row.Count; j < dg.cols; j++)
                {
                    IDataGrid.CellProperty cell = new IDataGrid.CellProperty();
                    // A new cell takes the name of the GridCell under "property" + j in the
                    // matching shown row, so text already on screen survives a change of rows or
                    // cols.
                    if (i < shown.Count && ((DyDataDridModel)shown[i]).Properties.TryGetValue("property" + j, out object text))
                    {
                        cell.inText = ((GridCell)text).name;
                    }
                    row.Add(cell);
                }
            }

            dg.AutoGenerateColumns = false;
            dg.CanUserAddRows = false;
            // Row virtualization is off so that every row has a container for ContainerFromIndex
            // in the sizing loop below.
            dg.EnableRowVirtualization = false;
            dg.SelectionUnit = DataGridSelectionUnit.Cell;
            dg.HeadersVisibility = dg.hasHeader ? DataGridHeadersVisibility.Column : DataGridHeadersVisibility.None;
            // Grid lines are off; the lines come from borders instead. The grid draws the left and
            // top edges and each cell its right and bottom, so every line is drawn once at
            // borderThickness.
            dg.GridLinesVisibility = DataGridGridLinesVisibility.None;
            dg.BorderBrush = System.Windows.Media.Brushes.Black;
            dg.BorderThickness = new Thickness(dg.borderThickness, dg.borderThickness, 0, 0);
            Style cellStyle = new Style(typeof(DataGridCell));
            cellStyle.Setters.Add(new Setter(Control.BorderBrushProperty, System.Windows.Media.Brushes.Black));
            cellStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, dg.borderThickness, dg.borderThickness)));
            dg.CellStyle = cellStyle;
            Style textStyle = new Style(typeof(TextBlock));
            textStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, dg.isWrap ? TextWrapping.Wrap : TextWrapping.NoWrap));

            dg.Columns.Clear();
            for (int j = 0; j < dg.cols; j++)
            {
                DataGridTextColumn column = new DataGridTextColumn();
                column.Header = "Column" + j;
                // Each column binds to the name of the GridCell stored under "property" + j on the
                // row object.
                column.Binding = new Binding("property" + j + ".name");
                column.ElementStyle = textStyle;
                // Widths come from colWidths by list position, falling back to colWidth when the
                // list is shorter.
                column.Width = j < dg.colWidths.Count ? dg.colWidths[j].value : dg.colWidth;
                dg.Columns.Add(column);
            }
            List<object> rows = new List<object>();
            for (int i = 0; i < dg.rows; i++)
            {
                dynamic row = new DyDataDridModel();
                for (int j = 0; j < dg.cols; j++)
                {
                    // Each row object gets one GridCell per column under property0, property1 and
                    // so on, matching the column bindings above.
                    row.AddProperty("property" + j, new GridCell { name = dg.cellProperties[i][j].inText }, "列" + j);
                }
                rows.Add(row);
            }
            dg.ItemsSource = rows;

            // 行高与单元格字体
            dg.UpdateLayout();
            for (int i = 0; i < dg.rows; i++)
            {
                if (dg.ItemContainerGenerator.ContainerFromIndex(i) is DataGridRow row)
                {
                    // Row heights follow the same list-position rule as column widths.
                    row.Height = i < dg.rowHeights.Count ? dg.rowHeights[i].value : dg.rowHeight;
                    for (int j = 0; j < dg.cols; j++)
                    {
                        IDataGrid.CellProperty cell = dg.cellProperties[i][j];
                        if (dg.Columns[j].GetCellContent(row) is TextBlock text)
                        {
                            if (!string.IsNullOrEmpty(cell.fontFamily))
                            {
                                text.FontFamily = new System.Windows.Media.FontFamily(cell.fontFamily);
                            }
                            if (cell.fontSize > 0)
                            {
                                text.FontSize = cell.fontSize;
                            }
                        }
                    }
                }
            }
            // A second pass makes ActualWidth and ActualHeight include the new heights and fonts
            // before the frame copies them.
            dg.UpdateLayout();
            // The frame is sized only if PlaceElement has already registered it.
            if (dashRectangles.TryGetValue(dg.GetHashCode(), out UserControl frame))
            {
                frame.Width = dg.ActualWidth;
                frame.Height = dg.ActualHeight;
                Canvas.SetLeft(frame, Canvas.GetLeft(dg));
                Canvas.SetTop(frame, Canvas.GetTop(dg));
            }
            // Removing before adding keeps a single subscription however often the table is
            // rebuilt.
            dg.CurrentCellChanged -= Dg_CurrentCellChanged;
            dg.CurrentCellChanged += Dg_CurrentCellChanged;
            dg.BeginningEdit -= Dg_BeginningEdit;
            dg.BeginningEdit += Dg_BeginningEdit;
        }

        /// <summary>
        /// 绑定数据的单元格取当前记录（dataIndex，从 1 开始）的值：数据列按绑定顺序连接，序列号按记录号计算
        /// </summary>
        public void initDataGridDS(IDataGrid dg)
        {
            foreach (List<IDataGrid.CellProperty> row in dg.cellProperties)
            {
                foreach (IDataGrid.CellProperty cell in row)
                {
                    // Bound cells read row dataIndex - 1, and only when that row exists: with 5
                    // rows, dataIndex 6 leaves the text unchanged. Column values are joined with
                    // nothing between them, so 12 and X give 12X.
                    if (cell.dataType == 1 && dpucurrentDT != null && dataIndex <= dpucurrentDT.Rows.Count)
                    {
                        cell.inText = string.Concat(cell.columnBind.Select(c => dpucurrentDT.Rows[dataIndex - 1][c]?.ToString()));
                    }
                    else if (cell.dataType == 2 && cell.advancedProperty != null)
                    {
                        AdvancedProperty serial = cell.advancedProperty;
                        // increaseModel 0 counts up and any other value counts down. With prefix
                        // SN, start 100 and step 5, record 3 gives SN110 counting up or SN90
                        // counting down.
                        long step = serial.increaseModel == 0 ? serial.stepSize : -serial.stepSize;
                        cell.inText = serial.prefix + (serial.valueStart + step * (dataIndex - 1));
                    }
                }
            }
        }
        #endregion

        #region 打印
        /// <summary>
        /// 显示第 index 条记录（从 0 开始），然后写 RFID 并渲染标签（打印线程调用）
        /// </summary>
        private void RefreshLabelDisplay(int index)
        {
            // Invoke blocks this thread until the record is shown, so the render below sees the
            // new data.
            Dispatcher.Invoke(delegate ()
            {
                dataIndex = index + 1;
                ShowData();
                ShowDBButton();
            });
            RefreshLabelDisplay();
        }

        /// <summary>
        /// 在界面线程上写 RFID（isRFID 时）并把标签渲染到 ms，供 UPrintImage 打印
        /// </summary>
        private void RefreshLabelDisplay()
        {
            Dispatcher.Invoke(delegate ()
            {
                // The RFID step runs before rendering, inside the same UI-thread call.
                if (isRFID)
                {
                    EvreLor();
                }
                RenderLabel();
            });
        }

        /// <summary>
        /// 与 image_PrintPage 相同：隐藏选择框、背景与不打印的元素，按 scaleRate、不旋转渲染画布，然后恢复
        /// </summary>
        private void RenderLabel()
        {
            // Only children this method hides are restored afterwards, so elements that were
            // already hidden stay hidden. Every frame type is a UserControl, so the test covers
            // selection frames of each kind.
            List<UIElement> hidden = new List<UIElement>();
            foreach (UIElement child in main_canvas.Children)
            {
                if (child.Visibility == Visibility.Visible && (child is UserControl || child is BGImage || !IsPrinted(child)))
                {
                    child.Visibility = Visibility.Hidden;
                    hidden.Add(child);
                }
            }
            // The on-screen zoom, centre and rotation are saved and replaced by scaleRate from the
            // top-left corner with no rotation. After rendering they are put back.
            TransformGroup group = (TransformGroup)main_canvas.RenderTransform;
            RotateTransform rotate = (RotateTransform)group.Children[0];
            ScaleTransform scale = (ScaleTransform)group.Children[1];
            double scaleX = scale.ScaleX, scaleY = scale.ScaleY, centreX = scale.CenterX, centreY = scale.CenterY, angle = rotate.Angle;
            scale.CenterX = 0;
            scale.CenterY = 0;
            scale.ScaleX = scaleRate;
            scale.ScaleY = scaleRate;
            rotate.Angle = 0;
            // A layout pass applies the new transform before generateStream renders.
            main_canvas.UpdateLayout();
            generateStream(scaleRate);
            scale.ScaleX = scaleX;
            scale.ScaleY = scaleY;
            scale.CenterX = centreX;
            scale.CenterY = centreY;
            rotate.Angle = angle;
            hidden.ForEach(child => child.Visibility = Visibility.Visible);
        }

        private bool IsPrinted(UIElement child)
        {
            // Rectangles and lines keep their print flag on the frame; one without a frame is
            // printed.
            dashRectangles.TryGetValue(child.GetHashCode(), out UserControl frame);
            switch (child)
            {
                case ILabel label:
                    return label.ctbp.isprint;
                case CodeBarImage code:
                    return code.isPrint;
                case QRCodeImage qr:
                    return qr.isPrint;
                case InputImage image:
                    return image.isPrint;
                case IDataGrid grid:
                    return grid.isPrint;
                case Rectangle _:
                    return !(frame is DashRectangle rect) || rect.isPrint;
                case Line _:
                    return !(frame is DashLine line) || line.isPrint;
                default:
                    // Any other child, such as another shape type, prints.
                    return true;
            }
        }

        /// <summary>
        /// Stucki 误差扩散为黑白图（含图片的标签）
        /// </summary>
        public Bitmap Stucki(Bitmap bitmap)
        {
            // Both conversions share GrayPixels and BlackWhiteBitmap; only the black-or-white
            // decision in between differs.
            return BlackWhiteBitmap(BlackWhite.Stucki(GrayPixels(bitmap), bitmap.Width, bitmap.Height), bitmap.Width, bitmap.Height);
        }

        /// <summary>
        /// 按阈值转为黑白图（只有文字与图形的标签）
        /// </summary>
        public Bitmap ImageAnalysis(Bitmap bitmap)
        {
            return BlackWhiteBitmap(BlackWhite.Threshold(GrayPixels(bitmap)), bitmap.Width, bitmap.Height);
        }

        private static byte[] GrayPixels(Bitmap bitmap)
        {
            // LockBits in Format32bppArgb gives bytes in B, G, R, A order for each pixel; rows may
            // be padded, so indexing uses Stride.
            BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            byte[] bgra = new byte[data.Stride * bitmap.Height];
            Marshal.Copy(data.Scan0, bgra, 0, bgra.Length);
            bitmap.UnlockBits(data);
            byte[] gray = new byte[bitmap.Width * bitmap.Height];
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    int i = y * data.Stride + x * 4;
                    // Luma weights 0.299, 0.587 and 0.114 in integer form: pure red gives 255 *
                    // 299 / 1000 = 76. Alpha is ignored.
                    gray[y * bitmap.Width + x] = (byte)((bgra[i + 2] * 299 + bgra[i + 1] * 587 + bgra[i] * 114) / 1000);
                }
            }
            return gray;
        }

        private static Bitmap BlackWhiteBitmap(bool[] black, int width, int height)
        {
            Bitmap result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            BitmapData data = result.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            int[] pixels = new int[width * height];
            for (int i = 0; i < pixels.Length; i++)
            {
                // True becomes opaque black and false opaque white.
                pixels[i] = black[i] ? unchecked((int)0xFF000000) : unchecked((int)0xFFFFFFFF);
            }
            // 32 位图每行正好 width * 4 字节
            Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            result.UnlockBits(data);
            return result;
        }
        #endregion
    }
}
