/*
 * A control shared by the text and RFID dialogs that chooses an element's content source through
 * DataType: index 0 is fixed text, 1 is data-source columns and 2 is a serial number. The host
 * sets currentCL and currentDT, calls Load, then reads Text, ColumnBind and advancedProperty back.
 * For columns, double-clicking DTlb appends to bindColumn, MoveUp and DeleteC reorder or remove
 * entries, and BindColumnToShow rewrites DataShow from the first data row. For serial numbers,
 * DSao opens AdvancedOption.
 */
using EvreLor.entity;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvreLor.UserWindow
{
    /// <summary>
    /// 元素内容的来源：固定值、数据源的列（按绑定顺序连接）或序列号。文本与 RFID 对话框共用。
    /// </summary>
    public partial class DataBindPanel : UserControl
    {
        public List<string> currentCL;
        public DataTable currentDT;
        public AdvancedProperty advancedProperty;

        public DataBindPanel()
        {
            InitializeComponent();
        }

        public void Load(int dataType, string text, List<string> columnBind, AdvancedProperty advanced)
        {
            advancedProperty = advanced;
            // The index is set first because, when it changes, DataType_SelectionChanged clears
            // bindColumn, which would erase the columns added below.
            DataType.SelectedIndex = dataType;
            if (dataType == 1 && columnBind != null)
            {
                foreach (string column in columnBind)
                {
                    bindColumn.Items.Add(column);
                }
            }
            DataShow.Text = text;
        }

        /// <summary>内容；数据源时为预览中各列的值，去掉分隔的 '+'</summary>
        public string Text
        {
            // Example: bound columns Name and Code with a first row of Tom and 42 preview as
            // Tom+42, and Text returns Tom42.
            get { return DataType.SelectedIndex == 1 ? DataShow.Text.Replace("+", "") : DataShow.Text; }
        }

        public List<string> ColumnBind
        {
            get { return bindColumn.Items.Cast<object>().Select(x => x.ToString()).ToList(); }
        }

        private void DataType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Switching the source drops any bound columns; the column list is refilled only for
            // index 1, and only if the host supplied currentCL.
            bindColumn.Items.Clear();
            DTlb.Items.Clear();
            DSao.Visibility = DataType.SelectedIndex == 2 ? Visibility.Visible : Visibility.Hidden;
            if (DataType.SelectedIndex == 1 && currentCL != null)
            {
                foreach (string column in currentCL)
                {
                    DTlb.Items.Add(column);
                }
            }
        }

        private void DTlb_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A column can be bound only once; a second double-click on it does nothing.
            if (DTlb.SelectedItem != null && !bindColumn.Items.Contains(DTlb.SelectedItem))
            {
                bindColumn.Items.Add(DTlb.SelectedItem);
                BindColumnToShow();
            }
        }

        private void MoveUp_Click(object sender, RoutedEventArgs e)
        {
            int i = bindColumn.SelectedIndex;
            // Index 0 is already at the top and -1 means no selection, so both are ignored;
            // reselecting the moved item lets repeated clicks keep moving it up.
            if (i > 0)
            {
                object item = bindColumn.SelectedItem;
                bindColumn.Items.RemoveAt(i);
                bindColumn.Items.Insert(i - 1, item);
                bindColumn.SelectedIndex = i - 1;
                BindColumnToShow();
            }
        }

        private void DeleteC_Click(object sender, RoutedEventArgs e)
        {
            if (bindColumn.SelectedIndex != -1)
            {
                bindColumn.Items.RemoveAt(bindColumn.SelectedIndex);
                BindColumnToShow();
            }
        }

        /// <summary>
        /// 预览第一条记录中绑定各列的值，以 '+' 分隔
        /// </summary>
        private void BindColumnToShow()
        {
            // Without rows the preview keeps its previous text.
            if (currentDT == null || currentDT.Rows.Count == 0)
            {
                return;
            }
            DataShow.Text = string.Join("+", ColumnBind.Select(c => currentDT.Rows[0][c]?.ToString()));
        }

        private void DSao_Click(object sender, RoutedEventArgs e)
        {
            AdvancedOption advancedOption = new AdvancedOption();
            advancedOption.Owner = Window.GetWindow(this);
            advancedOption.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            advancedOption.ResizeMode = ResizeMode.NoResize;
            advancedOption.IAP = advancedProperty;
            if (advancedOption.ShowDialog() == false && advancedOption.closeType == 1)
            {
                advancedProperty = advancedOption.IAP;
                DataShow.Text = advancedOption.IAP.prefix + advancedOption.IAP.valueStart.ToString();
            }
        }
    }
}
