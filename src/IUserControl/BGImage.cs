/*
 * Background image of the label, with a source path string kept in sourcePath.
 */
using System.Windows.Controls;

namespace EvreLor.IUserControl
{
    /// <summary>
    /// 标签背景图
    /// </summary>
    public class BGImage : Image
    {
        public string sourcePath = "";
    }
}
