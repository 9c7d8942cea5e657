/*
 * Serial-number settings carried by an RFID tag's data; the defaults give an empty prefix, step 1
 * and one record.
 */
namespace EvreLor.entity
{
    /// <summary>
    /// 序列号属性：前缀、起始值、步长、递增方式与记录数
    /// </summary>
    public class AdvancedProperty
    {
        public string prefix = "";
        public long valueStart;
        public long stepSize = 1;
        public int scaleType;
        /// <summary>0 递增, 其他 递减</summary>
        public int increaseModel;
        public int recordeNumber = 1;
    }
}
