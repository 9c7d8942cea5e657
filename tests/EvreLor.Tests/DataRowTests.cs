using System.Collections.Generic;
using EvreLor.entity;
using Xunit;

namespace EvreLor.Tests
{
    public class DataRowTests
    {
        [Fact]
        public void RowBuiltThroughDynamicIsReadBackByNameAndThroughProperties()
        {
            // as ChoseDBRecord.DataTableToDataGrid and the table import build a row
            dynamic row = new DyDataDridModel();
            row.AddProperty("property0", new GridCell { name = "1" }, "列0");
            row.AddProperty("property1", new GridCell { name = "苹果" }, "列1");

            // what the data grid binding "property1.name" resolves
            Assert.Equal("苹果", (string)row.property1.name);
            // what ChoseDBRecord and ShowData read back
            Dictionary<string, object> properties = ((DyDataDridModel)row).Properties;
            Assert.Equal(2, properties.Count);
            Assert.Equal("1", ((GridCell)properties["property0"]).name);
        }
    }
}
