/*
 * Tests for Utils.ResizeImage, using blank PNGs made in the temp folder. The picture is rewritten
 * in place as a JPEG that fits the box without changing its shape, and a file that is not a
 * picture is left unchanged.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ZalneLix.MediaConverter.Utilities;
using Xunit;

namespace ZalneLix.MediaConverter.Tests
{
    public class ResizeImageTests
    {
        /// <summary>
        /// A blank picture of the given size, saved as PNG under a unique temp name.
        /// </summary>
        private static string NewPicture(int width, int height)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }

        private static Size SizeOf(string path)
        {
            using (Image image = Image.FromFile(path))
            {
                // A resized picture must come back as JPEG, not the PNG it started as.
                Assert.Equal(ImageFormat.Jpeg.Guid, image.RawFormat.Guid);
                return image.Size;
            }
        }

        [Fact]
        public void PictureIsFittedInsideTheBoxKeepingItsShape()
        {
            // As part 018 makes thumbnails: in place, without stretching.
            string wide = NewPicture(640, 480);
            string tall = NewPicture(640, 480);
            try
            {
                Utils.ResizeImage(wide, 160, 160, false);
                // The scale is min(160/640, 160/480) = 0.25, giving 160x120.
                Assert.Equal(new Size(160, 120), SizeOf(wide));

                Utils.ResizeImage(tall, 200, 100, false);
                // The height limits: 100/480 of 640 is 133.3, which comes out as 134.
                Assert.Equal(new Size(134, 100), SizeOf(tall));
            }
            finally
            {
                File.Delete(wide);
                File.Delete(tall);
            }
        }

        [Fact]
        public void FileThatIsNoPictureIsLeftAsItIs()
        {
            // GetTempFileName creates the empty file the text is then written to.
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "not a picture");
                Utils.ResizeImage(path, 160, 160, false);
                Assert.Equal("not a picture", File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
