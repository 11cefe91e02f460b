using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using CImg;

namespace example
{
    // Reads a photo with its tables, prints what the library found in it, then saves a grayscale
    // copy and a copy with a red square set pixel by pixel, both as .bmp in the current folder.
    // Usage: example.exe [photo.jpg]; without a photo the library's open dialog asks for one.
    class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            Cimg cimg = new Cimg();
            Bitmap bmp = null;
            bool ret = args.Length > 0 ? cimg.readFileItbls(args[0], ref bmp) : cimg.readFileItbls(ref bmp);
            if (ret == false)
            {
                return 1;
            }

            Image thumb = cimg.extractExifThumb();
            Console.WriteLine("size: " + cimg.getWidth() + "x" + cimg.getHeight());
            Console.WriteLine("file: " + cimg.getFileName());
            Console.WriteLine("date: " + (cimg.extractExifdate("yyyy/MM/dd HH:mm:ss") ?? "none"));
            Console.WriteLine("thumbnail: " + (thumb == null ? "none" : thumb.Width + "x" + thumb.Height));
            Console.WriteLine("luminance: min " + cimg.getMinY() + ", max " + cimg.getMaxY());
            Console.WriteLine("fullest histogram bin: " + cimg.getMaxYPixels() + " pixels");
            Console.WriteLine("pixel (0,0): " + cimg.getPixel(0, 0) + ", luminance " + cimg.getY(0, 0));

            string name = Path.GetFileNameWithoutExtension(cimg.getFileName());
            cimg.mono(bmp).Save(name + "_mono.bmp", ImageFormat.Bmp);

            Cimg edit = new Cimg(bmp);
            for (int y = 0; y < 16; y++)
            {
                for (int x = 0; x < 16; x++)
                {
                    edit.setPixel(x, y, Color.Red);
                }
            }
            edit.toBmp(bmp);
            bmp.Save(name + "_edit.bmp", ImageFormat.Bmp);
            Console.WriteLine("saved: " + name + "_mono.bmp, " + name + "_edit.bmp");
            return 0;
        }
    }
}
