/*
 * Picks an Excel data source: the file is read into one DataTable per sheet, and one sheet is made
 * current along with its column names and the ms1/ms2 lists that ChoseDBRecord builds. The owner
 * copies this state in before ShowDialog and reads it back when closeType is 1. GetDataByFileName
 * can also be called without showing the window. Browse, the header checkbox and the sheet list
 * each reload or reselect, then refresh the controls through ShowSheets.
 */
using EvreLor.utils;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvreLor.UserWindow
{
    /// <summary>
    /// DataPopUp.xaml 的交互逻辑：选择 Excel 数据源（每个工作表一个 DataTable）
    /// </summary>
    public partial class DataPopUp : Window
    {
        /// <summary>第一行为列名</summary>
        public bool? isChecked = false;
        public DataTable currentDT;
        public List<DataTable> DTS;
        public List<string> currentCL;
        public List<object> ms1;
        public List<object> ms2;
        public string currentFilePath;
        /// <summary>当前工作表在 DTS 中的索引</summary>
        public int currentIndex;
        /// <summary>工作表名</summary>
        public string[] currentSS;
        /// <summary>1 确定</summary>
        public int closeType = 0;

        public DataPopUp()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 不显示窗口，按 isChecked 读取 path 的第 currentIndex 个工作表；"" 时没有数据
        /// </summary>
        public void GetDataByFileName(string path)
        {
            currentFilePath = path;
            DTS = ExcelReader.Read(path, isChecked == true);
            currentSS = DTS.Select(t => t.TableName).ToArray();
            // A saved sheet index past the end of a shorter file falls back to the first sheet.
            SelectSheet(currentIndex < DTS.Count ? currentIndex : 0);
        }

        private void SelectSheet(int index)
        {
            currentIndex = index;
            // An empty workbook leaves currentDT and currentCL null, and ms1 and ms2 stay null.
            currentDT = DTS.Count > index ? DTS[index] : null;
            currentCL = currentDT?.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
            ms1 = null;
            ms2 = null;
            if (currentDT != null)
            {
                // 数据行与 ChoseDBRecord 显示的相同
                ChoseDBRecord rows = new ChoseDBRecord();
                // The ChoseDBRecord window is never shown; it only builds the two lists and is
                // then closed.
                rows.DataTableToDataGrid(currentDT);
                ms1 = rows.ms1;
                ms2 = rows.ms2;
                rows.Close();
            }
        }

        private void ShowSheets()
        {
            FilePath.Text = currentFilePath;
            Sheets.ItemsSource = currentSS;
            Sheets.SelectedIndex = currentSS == null ? -1 : currentIndex;
            Preview.ItemsSource = currentDT?.DefaultView;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FirstRowHeader.IsChecked = isChecked;
            ShowSheets();
        }

        private void Load(string path)
        {
            try
            {
                GetDataByFileName(path);
            }
            catch (Exception ex)
            {
                MessageBox.Show("读取 Excel 文件失败：" + ex.Message);
            }
            // ShowSheets runs even after a failed read, so the controls show whatever state is
            // left.
            ShowSheets();
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Excel 文件|*.xls;*.xlsx";
            if (ofd.ShowDialog(this) == true)
            {
                // A new file starts on its first sheet.
                currentIndex = 0;
                Load(ofd.FileName);
            }
        }

        private void FirstRowHeader_Click(object sender, RoutedEventArgs e)
        {
            isChecked = FirstRowHeader.IsChecked;
            if (!string.IsNullOrEmpty(currentFilePath))
            {
                // The file is read again because the header choice changes both the column names
                // and which rows count as data.
                Load(currentFilePath);
            }
        }

        private void Sheets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // ShowSheets setting SelectedIndex raises this event too; comparing with currentIndex
            // keeps that from selecting the same sheet a second time.
            if (DTS != null && Sheets.SelectedIndex >= 0 && Sheets.SelectedIndex != currentIndex)
            {
                SelectSheet(Sheets.SelectedIndex);
                Preview.ItemsSource = currentDT?.DefaultView;
            }
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            this.closeType = 1;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
