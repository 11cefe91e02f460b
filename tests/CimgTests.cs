/*
 * Checks Cimg against photos copied under the test output folder and against a small bitmap whose
 * every table value can be counted by hand. Photo tests cover reading, pixel format, size, file
 * name, date and thumbnail, including what a second read leaves behind. Bitmap tests cover
 * luminance, histogram, colour tables, reads outside the picture, the gray copy and writing edits
 * back. Every test builds its own Cimg, so none depends on another's run.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using CImg;
using Xunit;

public class CimgTests
{
    public static string Photo(string name)
    {
        // Paths hang off the folder the tests run from, so the photos folder must sit beside the
        // test assembly; Form1Tests also finds its photos through this.
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "photos", name);
    }

    // 10 pixels wide, so a row holds 30 bytes of pixels in a stride of 32; all black but three.
    static Bitmap Known()
    {
        Bitmap bmp = new Bitmap(10, 3, PixelFormat.Format24bppRgb);
        bmp.SetPixel(0, 1, Color.FromArgb(255, 0, 0));
        bmp.SetPixel(1, 1, Color.FromArgb(10, 20, 30));
        bmp.SetPixel(9, 2, Color.White);
        return bmp;
    }

    [Fact]
    public void ReadingAPhotoGivesA24bppCopyItsSizeNameDateAndThumbnail()
    {
        Cimg cimg = new Cimg();
        Bitmap bmp = null;
        // The read fills bmp through ref, and the test then requires that bitmap to be 24 bits per
        // pixel.
        Assert.True(cimg.readFileItbls(Photo("dated/a.jpg"), ref bmp));
        Assert.Equal(PixelFormat.Format24bppRgb, bmp.PixelFormat);
        Assert.Equal(new Size(320, 240), new Size(cimg.getWidth(), cimg.getHeight()));
        Assert.Equal("a.jpg", cimg.getFileName());
        // The date comes back in whatever format string the caller passes, here cut to the minute.
        Assert.Equal("2024-05-06 07:08", cimg.extractExifdate("yyyy-MM-dd HH:mm"));
        Assert.Equal(new Size(32, 24), cimg.extractExifThumb().Size);
        Assert.Equal(Color.FromArgb(0, 160, 0).ToArgb(), cimg.getPixel(5, 5).ToArgb());
    }

    [Fact]
    public void APhotoWithoutADateGivesNullAndNoThumbnailAfterOneWithThem()
    {
        Cimg cimg = new Cimg();
        Bitmap bmp = null;
        Assert.True(cimg.readFile(Photo("dated/a.jpg"), ref bmp));
        // A second read on the same Cimg must drop the first photo's date and thumbnail rather
        // than keep them.
        Assert.True(cimg.readFile(Photo("nodate.jpg"), ref bmp));
        Assert.Null(cimg.extractExifdate("yyyy/MM/dd"));
        Assert.Null(cimg.extractExifThumb());
    }

    [Fact]
    public void TablesOfABitmapHoldLuminanceHistogramAndColoursRowByStride()
    {
        Cimg cimg = new Cimg(Known());
        Assert.Equal(255, cimg.getY(9, 2));
        Assert.Equal(76, cimg.getY(0, 1));
        Assert.Equal(0, cimg.getY(5, 0));
        // Only three of the 30 pixels are not black, so bin 0 holds 27. White is alone at 255,
        // which makes 27 the fullest bin and 0 and 255 the extremes.
        Assert.Equal(27u, cimg.getY((byte)0));
        Assert.Equal(1u, cimg.getY((byte)255));
        Assert.Equal(27u, cimg.getMaxYPixels());
        Assert.Equal(255, cimg.getMaxY());
        Assert.Equal(0, cimg.getMinY());
        // Row 1 starts at byte 32, not 30, so reading (1,1) as 10, 20, 30 shows that rows are
        // found by stride.
        Assert.Equal(new byte[] { 10, 20, 30 }, new[] { cimg.getR(1, 1), cimg.getG(1, 1), cimg.getB(1, 1) });
        Assert.Equal(Color.White.ToArgb(), cimg.getPixel(9, 2).ToArgb());

        byte[,] copy;
        // The out copy is separate from the table: changing it leaves getYMat's value at (9,2) as
        // 255.
        cimg.getYMat(out copy);
        copy[9, 2] = 1;
        Assert.Equal(255, cimg.getYMat()[9, 2]);
    }

    [Fact]
    public void PlacesOutsideThePictureGiveZeroOrBlack()
    {
        Cimg cimg = new Cimg(Known());
        // x 10 and y 3 are one past the last column and row, and -1 lies before the first; each
        // such read gives 0.
        Assert.Equal(0, cimg.getY(10, 0));
        Assert.Equal(0, cimg.getR(-1, 1));
        Assert.Equal(0, cimg.getB(0, 3));
        Assert.Equal(Color.Black, cimg.getPixel(10, 2));
        // A Cimg made without any bitmap also answers Black.
        Assert.Equal(Color.Black, new Cimg().getPixel(0, 0));
    }

    [Fact]
    public void MonoGivesEachPixelItsWeightedGray()
    {
        Bitmap gray = new Cimg().mono(Known());
        // Pure red becomes gray 76 on all three channels, the same value getY gives for it.
        Assert.Equal(Color.FromArgb(76, 76, 76).ToArgb(), gray.GetPixel(0, 1).ToArgb());
        Assert.Equal(Color.White.ToArgb(), gray.GetPixel(9, 2).ToArgb());
    }

    [Fact]
    public void EditedPixelsAreWrittenBackIntoABitmap()
    {
        Cimg cimg = new Cimg(Known());
        cimg.setPixel(0, 0, Color.Blue);
        cimg.setR(1, 1, 99);
        // y 3 is past the last row; the unchanged white at (9,2) shows this write does not land on
        // the last row.
        cimg.setPixel(9, 3, 1, 2, 3);
        Bitmap bmp = new Bitmap(10, 3, PixelFormat.Format24bppRgb);
        cimg.toBmp(bmp);
        Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(0, 0).ToArgb());
        Assert.Equal(Color.FromArgb(99, 20, 30).ToArgb(), bmp.GetPixel(1, 1).ToArgb());
        Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(9, 2).ToArgb());
        // setPixel changes colours only: the luminance table still holds 0 for the pixel that is
        // now blue.
        Assert.Equal(0, cimg.getY(0, 0));
    }
}
