using ZXing;

namespace EvreLor.utils
{
    /// <summary>
    /// 条码码制 codeSystem（模板与导入的 JSON 按 1 UPC-A, 5 EAN-13, 6 EAN-8, 10 标准 25 码, 12 工业 25 码,
    /// 27 Code 11, 31 Code 128, 32 Code 128-A 编号）对应的 ZXing 码制；ZXing 不能生成的码制用 Code 128
    /// </summary>
    public static class BarcodeSymbology
    {
        public static BarcodeFormat ToFormat(int codeSystem)
        {
            switch (codeSystem)
            {
                case 1:
                    return BarcodeFormat.UPC_A;
                case 5:
                    return BarcodeFormat.EAN_13;
                case 6:
                    return BarcodeFormat.EAN_8;
                default:
                    return BarcodeFormat.CODE_128;
            }
        }
    }
}
