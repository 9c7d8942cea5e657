/*
 * Text element whose look comes from ctbp. ReSetProperty rebuilds a TextBlock from ctbp and
 * measures it at the label's font. The measured size goes to Width, Height and ctbp.textShowSize,
 * and the text then inherits the label's font again. Changes to ctbp show only after ReSetProperty
 * runs again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using EvreLor.entity;

namespace EvreLor.IUserControl
{
    /// <summary>
    /// 文本元素：按 ctbp 显示文字
    /// </summary>
    public class ILabel : Label
    {
        public CTBProperty ctbp = new CTBProperty();

        public ILabel()
        {
            // Zero padding makes the label exactly as large as the measured text.
            Padding = new Thickness(0);
            Foreground = Brushes.Black;
        }

        /// <summary>
        /// 把 ctbp 与 FontSize 应用到显示的文字上，并按文字调整大小
        /// </summary>
        public void ReSetProperty()
        {
            TextBlock tb = new TextBlock();
            string text = ctbp.inText ?? "";
            if (ctbp.isVertical)
            {
                // 竖排：每行一个字
                text = string.Join("\n", text.ToCharArray());
            }
            // One Run per character so a spacer can sit between characters; for example "AB" set
            // vertical becomes A, a line break, then B, with no spacer beside the break.
            for (int i = 0; i < text.Length; i++)
            {
                tb.Inlines.Add(new Run(text[i].ToString()));
                // A spacer of charSpace width goes only between two characters on the same line:
                // never after the last character and never next to a line break.
                if (ctbp.charSpace > 0 && i < text.Length - 1 && text[i] != '\n' && text[i + 1] != '\n')
                {
                    tb.Inlines.Add(new InlineUIContainer(new Border { Width = ctbp.charSpace }));
                }
            }
            if (!string.IsNullOrEmpty(ctbp.fontFamily))
            {
                FontFamily = new FontFamily(ctbp.fontFamily);
            }
            // Only the bold name gives Bold; any other weight text gives Normal.
            FontWeight = ctbp.fontWeight == "粗体" ? FontWeights.Bold : FontWeights.Normal;
            TextDecorationCollection decorations = new TextDecorationCollection();
            if (ctbp.isUnderLine)
            {
                decorations.Add(TextDecorations.Underline);
            }
            if (ctbp.isDeleteLine)
            {
                decorations.Add(TextDecorations.Strikethrough);
            }
            tb.TextDecorations = decorations;
            // alignType 1 centres, 2 aligns right, and any other value aligns left.
            tb.TextAlignment = ctbp.alignType == 1 ? TextAlignment.Center : ctbp.alignType == 2 ? TextAlignment.Right : TextAlignment.Left;
            HorizontalContentAlignment = ctbp.alignType == 1 ? HorizontalAlignment.Center : ctbp.alignType == 2 ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            // Wrapping needs a positive lineWidth; without one the text stays on a single line.
            if (ctbp.isWrap && ctbp.lineWidth > 0)
            {
                tb.TextWrapping = TextWrapping.Wrap;
                tb.Width = ctbp.lineWidth;
            }
            Background = ctbp.isTransparency ? Brushes.Transparent : Brushes.White;
            Content = tb;

            // The label's font is copied onto the TextBlock so that Measure below uses it.
            tb.FontFamily = FontFamily;
            tb.FontSize = FontSize;
            tb.FontWeight = FontWeight;
            // Infinite space gives the natural size of the text, and that size becomes the label's
            // size.
            tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Width = tb.DesiredSize.Width;
            Height = tb.DesiredSize.Height;
            // 显示时文字随标签的字体变化（拖动改变大小时改变 FontSize）
            tb.ClearValue(TextBlock.FontFamilyProperty);
            tb.ClearValue(TextBlock.FontSizeProperty);
            tb.ClearValue(TextBlock.FontWeightProperty);
            ctbp.textShowSize = new Size(Width, Height);
        }
    }
}
