namespace EvreLor.entity
{
    /// <summary>
    /// 数据表格的一个单元格
    /// </summary>
    public class GridCell
    {
        public string name { get; set; }
    }
}
