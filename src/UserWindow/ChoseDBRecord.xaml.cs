/*
 * Lets the user pick records from a DataTable in a grid and returns their numbers as a sorted
 * list. The caller sets currentDT, currentCL and isChecked before the window loads. On load, the
 * table is turned into two row lists of dynamic models: ms1 numbers the data rows from 1, and ms2
 * puts the column-name row first as record 1. Selecting cells in the number column writes a
 * compact range text such as "1-3,5" into DTrecord. Confirm parses that text back into
 * printRecords and sets closeType.
 */
using EvreLor.entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace EvreLor.UserWindow
{
    /// <summary>
    /// ChoseDBRecord.xaml 的交互逻辑
    /// </summary>
    public partial class ChoseDBRecord : Window
    {
        public List<Object> ms1;//datagrid绑定数据，可多选
        public List<Object> ms2;//datagrid绑定数据，不可多选（单选）
        /// <summary>
        /// Range text last shown in or read from DTrecord, e.g. "1-3,5,7...".
        /// </summary>
        public String recordSet;
        /// <summary>
        /// Its Count decides how many grid columns are created on load, so it should be one less
        /// than the number of properties built per row.
        /// </summary>
        public List<string> currentCL { get; set; }
        /// <summary>
        /// Sorted record numbers; after a successful confirm this is the window's result.
        /// </summary>
        public List<int> printRecords;
        /// <summary>
        /// Must be set before the window loads; the "..." form expands up to its Rows.Count.
        /// </summary>
        public DataTable currentDT;
        /// <summary>
        /// When true the grid shows ms2, so the column-name row becomes selectable as record 1.
        /// </summary>
        public bool? isChecked = false;
        /// <summary>
        /// Stays 0 for Cancel or closing the window; Confirm sets it to 1 just before closing.
        /// </summary>
        public int closeType = 0;
        /// <summary>
        /// Each row model gets properties property0..propertyN, where property0 holds the record
        /// number and the rest hold cell text; any exception only shows a message box and leaves
        /// the lists partly filled.
        /// </summary>
        public void DataTableToDataGrid(DataTable dt)
        {
            try
            {
                //获取行数、列数。
                int rows = dt.Rows.Count;
                int columns = dt.Columns.Count;

                ms1 = new List<object>();
                ms2 = new List<object>();

                dynamic item = new DyDataDridModel();
                // Uses <= because column 0 is the extra number column, so a 3-column table yields
                // property0..property3.
                for (int columnsCount = 0; columnsCount <= columns; columnsCount++)
                {
                    //第一列是单选框，所以该列数据均设为“1”
                    if (columnsCount == 0)
                    {
                        item.AddProperty("property" + columnsCount.ToString(), new GridCell { name = "1" }, "列" + columnsCount.ToString());
                    }
                    else
                    {
                        item.AddProperty("property" + columnsCount.ToString(), new GridCell { name = dt.Columns[columnsCount - 1].ColumnName }, "列" + columnsCount.ToString());
                    }

                }
                // The column-name row is added only to ms2, ahead of the data rows.
                ms2.Add(item);
                //遍历行数，添加每一行的数据。
                for (int i = 0; i < rows; i++)
                {
                    dynamic row = new DyDataDridModel();
                    for (int j = 0; j <= columns; j++)
                    {
                        //第一列是单选框，所以该列不进行数据填充
                        if (j == 0)
                        {
                            // ms1 numbers are 1-based, so the first data row is record 1.
                            row.AddProperty("property" + j.ToString(), new GridCell { name = (i + 1).ToString() }, "列" + j.ToString());
                        }
                        else
                        {
                            row.AddProperty("property" + j.ToString(), new GridCell { name = dt.Rows[i][j - 1].ToString() }, "列" + j.ToString());
                        }

                    }

                    ms1.Add(row);
                }
                //产生第二个集合
                for (int i = 0; i < rows; i++)
                {
                    dynamic row = new DyDataDridModel();
                    for (int j = 0; j <= columns; j++)
                    {

                        //第一列是单选框，所以该列不进行数据填充
                        if (j == 0)
                        {
                            // In ms2 the column-name row already holds 1, so data row 0 becomes 2.
                            row.AddProperty("property" + j.ToString(), new GridCell { name = (i + 2).ToString()+"" }, "列" + j.ToString());
                        }
                        else
                        {
                            row.AddProperty("property" + j.ToString(), new GridCell { name = dt.Rows[i][j - 1].ToString() }, "列" + j.ToString());
                        }

                    }
                    ms2.Add(row);
                }

            }
            catch
            {
                MessageBox.Show("选择数据库错误！");
            }
        }
        public ChoseDBRecord()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DataTableToDataGrid(currentDT);
                // Creates Count+1 columns headed "Column0".."ColumnN"; the selection handler
                // relies on the "Column0" header.
                for (int i = 0; i <= currentCL.Count; i++)
                {
                    var textcolumn = new DataGridTextColumn();
                    textcolumn.Header = "Column" + i.ToString();
                    textcolumn.Binding = new Binding("property" + i.ToString() + ".name");
                    this.RecordGrid.Columns.Add(textcolumn);
                }
                // A null isChecked counts as false and falls back to ms1.
                if (isChecked == true)
                {
                    this.RecordGrid.ItemsSource = ms2;
                }
                else
                {
                    this.RecordGrid.ItemsSource = ms1;
                }
                // Subscribed only after ItemsSource is set, so building the grid does not fire the
                // handler.
                this.RecordGrid.SelectedCellsChanged += RecordGrid_SelectedCellsChanged;
            }
            catch
            {
                MessageBox.Show("数据库错误！");
            }

        }

        private void RecordGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            IList<DataGridCellInfo> selectCells = this.RecordGrid.SelectedCells;
            List<int> records = new List<int>();
            if (selectCells.Count > 0)
            {
                foreach (DataGridCellInfo x in selectCells)
                {
                    var item = x.Item as DyDataDridModel;
                    if (item != null)
                    {
                        // Only cells in the number column count, so selecting a whole row yields
                        // its number once.
                        if (x.Column.Header.ToString().Equals("Column0"))
                        {
                            {
                                object cell;
                                item.Properties.TryGetValue("property0", out cell);
                                records.Add(int.Parse(((GridCell)cell).name));

                            }

                        }
                    }

                }
                // The range compression below assumes ascending order.
                records.Sort();
            }
            printRecords = records;
            string record = "";
            int continueFlag = 0;
            System.Diagnostics.Debug.WriteLine(currentDT.Rows.Count);
            // Trace for [1,2,3,5,7,8] with 10 rows: "1", then 2 and 3 bump continueFlag, 5 closes
            // the run as "1-3,5", 7 adds ",7", and the last item 8 adds "-8", giving "1-3,5,7-8".
            // A single item gives just that number; an empty selection gives "".
            for (int i = 0; i < printRecords.Count; i++)
            {
                if (i == 0)
                {
                    record = record + printRecords[i].ToString();
                }
                else if (i == printRecords.Count - 1)
                {
                    if (printRecords[i] == printRecords[i - 1] + 1)
                    {
                        // A final run that reaches Rows.Count ends in "..." instead of "-n"; with
                        // 8 rows the trace above gives "1-3,5,7...".
                        if (printRecords[i] == currentDT.Rows.Count)
                        {
                            record = record + "...";
                        }
                        else
                        {
                            record = record + "-" + printRecords[i].ToString();
                        }
                    }
                    else
                    {
                        if (continueFlag > 0)
                        {
                            // The last item breaks a run, so the run is closed first and the last
                            // item is then appended alone.
                            record = record + "-" + printRecords[i - 1].ToString() + "," + printRecords[i].ToString();
                        }

                        else
                        {
                            record = record + "," + printRecords[i].ToString();
                        }
                    }
                }
                else
                {

                    if (printRecords[i] == printRecords[i - 1] + 1)
                    {
                        // Only counts the run; its end is written when a gap appears or at the
                        // last item.
                        continueFlag += 1;
                        continue;
                    }
                    else
                    {
                        if (continueFlag > 0)
                        {
                            record = record + "-" + printRecords[i - 1].ToString() + "," + printRecords[i].ToString();
                            continueFlag = 0;
                        }
                        else
                        {
                            record = record + "," + printRecords[i].ToString();
                        }
                    }

                }
            }
            // Also shown as editable text, so Confirm reads the box and not printRecords.
            this.DTrecord.Text = record;
            this.recordSet = record;
        }

        /// <summary>
        /// Parses the box text, which the user may have edited, back into record numbers.
        /// </summary>
        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            recordSet = this.DTrecord.Text;
            List<int> records = new List<int>();
            var ranges = recordSet.Split(',');
            try
            {
                foreach (var item in ranges)
                {
                    // "a-b" is expanded inclusively; this is checked before "..." because "7..."
                    // has no dash.
                    if (item.Contains("-"))
                    {
                        var bounds = item.Split('-');
                        for (int i = int.Parse(bounds[0]); i <= int.Parse(bounds[1]); i++)
                        {
                            records.Add(i);
                        }
                    }
                    else if (item.Contains("..."))
                    {
                        var first = item.Replace("...", "");
                        // "n..." is expanded from n up to currentDT.Rows.Count.
                        for (int i = int.Parse(first); i <= currentDT.Rows.Count; i++)
                        {
                            records.Add(i);
                        }
                    }
                    else
                    {
                        // Empty text or any non-number throws here; the catch keeps the window
                        // open.
                        records.Add(int.Parse(item));
                    }
                }
                // Duplicates are kept, e.g. "1-3,2" gives 1,2,2,3.
                records.Sort();
                printRecords = records;
                closeType = 1;
                this.Close();
            }
            catch (Exception e1)
            {
                System.Diagnostics.Debug.WriteLine(e1.Message);
                MessageBox.Show("输入的数据库记录格式有误！");
            }
        }

        /// <summary>
        /// Closes with closeType still 0, so the caller can tell this apart from a confirm.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ChoseAll_Click(object sender, RoutedEventArgs e)
        {
            // Selecting every cell fires SelectedCellsChanged, so the box is filled with the full
            // range.
            this.RecordGrid.SelectAllCells();

        }

        private void CancelChoseAll_Click(object sender, RoutedEventArgs e)
        {
            // Raises the same event with no cells selected, so the box is cleared.
            this.RecordGrid.UnselectAllCells();
        }
    }
}
