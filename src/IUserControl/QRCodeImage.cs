/*
 * QR code element. CreateQRcode encodes inText with QRCoder, renders it as PNG bytes and decodes
 * them into Source, so it must run again after the text or transparency changes.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EvreLor.entity;
using QRCoder;

namespace EvreLor.IUserControl
{
    /// <summary>
    /// 二维码元素
    /// </summary>
    public class QRCodeImage : Image
    {
        public string inText = "";
        /// <summary>0 固定内容, 1 数据列, 2 序列号</summary>
        public int dataType;
        public List<string> columnBind = new List<string>();
        /// <summary>序列号设置，在属性窗口的高级选项中设置之前为 null（只在 dataType 2 时读取）</summary>
        public AdvancedProperty advancedProperty;
        public bool isLock;
        public bool isPrint = true;
        public bool isTransparency = true;
        public string instruction = "";

        public QRCodeImage()
        {
            // Fill stretches the bitmap to the element size, 80 by 80 when the code is placed.
            Stretch = Stretch.Fill;
        }

        /// <summary>
        /// 把 inText 画成二维码
        /// </summary>
        public void CreateQRcode()
        {
            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(inText ?? "", QRCodeGenerator.ECCLevel.M))
            {
                // Colours are RGBA. Dark modules are opaque black; light ones are white with alpha
                // 0 when transparent and opaque white otherwise. Each module is 10 pixels.
                byte[] light = isTransparency ? new byte[] { 255, 255, 255, 0 } : new byte[] { 255, 255, 255, 255 };
                byte[] png = new PngByteQRCode(data).GetGraphic(10, new byte[] { 0, 0, 0, 255 }, light);
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = new MemoryStream(png);
                // OnLoad decodes the whole stream at EndInit, so the image does not depend on the
                // stream afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                Source = image;
            }
        }
    }
}
