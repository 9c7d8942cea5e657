using ZXing;

namespace EvreLor.utils
{
    /// <summary>
    /// 条码码制 codeSystem 对应的 ZXing 码制：属性窗口的码制列表 0 条形码、1 二维码（导入的 JSON 的 1 也画成二维码）；导入的 JSON 另用
    /// 5 EAN-13, 6 EAN-8, 10 标准 25 码, 12 工业 25 码, 27 Code 11, 31 Code 128, 32 Code 128-A。
    /// ZXing 不能生成的码制用 Code 128
    /// </summary>
    public static class BarcodeSymbology
    {
        public static BarcodeFormat ToFormat(int codeSystem)
        {
            switch (codeSystem)
            {
                case 1:
                    return BarcodeFormat.QR_CODE;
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
