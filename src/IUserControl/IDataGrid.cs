/*
 * Holds a table element's data: row and column counts, default sizes, per-row and per-column
 * sizes, and per-cell text and style. MainWindow.initDataGrid pads cellProperties to rows by cols
 * and builds the columns and rows from it. It reads colWidths and rowHeights by list position, not
 * by their index field.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using EvreLor.entity;

namespace EvreLor.IUserControl
{
    /// <summary>
    /// 表格元素；由 MainWindow.initDataGrid 按这些属性布局
    /// </summary>
    public class IDataGrid : DataGrid
    {
        public int rows;
        public int cols;
        /// <summary>
        /// rowHeight and colWidth are the fallbacks when rowHeights or colWidths have fewer entries
        /// than rows or cols.
        /// </summary>
        public double rowHeight;
        public double colWidth;
        public double borderThickness;
        public bool isPrint = true;
        public bool isLock;
        public bool hasHeader;
        public bool isWrap;
        /// <summary>各列宽度，index 从 1 开始</summary>
        public List<ColProperty> colWidths = new List<ColProperty>();
        /// <summary>各行高度，index 从 1 开始</summary>
        public List<RowProperty> rowHeights = new List<RowProperty>();
        /// <summary>各单元格的内容与样式，按行排列</summary>
        public List<List<CellProperty>> cellProperties = new List<List<CellProperty>>();

        public class ColProperty
        {
            public int index { get; set; }
            public double value { get; set; }
        }

        public class RowProperty
        {
            public int index { get; set; }
            public double value { get; set; }
        }

        public class CellProperty
        {
            public string inText { get; set; } = "";
            public string fontFamily { get; set; }
            /// <summary>
            /// A fontSize of zero or less, or an empty fontFamily, leaves that cell on the grid's
            /// own font.
            /// </summary>
            public double fontSize { get; set; }
            /// <summary>0 固定内容, 1 数据列, 2 序列号</summary>
            public int dataType { get; set; }
            public List<string> columnBind { get; set; } = new List<string>();
            public AdvancedProperty advancedProperty { get; set; }
        }
    }
}
