using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;

namespace EvreLor.utils
{
    /// <summary>
    /// 通过 System.Drawing.Printing 打印渲染好的标签图片
    /// </summary>
    public static class PrintCenterUtil
    {
        /// <summary>画布单位：每毫米 8 个</summary>
        private const double CanvasUnitsPerMillimetre = 8;

        /// <summary>
        /// 在 printerName 上按 width × height（画布单位）打印 ms 中的 PNG 图片。
        /// RFID 标签在此之前已写入（isRFID 时由主窗口写），页面本身打印方式相同。ms 不会被关闭。
        /// </summary>
        public static void UPrintImage(MemoryStream ms, string printerName, double width, double height, int copies, bool isRFID)
        {
            ms.Position = 0;
            using (Image img = Image.FromStream(ms))
            using (PrintDocument pd = new PrintDocument())
            {
                int w = (int)Math.Round(Dpi.MToDX_Float((float)(width / CanvasUnitsPerMillimetre)), MidpointRounding.AwayFromZero);
                int h = (int)Math.Round(Dpi.MToDY_Float((float)(height / CanvasUnitsPerMillimetre)), MidpointRounding.AwayFromZero);
                pd.PrinterSettings.PrinterName = printerName;
                pd.PrinterSettings.Copies = (short)copies;
                pd.DefaultPageSettings.PaperSize = new PaperSize("MyPage", w, h);
                pd.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                pd.PrintPage += (sender, ev) =>
                {
                    ev.Graphics.PageUnit = GraphicsUnit.Display;
                    ev.Graphics.DrawImage(img, 0, 0, w, h);
                    ev.HasMorePages = false;
                };
                pd.Print();
            }
        }
    }
}
