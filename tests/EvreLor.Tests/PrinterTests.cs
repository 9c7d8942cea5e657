using System;
using System.IO;
using EvreLor.utils;
using Xunit;

namespace EvreLor.Tests
{
    public class PrinterTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory("evrelor").FullName;

        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void UpgradeCommandReachesTheDeviceAlikeAsStringAndAsBytes()
        {
            // HardWareUpgrateCopy: U213 gets the command as a string, U313 as bytes
            string asText = Path.Combine(dir, "u213"), asBytes = Path.Combine(dir, "u313");
            OpratePrinter.WriteFile(asText, "\u0001#Eg\u0089«Íï");
            OpratePrinter.WriteByteFile(asBytes, new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF });
            Assert.Equal(new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF }, File.ReadAllBytes(asText));
            Assert.Equal(File.ReadAllBytes(asText), File.ReadAllBytes(asBytes));
        }

        [Fact]
        public void StatusReplyIsReadAndParsedIntoLabelSizeAndRfidState()
        {
            // as LabelSetWin reads the label size and GetPrinterRFIDState the tag state
            string device = Path.Combine(dir, "printer");
            OpratePrinter.WriteByteFile(device, new byte[] { 0, 90, 0, 50, 1 });
            Assert.True(OpratePrinter.ReadFile(device));
            PrinterMessage.Init(OpratePrinter.LastRead);
            Assert.Equal(90, PrinterMessage.Width);
            Assert.Equal(50, PrinterMessage.RectHeight);
            Assert.Equal(1, PrinterMessage.RFIDState);

            OpratePrinter.WriteByteFile(device, new byte[] { 0x01, 0x2C, 0, 40, 2 });
            Assert.True(OpratePrinter.ReadFile(device));
            PrinterMessage.Init(OpratePrinter.LastRead);
            Assert.Equal(300, PrinterMessage.Width);
            Assert.Equal(2, PrinterMessage.RFIDState);
        }

        [Fact]
        public void ShortReplyLeavesSizeUnknownAndTagPending()
        {
            PrinterMessage.Init(new byte[] { 0, 90, 0, 50, 2 });
            PrinterMessage.Init(new byte[] { 0, 90 });
            Assert.Equal(0, PrinterMessage.Width);
            Assert.Equal(0, PrinterMessage.RectHeight);
            Assert.Equal(0, PrinterMessage.RFIDState);
        }

        [Fact]
        public void MissingOrEmptyDeviceIsNotRead()
        {
            Assert.False(OpratePrinter.ReadFile(Path.Combine(dir, "absent")));
            string empty = Path.Combine(dir, "empty");
            File.WriteAllBytes(empty, new byte[0]);
            Assert.False(OpratePrinter.ReadFile(empty));
        }

        [Fact]
        public void LabelMillimetresBecomeHundredthsOfAnInch()
        {
            // SetPrinterPage: a 90 x 50 mm label
            Assert.Equal(354, (int)Math.Round(Dpi.MToDX_Float(90f), MidpointRounding.AwayFromZero));
            Assert.Equal(197, (int)Math.Round(Dpi.MToDY_Float(50f), MidpointRounding.AwayFromZero));
        }
    }
}
