using EvreLor.utils;
using ZXing;
using ZXing.Common;
using Xunit;

namespace EvreLor.Tests
{
    public class BarcodeTests
    {
        private static BitMatrix Encode(int codeSystem, string text) =>
            new MultiFormatWriter().encode(text, BarcodeSymbology.ToFormat(codeSystem), 0, 0,
                new System.Collections.Generic.Dictionary<EncodeHintType, object> { { EncodeHintType.MARGIN, 0 } });

        [Fact]
        public void ImportedEanCodeIsDrawnAsEan13()
        {
            // the JSON import's codeSystem 5; 95 modules make an EAN-13 symbol
            Assert.Equal(BarcodeFormat.EAN_13, BarcodeSymbology.ToFormat(5));
            Assert.Equal(95, Encode(5, "690123456789").Width);
        }

        [Fact]
        public void DialogsQrEntryDrawsTheDefaultTextAsAQrCode()
        {
            // the barcode dialog's 码制 二维码 (1) with a new barcode's text
            Assert.Equal(BarcodeFormat.QR_CODE, BarcodeSymbology.ToFormat(1));
            BitMatrix qr = Encode(1, "123456");
            Assert.Equal(qr.Width, qr.Height);
        }

        [Fact]
        public void SystemsWithoutAZxingWriterFallBackToCode128AndTakeAnyText()
        {
            // Code 11 (27), 2 of 5 (10, 12) and the dialog's first entry (0)
            foreach (int codeSystem in new[] { 0, 10, 12, 27, 31, 32 })
            {
                Assert.Equal(BarcodeFormat.CODE_128, BarcodeSymbology.ToFormat(codeSystem));
            }
            Assert.True(Encode(27, "AB-12").Width > 0);
        }
    }
}
