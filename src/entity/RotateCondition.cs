namespace EvreLor.entity
{
    /// <summary>
    /// 元素旋转状态（rotateConditions 的值）
    /// </summary>
    public class RotateCondition
    {
        public double Angle;
    }
}
