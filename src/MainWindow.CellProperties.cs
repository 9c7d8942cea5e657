using System.Collections.Generic;
using EvreLor.entity;

namespace EvreLor
{
    public partial class MainWindow
    {
        /// <summary>
        /// Resizes cellProperties to rows x cols, keeping existing cells at their positions, then
        /// copies bound row values into cells whose dataType is 0.
        /// </summary>
        public void initCellProperties(IUserControl.IDataGrid dg)
        {
            int num1 = dg.cellProperties.Count;
            var num2 = 0;
            if (num1 > 0)
            {
                num2 = dg.cellProperties[0].Count;
            }
            if (num1 > dg.rows)
            {
                // Removes from the end so indexes stay valid; e.g. 5 rows down to 3 drops indexes
                // 4 then 3.
                for (var index = num1; index > dg.rows; --index)
                    dg.cellProperties.RemoveAt(index - 1);
            }
            else
            {
                for (var index = num1; index < dg.rows; ++index)
                {
                    var cellPropertyList = new List<IUserControl.IDataGrid.CellProperty>();
                    for (var index2 = 0; index2 < dg.cols; ++index2)
                        cellPropertyList.Add(new IUserControl.IDataGrid.CellProperty());
                    dg.cellProperties.Add(cellPropertyList);
                }
            }

            // Runs after row resizing because trimmed rows keep their old widths and must still be
            // fitted to cols.
            for (var index1 = 0; index1 < dg.rows; ++index1)
            {
                var count = dg.cellProperties[index1].Count;
                if (count > dg.cols)
                    for (var index2 = count; index2 > dg.cols; --index2)
                        dg.cellProperties[index1].RemoveAt(index2 - 1);
                else
                    for (var index2 = count; index2 < dg.cols; ++index2)
                        dg.cellProperties[index1].Add(new IUserControl.IDataGrid.CellProperty());
            }

            var itemsSource = (List<dynamic>)dg.ItemsSource;
            var num3 = itemsSource.Count;
            // Column count comes from the first data row only; later rows are assumed to expose
            // the same "propertyN" keys.
            int num4 = num3 > 0 ? (int)itemsSource[0].Properties.Count : 0;
            for (var index = 0; index < dg.rows; ++index)
            {
                if (index < num3)
                {
                    DyDataDridModel dyDataDridModel = itemsSource[index];
                    for (var index2 = 0; index2 < dg.cols; ++index2)
                    {
                        // Cells past the data's column count keep their current text.
                        if (index2 < num4)
                        {
                            var properties = (GridCell)dyDataDridModel.Properties["property" + index2];
                            var cellProperty = dg.cellProperties[index][index2];
                            if (cellProperty.dataType == 0)
                            {
                                cellProperty.inText = properties.name;
                            }
                        }
                    }
                }
            }
        }
    }
}
