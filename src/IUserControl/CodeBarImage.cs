/*
 * Barcode element. CreateCodeBar renders inText in the format picked by codeSystem and sets the
 * result as Source, so it must run again after the text, format, caption flag or transparency
 * changes.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using EvreLor.entity;
using EvreLor.utils;
using ZXing.Common;

namespace EvreLor.IUserControl
{
    /// <summary>
    /// 条形码元素
    /// </summary>
    public class CodeBarImage : Image
    {
        public string inText = "";
        /// <summary>0 固定内容, 1 数据列, 2 序列号</summary>
        public int dataType;
        public List<string> columnBind = new List<string>();
        /// <summary>序列号设置，在属性窗口的高级选项中设置之前为 null（只在 dataType 2 时读取）</summary>
        public AdvancedProperty advancedProperty;
        /// <summary>码制，见 BarcodeSymbology</summary>
        public int codeSystem;
        /// <summary>条码下方显示文字</summary>
        public bool isShowString = true;
        public bool isLock;
        public bool isPrint = true;
        public bool isTransparency = true;
        public string instruction = "";

        public CodeBarImage()
        {
            // Fill stretches the fixed 300 by 100 bitmap to the element's own size, such as the
            // 240 by 80 used when a barcode is placed.
            Stretch = Stretch.Fill;
        }

        /// <summary>
        /// 按 codeSystem 把 inText 画成条码，isShowString 时在下方显示文字
        /// </summary>
        public void CreateCodeBar()
        {
            // PureBarcode true leaves out the human-readable text, so it is the inverse of
            // isShowString; Margin 0 puts the bars right at the image edge.
            ZXing.Presentation.BarcodeWriter writer = new ZXing.Presentation.BarcodeWriter
            {
                Format = BarcodeSymbology.ToFormat(codeSystem),
                Options = new EncodingOptions { Width = 300, Height = 100, Margin = 0, PureBarcode = !isShowString }
            };
            writer.Renderer = new ZXing.Rendering.WriteableBitmapRenderer
            {
                Background = isTransparency ? Colors.Transparent : Colors.White
            };
            // A null inText is written as an empty string.
            Source = writer.Write(inText ?? "");
        }
    }
}
