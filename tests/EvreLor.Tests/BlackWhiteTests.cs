using System.Linq;
using EvreLor.utils;
using Xunit;

namespace EvreLor.Tests
{
    public class BlackWhiteTests
    {
        [Fact]
        public void MidGrayPictureIsDitheredToAboutHalfBlack()
        {
            const int size = 40;
            byte[] gray = Enumerable.Repeat((byte)128, size * size).ToArray();
            bool[] black = BlackWhite.Stucki(gray, size, size);
            double share = black.Count(b => b) / (double)black.Length;
            Assert.InRange(share, 0.4, 0.6);
            // and not as one block: both colours appear in the first row
            Assert.Contains(true, black.Take(size));
            Assert.Contains(false, black.Take(size));
        }

        [Fact]
        public void TextLabelIsCutAtTheMiddleGray()
        {
            Assert.Equal(new[] { true, false, false }, BlackWhite.Threshold(new byte[] { 127, 128, 255 }));
        }
    }
}
