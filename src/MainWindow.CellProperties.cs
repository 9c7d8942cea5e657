/*
 * Resizes the grid's per-cell property table to exactly dg.rows by dg.cols, then copies each bound
 * cell's name into the matching property's inText where dataType is 0. Rows and columns are
 * trimmed from the end or padded with default CellProperty objects, so surviving entries keep
 * their settings.
 */
using System.Collections.Generic;
using EvreLor.entity;

namespace EvreLor
{
    public partial class MainWindow
    {
        public void initCellProperties(IUserControl.IDataGrid dg)
        {
            int curRows = dg.cellProperties.Count;
            // Trimming removes from the end, so 5 rows shrinking to 3 removes index 4, then index
            // 3.
            if (curRows > dg.rows)
            {
                for (var row = curRows; row > dg.rows; --row)
                    dg.cellProperties.RemoveAt(row - 1);
            }
            else
            {
                for (var row = curRows; row < dg.rows; ++row)
                {
                    var cellPropertyList = new List<IUserControl.IDataGrid.CellProperty>();
                    for (var col = 0; col < dg.cols; ++col)
                        cellPropertyList.Add(new IUserControl.IDataGrid.CellProperty());
                    dg.cellProperties.Add(cellPropertyList);
                }
            }

            // Rows kept from before may still have an old column count; this pass brings every row
            // to dg.cols.
            for (var row = 0; row < dg.rows; ++row)
            {
                var count = dg.cellProperties[row].Count;
                if (count > dg.cols)
                    for (var col = count; col > dg.cols; --col)
                        dg.cellProperties[row].RemoveAt(col - 1);
                else
                    for (var col = count; col < dg.cols; ++col)
                        dg.cellProperties[row].Add(new IUserControl.IDataGrid.CellProperty());
            }

            var itemsSource = (List<dynamic>)dg.ItemsSource;
            var tableRows = itemsSource.Count;
            // The column count comes only from the first row's Properties count, and is 0 when
            // there are no rows.
            int tableCols = tableRows > 0 ? (int)itemsSource[0].Properties.Count : 0;
            for (var row = 0; row < dg.rows; ++row)
            {
                if (row < tableRows)
                {
                    DyDataDridModel dyDataDridModel = itemsSource[row];
                    for (var col = 0; col < dg.cols; ++col)
                    {
                        if (col < tableCols)
                        {
                            // Cells are keyed by column index, so column 2 reads "property2".
                            var cell = (GridCell)dyDataDridModel.Properties["property" + col];
                            var cellProperty = dg.cellProperties[row][col];
                            // Only properties with dataType 0 take the cell's name; others keep
                            // their existing inText.
                            if (cellProperty.dataType == 0)
                            {
                                cellProperty.inText = cell.name;
                            }
                        }
                    }
                }
            }
        }
    }
}
