/*
 * Edits a table placed on a canvas: its position, border width, row and column counts, row
 * heights, column widths, flags, and what each cell shows. Window_Loaded copies the table's values
 * into the boxes, multiplied by MainWindow.lengthScale, and Confirm divides them back before
 * writing them to the table. Changing the row or column count resizes the table's cell lists at
 * once and rebuilds the clickable preview grid, so OnClosed puts back the saved counts and cells
 * unless Confirm set closeType to 1. Clicking a preview cell opens a panel where the cell's
 * content is set as text, joined data-table columns or an advanced option, and its confirm button
 * writes that into the cell.
 */
using EvreLor.entity;
using EvreLor.IUserControl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EvreLor.UserWindow
{
    /// <summary>
    /// ExcelPropertyWin.xaml 的交互逻辑
    /// </summary>
    public partial class ExcelPropertyWin : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Row of currentDT whose values BindColumnToShow uses for the preview text of bound
        /// columns.
        /// </summary>
        public int dataIndex;
        /// <summary>
        /// The cell and preview block last left-clicked; the panel handlers read and write through
        /// these, so Tb_MouseDown must have set them first.
        /// </summary>
        public IDataGrid.CellProperty chosedCell;
        public ExcelTextBlock chosedTb;
        /// <summary>
        /// The table being edited; it must be set before the window loads, since Window_Loaded
        /// reads it straight away.
        /// </summary>
        public IDataGrid dataGrid;
        /// <summary>
        /// Working copies of the row heights and column widths in display units (multiplied by
        /// lengthScale); the table keeps its own lists until Confirm hands these over.
        /// </summary>
        private List<IDataGrid.ColProperty> colWidths = new List<IDataGrid.ColProperty>();
        private List<IDataGrid.RowProperty> rowHeights = new List<IDataGrid.RowProperty>();
        /// <summary>
        /// Set to 1 only by Confirm; any other value makes OnClosed roll back the counts and cells.
        /// </summary>
        public int closeType = 0;
        /// <summary>
        /// Data table and its column names that cells can be bound to; while currentCL is null,
        /// choosing the column source lists nothing.
        /// </summary>
        public DataTable currentDT = null;
        public List<string> currentCL = null;
        /// <summary>
        /// The table's rows, cols and cell lists as the window found them: +/− and the count boxes
        /// change the table at once, so closing without Confirm puts these back.
        /// </summary>
        private int oldRows, oldCols;
        private List<List<IDataGrid.CellProperty>> oldCells;
        /// <summary>
        /// Exposes the working column widths for binding; only replacing the whole list raises
        /// PropertyChanged, so in-place edits are followed by Items.Refresh on the list boxes.
        /// </summary>
        public List<IDataGrid.ColProperty> GetColWidths
        {
            get
            {
                return this.colWidths;
            }
            set
            {
                this.colWidths = value;
                this.OnPropertyChanged("GetColWidths");
            }
        }

        public List<IDataGrid.RowProperty> GetRowHeights
        {
            get
            {
                return this.rowHeights;
            }
            set
            {
                this.rowHeights = value;
                this.OnPropertyChanged("GetRowHeights");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged when there is a subscriber; with none, the call does nothing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public ExcelPropertyWin()
        {
            InitializeComponent();
            // The window is its own DataContext, so bindings in its markup resolve against
            // properties such as GetColWidths and GetRowHeights.
            this.DataContext = this;
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // Empty or malformed numbers keep the dialog open, before anything is changed.
            if (!(NumberBoxes.Parse(CanvaLeft, CanvaTop, LineWidth) && NumberBoxes.Parse<int>(int.TryParse, ColCount, RowCount)))
            {
                return;
            }
            // The boxes hold display units, so dividing by lengthScale gives the stored value;
            // e.g. with a scale of 2, a left of 30 in the box puts the table at 15.
            double x = double.Parse(CanvaLeft.Text) / MainWindow.lengthScale;
            double y = double.Parse(CanvaTop.Text) / MainWindow.lengthScale;

            dataGrid.cols = int.Parse(ColCount.Text);
            dataGrid.rows = int.Parse(RowCount.Text);
            dataGrid.isLock = IsLock.IsChecked.Value;
            dataGrid.isPrint = IsPrint.IsChecked.Value;
            dataGrid.SetValue(Canvas.LeftProperty, x);
            dataGrid.SetValue(Canvas.TopProperty, y);
            dataGrid.isWrap = IsWrap.IsChecked.Value;
            dataGrid.borderThickness = double.Parse(LineWidth.Text) / MainWindow.lengthScale;
            // Row heights and column widths are divided back in place, and then these same list
            // objects become the table's lists.
            foreach (IDataGrid.RowProperty rp in rowHeights)
            {
                rp.value = rp.value / MainWindow.lengthScale;
            }
            foreach (IDataGrid.ColProperty cp in colWidths)
            {
                cp.value = cp.value / MainWindow.lengthScale;
            }
            dataGrid.colWidths = colWidths;
            dataGrid.rowHeights = rowHeights;
            // Must be set before Close, because OnClosed runs during Close and reads it to decide
            // whether to roll back.
            closeType = 1;
            Close();
        }

        /// <summary>
        /// Only rows, cols and cellProperties are restored, since they are the only table values
        /// written before Confirm; position, flags, border and sizes are written only in Confirm.
        /// Cancel and closing from the title bar both end up here.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (closeType != 1)
            {
                dataGrid.rows = oldRows;
                dataGrid.cols = oldCols;
                dataGrid.cellProperties = oldCells;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // Position and border width are multiplied by lengthScale for display; Confirm divides
            // by the same factor, so an unedited value comes back unchanged up to floating-point
            // rounding.
            CanvaLeft.Text = ((double)dataGrid.GetValue(Canvas.LeftProperty) * MainWindow.lengthScale).ToString();
            CanvaTop.Text = ((double)dataGrid.GetValue(Canvas.TopProperty) * MainWindow.lengthScale).ToString();
            ColCount.Text = dataGrid.cols.ToString();
            RowCount.Text = dataGrid.rows.ToString();
            LineWidth.Text = (dataGrid.borderThickness * MainWindow.lengthScale).ToString();
            IsWrap.IsChecked = dataGrid.isWrap;
            IsLock.IsChecked = dataGrid.isLock;
            IsPrint.IsChecked = dataGrid.isPrint;
            // Snapshot taken before any handler can change the table. Each row list is copied, so
            // rows or cells later added to or removed from the table's lists do not reach the
            // snapshot.
            oldRows = dataGrid.rows;
            oldCols = dataGrid.cols;
            oldCells = dataGrid.cellProperties.ConvertAll(row => new List<IDataGrid.CellProperty>(row));
            // New RowProperty and ColProperty objects are made here, so edits in the list boxes do
            // not touch the table's own entries before Confirm.
            foreach (IDataGrid.RowProperty rp in dataGrid.rowHeights)
            {
                rowHeights.Add(new IDataGrid.RowProperty
                {
                    index = rp.index,
                    value = rp.value * MainWindow.lengthScale
                });
            }
            foreach (IDataGrid.ColProperty cp in dataGrid.colWidths)
            {
                colWidths.Add(new IDataGrid.ColProperty
                {
                    index = cp.index,
                    value = cp.value * MainWindow.lengthScale
                });
            }
            // List<T> gives no change notice, so the list boxes are refreshed by hand once the
            // lists are filled, as after every later change to them.
            ListBoxRow.Items.Refresh();
            ListBoxCol.Items.Refresh();
            // The cell lists must match the counts before the preview is built, because
            // initBindDataView indexes cellProperties[i][j] for every row and column.
            initCellProperties(dataGrid);
            initBindDataView(dataGrid);
        }

        private void Num_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any key pressed while Shift is held is swallowed, which blocks the symbols on the
            // digit keys.
            bool isShift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            if (isShift)
            {
                e.Handled = true;
                return;
            }
            // Only digits from either key row, Delete, Backspace, Tab, Enter and the numeric-pad
            // decimal point get through; the main-row period and the minus sign are blocked.
            // Pasted text is not filtered here.
            if (!((e.Key >= Key.D0 && e.Key <= Key.D9) ||
                (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) ||
                e.Key == Key.Delete || e.Key == Key.Back || e.Key == Key.Tab || e.Key == Key.Return
                || e.Key == Key.Decimal))
            {
                e.Handled = true;
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void RowCountAdd(object sender, RoutedEventArgs e)
        {
            // The count box is parsed without a guard, so it is taken to hold a whole number here.
            int cur = int.Parse(RowCount.Text);
            cur++;
            RowCount.Text = cur.ToString();
            // A new row gets the next index and a height of 50 table units, stored as 50 ×
            // lengthScale because the working list is in display units; Confirm divides it back to
            // 50.
            rowHeights.Add(new IDataGrid.RowProperty { index = rowHeights.Count + 1, value = 50 * MainWindow.lengthScale });
            ListBoxRow.Items.Refresh();
            dataGrid.rows = cur;
            initCellProperties(dataGrid);
            initBindDataView(dataGrid);
        }
        private void RowCountSub(object sender, RoutedEventArgs e)
        {
            int cur = int.Parse(RowCount.Text);
            // The − buttons stop at one row or column, so they never empty the table.
            if (cur == 1) return;
            cur--;
            RowCount.Text = cur.ToString();
            // The last row height is dropped, matching initCellProperties, which also removes cell
            // rows from the end.
            rowHeights.RemoveAt(rowHeights.Count - 1);
            ListBoxRow.Items.Refresh();
            dataGrid.rows = cur;
            initCellProperties(dataGrid);
            initBindDataView(dataGrid);
        }

        private void ColCountAdd(object sender, RoutedEventArgs e)
        {
            int cur = int.Parse(ColCount.Text);
            cur++;
            ColCount.Text = cur.ToString();
            // As for rows, with a default width of 100 table units, stored scaled.
            colWidths.Add(new IDataGrid.ColProperty { index = colWidths.Count + 1, value = 100 * MainWindow.lengthScale });
            ListBoxCol.Items.Refresh();
            dataGrid.cols = cur;
            initCellProperties(dataGrid);
            initBindDataView(dataGrid);
        }

        private void ColCountSub(object sender, RoutedEventArgs e)
        {
            int cur = int.Parse(ColCount.Text);
            if (cur == 1) return;
            cur--;
            ColCount.Text = cur.ToString();
            colWidths.RemoveAt(colWidths.Count - 1);
            ListBoxCol.Items.Refresh();
            dataGrid.cols = cur;
            initCellProperties(dataGrid);
            initBindDataView(dataGrid);
        }

        /// <summary>
        /// Resizes the cell property lists to the current rows and cols, then copies text from the
        /// table's items into cells. Rows are removed from the end or appended with dg.cols new
        /// cells; then each row is trimmed or padded against the column count the first row had on
        /// entry. E.g. going from 3×2 to 4×2 appends one row of two new cells and leaves the others
        /// as they were.
        /// </summary>
        public void initCellProperties(IDataGrid dg)
        {
            int curRows = dg.cellProperties.Count;
            int curCols = 0;
            if (curRows > 0)
            {
                curCols = dg.cellProperties[0].Count;
            }
            if (curRows > dg.rows)
            {
                for (int i = curRows; i > dg.rows; i--)
                {
                    dg.cellProperties.RemoveAt(i - 1);
                }
            }
            else
            {
                for (int i = curRows; i < dg.rows; i++)
                {
                    List<IDataGrid.CellProperty> add = new List<IDataGrid.CellProperty>();
                    for (int j = 0; j < dg.cols; j++)
                    {
                        add.Add(new IDataGrid.CellProperty());
                    }
                    dg.cellProperties.Add(add);
                }
            }
            for (int i = 0; i < dg.rows; i++)
            {
                if (curCols > dg.cols)
                {
                    for (int j = curCols; j > dg.cols; j--)
                    {
                        dg.cellProperties[i].RemoveAt(j - 1);
                    }
                }
                else
                {
                    for (int j = curCols; j < dg.cols; j++)
                    {
                        dg.cellProperties[i].Add(new IDataGrid.CellProperty());
                    }
                }
            }
            //赋初值
            List<dynamic> tableList = (List<dynamic>)dg.ItemsSource;
            // tableList[0] means the items source must hold at least one row when this runs.
            int tableRows = tableList.Count;
            int tableCols = tableList[0].Properties.Count;

            // Only cells of data type 0 take the name of the matching GridCell, found under the
            // key "property" plus the column number; cells of other types keep their own text, and
            // cells beyond the items' rows or columns are left alone.
            for (int i = 0; i < dg.rows; i++)
            {
                if (i < tableRows)
                {
                    DyDataDridModel thisTable = tableList[i];
                    for (int j = 0; j < dg.cols; j++)
                    {
                        if (j < tableCols)
                        {
                            GridCell gc = (GridCell)thisTable.Properties["property" + j];
                            IDataGrid.CellProperty thisCP = dg.cellProperties[i][j];

                            if (thisCP.dataType == 0)
                            {
                                thisCP.inText = gc.name;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the preview grid from scratch on each call, one 100×50 cell per table cell, so
        /// it follows the current counts; the real row heights and column widths are not used here.
        /// </summary>
        public void initBindDataView(IDataGrid dg)
        {
            BindDataView.Children.Clear();
            BindDataView.ColumnDefinitions.Clear();
            BindDataView.RowDefinitions.Clear();
            for (int i = 0; i < dg.cols; i++)
            {
                ColumnDefinition cd = new ColumnDefinition();
                cd.Width = new GridLength(100);
                BindDataView.ColumnDefinitions.Add(cd);
            }
            for (int i = 0; i < dg.rows; i++)
            {
                RowDefinition rd = new RowDefinition();
                rd.Height = new GridLength(50);
                BindDataView.RowDefinitions.Add(rd);
            }
            for (int i = 0; i < dg.rows; i++)
            {
                for (int j = 0; j < dg.cols; j++)
                {
                    Border b = new Border();
                    b.BorderBrush = Brushes.Black;
                    // Each cell draws its left and top edges, and only the last column and last
                    // row add right and bottom edges, so inner lines are not doubled. In a 2×2
                    // grid, cell (0,0) gets thickness (2,2,0,0) and cell (1,1) gets (2,2,2,2).
                    int rthick = 0;
                    if (j == dg.cols - 1)
                    {
                        rthick = 2;
                    }
                    int bthick = 0;
                    if (i == dg.rows - 1)
                    {
                        bthick = 2;
                    }
                    b.BorderThickness = new Thickness(2, 2, rthick, bthick);
                    b.SetValue(Grid.RowProperty, i);
                    b.SetValue(Grid.ColumnProperty, j);
                    StackPanel sp = new StackPanel();
                    ExcelTextBlock tb = new ExcelTextBlock();
                    tb.TextWrapping = TextWrapping.Wrap;
                    // The block carries its row and column so the shared mouse handlers can find
                    // its entry in cellProperties.
                    tb.rowIndex = i;
                    tb.colIndex = j;
                    tb.Text = dg.cellProperties[i][j].inText;
                    tb.Height = 48;
                    tb.MouseEnter += Tb_MouseEnter;
                    tb.MouseLeave += Tb_MouseLeave;
                    tb.MouseDown += Tb_MouseDown;
                    sp.Children.Add(tb);
                    b.Child = sp;
                    this.BindDataView.Children.Add(b);
                }
            }
        }

        private void Tb_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ExcelTextBlock tb = (ExcelTextBlock)sender;
            // A left press selects the cell and opens the property panel for it; other buttons
            // do nothing, so the panel never opens without a selected cell.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                PropertyWin.Visibility = Visibility.Visible;
                // The panel then shows the cell's stored text and type; the bound-column list is
                // filled only for type 1 cells and stays empty otherwise.
                chosedCell = dataGrid.cellProperties[tb.rowIndex][tb.colIndex];
                chosedTb = tb;
                DataShow.Text = chosedCell.inText;
                bindColumn.Items.Clear();
                DataType.SelectedIndex = chosedCell.dataType;
                if (chosedCell.dataType == 1)
                {
                    foreach (string item in chosedCell.columnBind)
                    {
                        bindColumn.Items.Add(item);
                    }

                }
            }
        }

        private void Tb_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hover highlight: blue while the pointer is over a cell block, white again once it
            // leaves.
            TextBlock b = sender as TextBlock;
            b.Background = Brushes.White;
        }

        private void Tb_MouseEnter(object sender, MouseEventArgs e)
        {
            TextBlock b = sender as TextBlock;
            b.Background = Brushes.Blue;
        }


        /// <summary>
        /// Moves the selected bound column one place up and keeps it selected; with nothing
        /// selected, or the top item selected, the order stays. The preview text is rebuilt in any
        /// case, since column order sets the order of the joined values.
        /// </summary>
        private void MoveUp_Click(object sender, RoutedEventArgs e)
        {
            int index = bindColumn.SelectedIndex;
            if (index > 0)
            {
                string cur = bindColumn.SelectedItem.ToString();
                bindColumn.Items.RemoveAt(index);
                bindColumn.Items.Insert(index - 1, cur);
                bindColumn.SelectedIndex = index - 1;
            }
            BindColumnToShow();
        }

        /// <summary>
        /// Joins the values of the bound columns from row dataIndex of currentDT with "+", in list
        /// order; e.g. columns A then B holding "x" and "y" give "x+y". With no bound columns a
        /// fixed placeholder text is shown. currentDT must be set and hold row dataIndex.
        /// </summary>
        private void BindColumnToShow()
        {
            List<string> bindList = new List<string>();
            foreach (var item in bindColumn.Items)
            {
                bindList.Add(item.ToString());
            }
            string text = "";
            if (bindList.Count > 0)
            {
                for (int i = 0; i < bindList.Count - 1; i++)
                {
                    text = text + currentDT.Rows[dataIndex][bindList[i]]?.ToString() + "+";
                }
                text += currentDT.Rows[dataIndex][bindList[bindList.Count - 1]].ToString();
                DataShow.Text = text;
            }
            else
            {
                DataShow.Text = "新建文本";
            }

        }

        private void DeleteC_Click(object sender, RoutedEventArgs e)
        {
            // Removes the selected bound column, if any, and rebuilds the preview text; with
            // nothing selected, nothing changes.
            int index = bindColumn.SelectedIndex;
            if (index != -1)
            {
                bindColumn.Items.RemoveAt(index);
                BindColumnToShow();
            }
        }

        private void DataSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            // Selection changes raised while the window is still being built are skipped, before
            // the table and chosen cell are ready.
            if (this.IsLoaded)
            {
                // Index 1 needs currentCL; it hides the advanced button and appends the column
                // names to DTlb, while indexes 0 and 2 clear both lists and index 2 shows the
                // advanced button. Each case resets the preview to the cell's stored text.
                if (cb.SelectedIndex == 1 && currentCL != null)
                {
                    DSao.Visibility = Visibility.Hidden;
                    foreach (string column in currentCL)
                    {
                        DTlb.Items.Add(column);
                    }
                    DataShow.Text = chosedCell.inText;
                }
                else if (cb.SelectedIndex == 2)
                {
                    DSao.Visibility = Visibility.Visible;
                    DataShow.Text = chosedCell.inText;
                    bindColumn.Items.Clear();
                    DTlb.Items.Clear();
                }
                else if (cb.SelectedIndex == 0)
                {
                    DataShow.Text = chosedCell.inText;
                    bindColumn.Items.Clear();
                    DTlb.Items.Clear();
                }
            }
        }

        private void DTlb_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListBox lb = sender as ListBox;
            if (lb.SelectedItem != null)
            {
                // A column can be bound only once; double-clicking one already in bindColumn does
                // nothing.
                if (!bindColumn.Items.Contains(lb.SelectedItem))
                {
                    bindColumn.Items.Add(lb.SelectedItem);
                    BindColumnToShow();
                }
            }
        }

        private void DSao_Click(object sender, RoutedEventArgs e)
        {
            // Opens the advanced options as a modal dialog over this window, handed the cell's
            // current advanced property. Its result is taken only when ShowDialog returns false
            // and the dialog's closeType is 1; then the preview shows the start value and the cell
            // keeps the returned property.
            AdvancedOption advancedOption = new AdvancedOption();
            advancedOption.Owner = this;
            advancedOption.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            advancedOption.ResizeMode = ResizeMode.NoResize;
            advancedOption.IAP = chosedCell.advancedProperty;
            bool? res = advancedOption.ShowDialog();
            if (res == false)
            {
                if (advancedOption.closeType == 1)
                {
                    DataShow.Text = advancedOption.IAP.valueStart.ToString();
                    chosedCell.advancedProperty = advancedOption.IAP;
                }
            }
        }

        /// <summary>
        /// Writes the panel's choice into the chosen cell and its preview block. Type 1 stores the
        /// preview text with every "+" removed, e.g. "x+y" becomes "xy", while the preview block
        /// keeps "x+y"; a "+" inside a column value is dropped too. Type 2 saves nothing until an
        /// advanced property exists.
        /// </summary>
        private void ComfirmDSButton_Click(object sender, RoutedEventArgs e)
        {
            int index = DataType.SelectedIndex;
            if (index == 0)
            {
                chosedCell.inText = DataShow.Text;
                chosedCell.dataType = 0;
            }
            else if (index == 1)
            {
                chosedCell.inText = "";
                string[] source = DataShow.Text.Split('+');
                foreach (string s in source)
                {
                    chosedCell.inText += s;
                }
                chosedCell.dataType = 1;
            }
            else if (index == 2)
            {
                if (chosedCell.advancedProperty == null)
                {
                    MessageBox.Show("请选择高级选项，输入序列号!");
                    return;
                }
                chosedCell.inText = DataShow.Text;
                chosedCell.dataType = 2;
            }
            // The bound column list is replaced for every type, so for types 0 and 2 it takes
            // whatever bindColumn holds at that moment.
            List<string> columnBind = new List<string>();
            foreach (var item in bindColumn.Items)
            {
                columnBind.Add(item.ToString());
            }
            chosedCell.columnBind = columnBind;
            chosedTb.Text = DataShow.Text;
        }

        private void RowCount_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
            // int.Parse runs before anything changes, so empty or non-numeric text leaves the
            // lists and the grid as they were; the box then shows the grid's count again.
            int rowscount = int.Parse(RowCount.Text);
            // Trims the working row heights from the end or pads them up to the typed count,
            // numbering new rows i+1 with the default 50-unit height, before resizing the cells
            // and rebuilding the preview.
            int length = rowHeights.Count;
            if (length > rowscount)
            {
                for (int i = length; i > rowscount; i--)
                {
                    rowHeights.RemoveAt(i - 1);
                }
            }
            else
            {
                for (int i = length; i < rowscount; i++)
                {
                    rowHeights.Add(new IDataGrid.RowProperty { index = i + 1, value = 50 * MainWindow.lengthScale });
                }
            }
            ListBoxRow.Items.Refresh();
                dataGrid.rows = rowscount;
            initCellProperties(dataGrid);
            initBindDataView(dataGrid);
            }
            catch (Exception)
            {
                // Any exception in the block, from the parse or a later step, ends here and shows
                // the table's row count again.
                RowCount.Text = dataGrid.rows.ToString();
            }
        }

        private void ColCount_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
            // As for rows: parse first, then trim or pad the working column widths with a default
            // width of 100 table units, then resize the cells and rebuild the preview.
            int colscount = int.Parse(ColCount.Text);
            int length = colWidths.Count;

            if (length > colscount)
            {
                for (int i = length; i > colscount; i--)
                {
                    colWidths.RemoveAt(i - 1);
                }
            }
            else
            {
                for (int i = length; i < colscount; i++)
                {
                    colWidths.Add(new IDataGrid.ColProperty { index = i + 1, value = 100 * MainWindow.lengthScale });
                }
            }
            ListBoxCol.Items.Refresh();
            dataGrid.cols = colscount;
            initCellProperties(dataGrid);
            initBindDataView(dataGrid);
            }
            catch (Exception)
            {
                ColCount.Text = dataGrid.cols.ToString();
            }

        }


        /// <summary>
        /// TextBlock that remembers which table cell it shows; initBindDataView sets the indexes
        /// and Tb_MouseDown reads them.
        /// </summary>
        public class ExcelTextBlock : TextBlock
        {
            public int rowIndex
            {
                get;
                set;
            }
            public int colIndex
            {
                get;
                set;
            }
        }
    }
}
