namespace EvreLor.utils
{
    /// <summary>
    /// 打印机状态应答的解析。应答布局（OpratePrinter.ReadFile 读到的字节）：
    ///   字节 0-1  纸张宽度 Width，毫米，高字节在前
    ///   字节 2-3  标签高度 RectHeight，毫米，高字节在前
    ///   字节 4    RFID 状态：0 等待写入，1 写入完成，2 写入错误
    /// 不足 5 个字节的应答不可用：三个值都为 0（尺寸未知，RFID 等待中）。
    /// </summary>
    public static class PrinterMessage
    {
        public static int Width;
        public static int RectHeight;
        public static byte RFIDState;

        public static void Init(byte[] reply)
        {
            Width = 0;
            RectHeight = 0;
            RFIDState = 0;
            if (reply == null || reply.Length < 5)
            {
                return;
            }
            Width = (reply[0] << 8) | reply[1];
            RectHeight = (reply[2] << 8) | reply[3];
            RFIDState = reply[4];
        }
    }
}
