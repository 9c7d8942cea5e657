using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvreLor.UserWindow
{
    /// <summary>
    /// The element dialogs' first step on 确定: every number box must parse as the dialog reads
    /// it, or the dialog says so and stays open before anything is changed.
    /// </summary>
    internal static class NumberBoxes
    {
        public delegate bool TryParse<T>(string text, out T value);

        /// <summary>
        /// True when every box holds a number; otherwise shows the message.
        /// </summary>
        public static bool Parse(params TextBox[] boxes)
        {
            return Parse<double>(double.TryParse, boxes);
        }

        /// <summary>
        /// True when the text of every box parses with parse; otherwise shows the message.
        /// </summary>
        public static bool Parse<T>(TryParse<T> parse, params TextBox[] boxes)
        {
            if (boxes.All(box => parse(box.Text, out _)))
            {
                return true;
            }
            MessageBox.Show("输入的数值格式有误！");
            return false;
        }
    }
}
