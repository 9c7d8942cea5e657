/*
 * Picture element holding the image path or bytes string and its lock, print, transparency and
 * note flags.
 */
using System.Windows.Controls;

namespace EvreLor.IUserControl
{
    /// <summary>
    /// 图片元素；sourcePath 为图片地址或图片文件字节的十六进制串
    /// </summary>
    public class InputImage : Image
    {
        public string sourcePath = "";
        public bool isLock;
        public bool isPrint = true;
        public bool isTransparency = true;
        public string instruction = "";
    }
}
