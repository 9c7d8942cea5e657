using System;
using System.IO;
using EvreLor.utils;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace EvreLor.Tests
{
    public class ExcelReaderTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory("evrelor").FullName;

        public void Dispose() => Directory.Delete(dir, true);

        // a workbook with a sheet of products (header row, then two rows; 全称 is a formula) and an empty sheet
        private string Workbook(IWorkbook workbook, string name)
        {
            ISheet sheet = workbook.CreateSheet("产品");
            string[][] rows = { new[] { "名称", "编号", "全称" }, new[] { "苹果", "1001" }, new[] { "梨", "1002" } };
            for (int r = 0; r < rows.Length; r++)
            {
                IRow row = sheet.CreateRow(r);
                for (int c = 0; c < rows[r].Length; c++)
                {
                    row.CreateCell(c).SetCellValue(rows[r][c]);
                }
            }
            sheet.GetRow(2).GetCell(1).SetCellValue(1002d);
            sheet.GetRow(1).CreateCell(2).SetCellFormula("A2&B2");
            workbook.CreateSheet("空");
            string path = Path.Combine(dir, name);
            using (FileStream fs = File.Create(path))
            {
                workbook.Write(fs);
            }
            return path;
        }

        [Fact]
        public void XlsxSheetWithHeaderGivesNamedColumnsAndDataRows()
        {
            var tables = ExcelReader.Read(Workbook(new XSSFWorkbook(), "data.xlsx"), true);

            Assert.Equal(new[] { "产品", "空" }, new[] { tables[0].TableName, tables[1].TableName });
            Assert.Equal("名称", tables[0].Columns[0].ColumnName);
            Assert.Equal(2, tables[0].Rows.Count);
            Assert.Equal("1001", tables[0].Rows[0]["编号"]);
            // a numeric cell reads as it is shown
            Assert.Equal("1002", tables[0].Rows[1]["编号"]);
            // a formula cell reads as its value
            Assert.Equal("苹果1001", tables[0].Rows[0]["全称"]);
            Assert.Empty(tables[1].Columns);
        }

        [Fact]
        public void XlsSheetWithoutHeaderKeepsEveryRowUnderNumberedColumns()
        {
            var table = ExcelReader.Read(Workbook(new HSSFWorkbook(), "data.xls"), false)[0];

            Assert.Equal("列1", table.Columns[0].ColumnName);
            Assert.Equal(3, table.Rows.Count);
            Assert.Equal("名称", table.Rows[0]["列1"]);
        }

        [Fact]
        public void TemplateWithoutDataFileLoadsNothing()
        {
            // every saved template holds DBFilePath, "" when no data is bound
            Assert.Empty(ExcelReader.Read("", false));
        }
    }
}
