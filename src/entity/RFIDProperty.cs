using System.Collections.Generic;

namespace EvreLor.entity
{
    /// <summary>
    /// RFID 标签数据：0 固定内容, 1 数据列, 2 序列号
    /// </summary>
    public class RFIDProperty
    {
        public string inText = "";
        public int dataType;
        public List<string> columnBind = new List<string>();
        public AdvancedProperty advancedProperty = new AdvancedProperty();
    }
}
