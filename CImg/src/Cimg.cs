/*
 * Loads a picture as a 24bpp copy and keeps per-pixel tables for it: a luminance grid, a 256-bin
 * luminance histogram with its maximum and minimum, and separate red, green and blue grids, all
 * indexed [x, y]. Reading from a file also pulls the EXIF capture date and embedded thumbnail. The
 * path-based readFile keeps only the size. readFileItbls and the Bitmap constructor build every
 * table through CimgInitAndTables, which runs toMat, calcHist and toRGB in that order. Callers
 * then read or edit pixels through the getters and setters, and toBmp writes the colour grids back
 * into a bitmap. Many failures are caught and shown in a message box instead of being thrown.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Globalization;

namespace CImg
{
    public class Cimg
    {
        /// <summary>
        /// Set only after a successful file read; CimgReset clears it, so it stays null for
        /// instances built from a Bitmap.
        /// </summary>
        private string FileName; //ファイル名

        private int bmpWidth;  // 画像の幅
        private int bmpHeight; // 画像の高さ
        /// <summary>
        /// Holds 256 counts, one per luminance value 0..255, filled by calcHist; it is null until
        /// tables are built.
        /// </summary>
        private uint[] histogram;  //ヒストグラム 画素数/輝度
        /// <summary>
        /// Its size is [width, height], matching the bitmap the tables were built from.
        /// </summary>
        private byte[,] yMatrix; //輝度座標(x, y)

        /// <summary>
        /// The three colour grids are allocated together in toRGB with identical dimensions, which
        /// is why getPixel and setPixel bounds-check only bMatrix.
        /// </summary>
        private byte[,] rMatrix;
        private byte[,] gMatrix;
        private byte[,] bMatrix;
        
        /// <summary>
        /// maxY starts at 0 and minY at 255 so the first pixel scanned replaces both; an image with
        /// no pixels leaves them at those values.
        /// </summary>
        private byte maxY; // 最大輝度
        private byte minY; // 最小輝度

        //exif読込み用
        private DateTime exifDate;
        /// <summary>
        /// Filled by extractExif from EXIF tag 0x501B; it stays null when the file has no such tag.
        /// </summary>
        private Image thumbImg;

        #region コンストラクタ
        public Cimg()
        {
            // Leaves every table null and the size at zero, so the getters return null, 0 or black
            // until a file is read.
            CimgReset();
        }
        public Cimg(Bitmap inBmp)
        {
            try
            {
                Rectangle rect = new Rectangle(0, 0, inBmp.Width, inBmp.Height);
                // The size and the luminance, histogram and colour tables are built from a 24bpp
                // copy.
                Bitmap bitmap = inBmp.Clone(rect, PixelFormat.Format24bppRgb);
                // This call builds everything; a failure anywhere is shown in a message box, and
                // the instance is left with whatever tables were built before it.
                CimgInitAndTables(bitmap);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region リセットメソッド
        private void CimgReset()
        {
            try
            {
                // CimgReset does not touch exifDate or thumbImg, so the EXIF data read just before
                // the reset in readFile survives it.
                FileName  = null;

                bmpWidth  = 0;        // 画像の幅
                bmpHeight = 0;        // 画像の高さ
                histogram  = null;// ヒストグラム 画素数/輝度
                yMatrix   = null;  // 輝度座標(x, y)

                rMatrix   = null;
                gMatrix  = null;
                bMatrix   = null;

                maxY = 0;            // 最大輝度
                // Sentinel start values: calcHist lowers minY and raises maxY from here.
                minY = 255;          // 最小輝度
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 初期化処理
        //初期化メソッド
        private void CimgInit(Bitmap inBmp)
        {
            try
            {
                // Only the size is recorded; luminance, histogram and colour tables stay null, so
                // getY and getR return 0 for every pixel afterwards.
                bmpWidth = inBmp.Width;
                bmpHeight = inBmp.Height;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //初期化メソッド + 全テーブルの作成
        private void CimgInitAndTables(Bitmap inBmp)
        {
            try
            {
                bmpWidth = inBmp.Width;
                bmpHeight = inBmp.Height;
                // Sized here before toMat and calcHist run, because both fill arrays handed to
                // them instead of allocating their own.
                yMatrix = new byte[inBmp.Width, inBmp.Height];
                histogram = new uint[256];

                // The order matters: calcHist reads the grid toMat has just filled, while toRGB is
                // independent and reads the original colours from inBmp.
                toMat(inBmp, yMatrix);
                calcHist(yMatrix, histogram);
                toRGB(inBmp);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region 2値化＆最大最小輝度
        //inBmpの輝度(モノクロ)テーブルをmatrixに生成する．
        private void toMat(Bitmap inBmp, byte[,] matrix)
        {
            try
            {
                int x, y, i;
                // A scratch 24bpp bitmap receives the grey rendering, so inBmp itself keeps its
                // colours for toRGB.
                Bitmap bmp_mono = new Bitmap(inBmp.Width, inBmp.Height, PixelFormat.Format24bppRgb);

                //inBmp の白黒化
                mono(inBmp, bmp_mono);

                Rectangle rect = new Rectangle(0, 0, bmp_mono.Width, bmp_mono.Height);
                BitmapData bmData = bmp_mono.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                IntPtr ptr = bmData.Scan0;

                // Stride is the padded byte length of one row, so the buffer covers every row
                // including padding, e.g. a 3-pixel-wide row uses 9 bytes padded to 12.
                int length = bmData.Stride * inBmp.Height;
                byte[] rgbInfo = new byte[length];
                Marshal.Copy(ptr, rgbInfo, 0, length);

                // Unlocking early is fine because the pixels are already in rgbInfo and bmData
                // still holds the stride read below.
                bmp_mono.UnlockBits(bmData);

                for (y = 0; y < bmp_mono.Height; y++)
                {
                    i = y * bmData.Stride;

                    for (x = 0; x < bmp_mono.Width; x++)
                    {
                        // After mono all three channels of a pixel hold the same grey value, so
                        // reading the first byte (blue in 24bpp BGR order) is enough; with stride
                        // 12, pixel (2, 1) is read at 1*12 + 2*3 = 18.
                        matrix[x, y] = rgbInfo[i + x * 3];
                    }
                }
                bmp_mono.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        private void toRGBMat(Bitmap inBmp, byte[,] rMat, byte[,] gMat, byte[,] bMat)
        {
            try
            {
                int x, y, i;

                Rectangle rect = new Rectangle(0, 0, inBmp.Width, inBmp.Height);
                // A 24bpp bitmap is laid out as B, G, R per pixel, which sets the +0, +1, +2
                // offsets used below.
                BitmapData bmData = inBmp.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                IntPtr ptr = bmData.Scan0;

                int length = bmData.Stride * inBmp.Height;
                byte[] rgbInfo = new byte[length];
                Marshal.Copy(ptr, rgbInfo, 0, length);

                inBmp.UnlockBits(bmData);

                for (y = 0; y < inBmp.Height; y++)
                {
                    i = y * bmData.Stride;

                    for (x = 0; x < inBmp.Width; x++)
                    {
                        // Splits each pixel triplet into the three grids; e.g. bytes 30, 60, 90 at
                        // one pixel give b=30, g=60, r=90.
                        bMat[x, y] = rgbInfo[i + x * 3];
                        gMat[x, y] = rgbInfo[i + x * 3 + 1];
                        rMat[x, y] = rgbInfo[i + x * 3 + 2];
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region RGBのセット
        /// <summary>
        /// Returns false when allocation or copying fails; toRGBMat catches its own errors, so a
        /// failure inside it still reports true here.
        /// </summary>
        private bool toRGB(Bitmap inBmp)
        {
            bool ret = true;

            try
            {
                rMatrix = new byte[inBmp.Width, inBmp.Height];
                gMatrix = new byte[inBmp.Width, inBmp.Height];
                bMatrix = new byte[inBmp.Width, inBmp.Height];

                toRGBMat(inBmp, rMatrix, gMatrix, bMatrix);
            }
            catch (Exception ex)
            {
                ret = false;
            }

            return ret;
        }
        #endregion

        #region ヒストグラム作成
        /// <summary>
        /// The parameters shadow the fields of the same name; CimgInitAndTables passes the fields
        /// themselves, so the result lands in the instance's histogram.
        /// </summary>
        private void calcHist(byte[,] yMatrix, uint[] histogram)
        {
            try
            {
                maxY = 0;
                minY = 255;

                // Zeroing first lets a rerun on the same array count from scratch instead of
                // adding to old counts.
                for (int i = 0; i < histogram.Length; ++i)
                {
                    histogram[i] = 0;
                }
                for (int y = 0; y < yMatrix.GetLength(1); ++y)
                {
                    for (int x = 0; x < yMatrix.GetLength(0); ++x)
                    {
                        // A byte index is always 0..255, so it cannot fall outside a 256-entry
                        // histogram; e.g. luminances 10, 200, 10 give histogram[10]=2,
                        // histogram[200]=1, maxY=200, minY=10.
                        histogram[yMatrix[x, y]]++;

                        if (maxY < yMatrix[x, y])
                        {
                            maxY = yMatrix[x, y];
                        }
                        if (minY > yMatrix[x, y])
                        {
                            minY = yMatrix[x, y];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #endregion

        #region 画像関係関数
        #region BMP形式への変換
        //RGBテーブルからBMPを生成する
        public void toBmp(Bitmap inBmp)
        {
            // Writes the colour grids into inBmp in place, so inBmp must be at least as wide and
            // high as the grids; a larger bitmap only has its top-left region read from the grids.
            try
            {
                int x, y, i;

                Rectangle rect = new Rectangle(0, 0, inBmp.Width, inBmp.Height);
                BitmapData bmData = inBmp.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                IntPtr ptr = bmData.Scan0;

                int length = bmData.Stride * inBmp.Height;
                // Built from scratch rather than copied from the bitmap, so the row padding bytes
                // are written as zero.
                byte[] rgbInfo = new byte[length];

                for (y = 0; y < inBmp.Height; y++)
                {
                    i = y * bmData.Stride;

                    for (x = 0; x < inBmp.Width; x++)
                    {
                        rgbInfo[i + x * 3] = bMatrix[x, y];
                        rgbInfo[i + x * 3 + 1] = gMatrix[x, y];
                        rgbInfo[i + x * 3 + 2] = rMatrix[x, y];
                    }
                }

                // The whole buffer is written back before unlocking; without this copy the bitmap
                // keeps its old pixels.
                Marshal.Copy(rgbInfo, 0, ptr, length);
                inBmp.UnlockBits(bmData);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 白黒化
        //inBmpを白黒に
        public void mono(Bitmap inBmp, Bitmap monoBmp)
        {
            try
            {
                // Draws inBmp through a colour matrix onto monoBmp, which must already exist and
                // be at least as large as inBmp.
                Graphics graphics = Graphics.FromImage(monoBmp);
                Rectangle rect = new Rectangle(0, 0, inBmp.Width, inBmp.Height);

                float[][] ptsArray;
                ColorMatrix matrix;
                ImageAttributes attributes;

                ptsArray = new float[5][];
                // The first three rows give each output channel the same weighted sum of red,
                // green and blue, so the result is grey; pure red 255 becomes about 0.298912*255 =
                // 76 in every channel.
                ptsArray[0] = new float[] { 0.298912f, 0.298912f, 0.298912f, 0.0f, 0.0f };
                ptsArray[1] = new float[] { 0.586611f, 0.586611f, 0.586611f, 0.0f, 0.0f };
                ptsArray[2] = new float[] { 0.114478f, 0.114478f, 0.114478f, 0.0f, 0.0f };
                // The alpha row and the translation row are the identity, so transparency is kept
                // and no offset is added.
                ptsArray[3] = new float[] { 0.0f, 0.0f, 0.0f, 1.0f, 0.0f };
                ptsArray[4] = new float[] { 0.0f, 0.0f, 0.0f, 0.0f, 1.0f };
                matrix = new ColorMatrix(ptsArray);
                attributes = new ImageAttributes();
                attributes.SetColorMatrix(matrix);

                graphics.DrawImage(inBmp, rect, 0, 0, inBmp.Width, inBmp.Height, GraphicsUnit.Pixel, attributes);
                attributes.Dispose();
                graphics.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //inBmpを白黒に
        public Bitmap mono(Bitmap inBmp)
        {
            // Creates a fresh 24bpp target the same size as inBmp and renders into it through the
            // overload above.
            Bitmap monoBmp = null;
            if (inBmp != null)
            {
                monoBmp = new Bitmap(inBmp.Width, inBmp.Height, PixelFormat.Format24bppRgb);
            }

            mono(inBmp, monoBmp);

            return monoBmp;
        }
        #endregion
        #endregion

        #region ゲットメソッド
        //輝度(モノクロ)テーブルのコピーを作る．
        public void getYMat(out byte[,] matrix)
        {
            // Returns an independent copy; Array.Copy works across the flattened two-dimensional
            // array, so Length covers width*height elements. It throws if no luminance table
            // exists.
            matrix = new byte[yMatrix.GetLength(0), yMatrix.GetLength(1)];
            Array.Copy(yMatrix, matrix, yMatrix.Length);
        }

        public byte[,] getYMat()
        {
            // Returns the live grid, so writes through it change the instance's table, although
            // the histogram and maxY/minY are not recomputed.
            return yMatrix;
        }

        public void getRGBMat(out byte[,] rMat, out byte[,] gMat, out byte[,] bMat)
        {
            // Hands out the live grids, so edits made through them are what toBmp later writes
            // into a bitmap.
            rMat = rMatrix;
            gMat = gMatrix;
            bMat = bMatrix;
        }

        public byte[,] getRMat()
        {
            return rMatrix;
        }
        public byte[,] getGMat()
        {
            return gMatrix;
        }
        public byte[,] getBMat()
        {
            return bMatrix;
        }
        #endregion

        #region exif読込み

        public string extractExifdate(string format)
        {
            string exifStr = null;
            //画像に撮影日の情報があるとき
            if (exifDate.Year != 1)
            {
                exifStr = exifDate.ToString(format);
            }

            return exifStr;
        }

        public Image extractExifThumb()
        {
            return thumbImg;
        }

        private void extractExif(Bitmap bmp)
        {
            // Scans every property once; only ASCII-typed (type 2) and byte-typed (type 1) items
            // are examined, and the last matching tag wins if one repeats.
            string exif = null;
            // Cleared first, so a photo without a date or thumbnail does not report the previous
            // photo's.
            exifDate = new DateTime();
            thumbImg = null;

            foreach (PropertyItem p in bmp.PropertyItems)
            {
                //ASCII文字列の場合
                if (p.Type == 2)
                {
                    exif = System.Text.Encoding.ASCII.GetString(p.Value);
                    // EXIF ASCII values end with a NUL terminator, which would make the
                    // exact-format parse below fail if left in.
                    exif = exif.Trim('\0');

                    switch (p.Id)
                    {
                        case 0x9003:
                            //exif 情報に含まれる撮影日時(原画像の生成日時)
                            // A blank or malformed date leaves exifDate unset: the photo reads as
                            // having no date.
                            DateTime.TryParseExact(exif, "yyyy:MM:dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out exifDate);
                            break;

                        default:
                            break;
                    }
                }

                if (p.Type == 1)
                {
                    switch (p.Id)
                    {
                        case 0x501B:
                            //exif情報に含まれる撮影時のサムネimage
                            ImageConverter converter = new ImageConverter();
                            // The tag's raw bytes are an encoded image, so ImageConverter decodes
                            // them into an Image.
                            thumbImg = (Image)converter.ConvertFrom(p.Value);

                            break;
                        default:
                            break;
                    }
                }
            }

        }


        #endregion

        #region 入出力
        #region 入力(Image型 -> Bitmap型 変換あり)

        //PictureBoxやOpenFileDialogから呼ぶ時用
        //ビットマップをコピーして保持させる
        public bool readFile(string fname, ref Bitmap outBmp)
        {
            bool ret = true;

            try
            {
                // The file is opened twice; the Bitmap supplies both the EXIF properties and the
                // pixels, while image supplies the size of the clone rectangle.
                Image image = Image.FromFile(fname);

                Bitmap img = new Bitmap(fname);

                // EXIF is read before the reset, and the reset leaves the EXIF fields alone, so
                // the date and thumbnail belong to this file.
                extractExif(img);

                Rectangle rect = new Rectangle(0, 0, image.Width, image.Height);
                // The 24bpp clone is what the caller receives through outBmp, and it is
                // independent of the disposed source bitmaps.
                outBmp = img.Clone(rect, PixelFormat.Format24bppRgb);
                img.Dispose();
                image.Dispose();

                //2値化，RGB値算出なし
                CimgReset();
                CimgInit(outBmp);
                // Assigned after CimgReset, which would otherwise clear it back to null.
                FileName = fname;
            }
            catch (SystemException ex)
            {
                ret = false;

                MessageBox.Show(ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// Same steps as readFile, except that all tables are built, so luminance, histogram and
        /// colour access work afterwards.
        /// </summary>
        public bool readFileItbls(string fname, ref Bitmap outBmp)
        {
            bool ret = true;

            try
            {
                Image image = Image.FromFile(fname);

                Bitmap img = new Bitmap(fname);

                extractExif(img);

                Rectangle rect = new Rectangle(0, 0, image.Width, image.Height);
                outBmp = img.Clone(rect, PixelFormat.Format24bppRgb);
                img.Dispose();
                image.Dispose();

                //2値化＋RGB値まで算出
                CimgReset();
                CimgInitAndTables(outBmp);
                FileName = fname;
            }
            catch (SystemException ex)
            {
                ret = false;

                MessageBox.Show(ex.Message);
            }

            return ret;
        }

        //PictureBoxから呼ぶ時用
        //ビットマップをコピーして保持させる
        public bool readFile(ref Bitmap outBmp)
        {
            DialogResult dr;      
            bool ret = true;

            try
            {
                // Cancelling the dialog returns false and leaves outBmp unchanged; a chosen file
                // goes to the path-based readFile, which records only the size.
                OpenFileDialog openFileDialog1 = new OpenFileDialog();

                //ファイルを開くときの存在チェック
                openFileDialog1.CheckFileExists = true;
                openFileDialog1.Filter = "画像ファイル(*.bmp,*.jpg)|*.bmp;*.jpg|すべてのファイル(*.*)|*.*";
                openFileDialog1.FilterIndex = 1;

                dr = openFileDialog1.ShowDialog();
                if (dr == DialogResult.OK)
                {
                    ret = readFile(openFileDialog1.FileName, ref outBmp);
                }
                else
                {
                    ret = false;
                }
            }
            catch (SystemException ex)
            {
                ret = false;

                MessageBox.Show(ex.Message);
            }

            return ret;
        }

        //PictureBoxから呼ぶ時用
        //ビットマップをコピーして保持させる
        public bool readFileItbls(ref Bitmap outBmp)
        {
            DialogResult dr;
            bool ret = true;

            try
            {
                // Same dialog as the readFile overload above, but the chosen file goes to
                // readFileItbls, so the full tables are built.
                OpenFileDialog openFileDialog1 = new OpenFileDialog();

                //ファイルを開くときの存在チェック
                openFileDialog1.CheckFileExists = true;
                openFileDialog1.Filter = "画像ファイル(*.bmp,*.jpg)|*.bmp;*.jpg|すべてのファイル(*.*)|*.*";
                openFileDialog1.FilterIndex = 1;

                dr = openFileDialog1.ShowDialog();
                if (dr == DialogResult.OK)
                {
                    ret = readFileItbls(openFileDialog1.FileName, ref outBmp);
                }
                else
                {
                    ret = false;
                }
            }
            catch (SystemException ex)
            {
                ret = false;

                MessageBox.Show(ex.Message);
            }

            return ret;
        }
        #endregion

        #region 出力

        /// <summary>
        /// Opens the same dialog and calls the path-based readFile, so only the size is recorded
        /// and no tables are built.
        /// </summary>
        public bool readFileAndInit(ref Bitmap outBmp)
        {
            DialogResult dr;
            bool ret = true;
            try
            {
                OpenFileDialog openFileDialog1 = new OpenFileDialog();

                //ファイルを開くときの存在チェック
                openFileDialog1.CheckFileExists = true;
                openFileDialog1.Filter = "画像ファイル(*.bmp,*.jpg)|*.bmp;*.jpg|すべてのファイル(*.*)|*.*";
                openFileDialog1.FilterIndex = 1;

                dr = openFileDialog1.ShowDialog();
                if (dr == DialogResult.OK)
                {
                    ret = readFile(openFileDialog1.FileName, ref outBmp);
                }
                else
                {
                    ret = false;
                }
            }
            catch (SystemException ex)
            {
                ret = false;

                MessageBox.Show(ex.Message);
            }

            return ret;
        }

        public bool saveFile(Bitmap inBmp)
        {
            DialogResult dr;
            bool ret = true;
            try
            {
                SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                saveFileDialog1.DefaultExt = "bmp";
                saveFileDialog1.Filter = "画像ファイル(*.bmp,*.jpg)|*.bmp;*.jpg|すべてのファイル(*.*)|*.*";
                saveFileDialog1.FilterIndex = 1;

                dr = saveFileDialog1.ShowDialog();
                //OKボタンがクリックされたとき
                if (dr == DialogResult.OK)
                {
                    // The extension is compared case-insensitively, so ".JPG" saves as JPEG; an
                    // extension other than .jpg or .bmp writes nothing yet still returns true.
                    if (System.String.Compare(Path.GetExtension(saveFileDialog1.FileName), ".jpg", true) == 0)
                    {
                        inBmp.Save(saveFileDialog1.FileName, ImageFormat.Jpeg);
                    }
                    if (System.String.Compare(Path.GetExtension(saveFileDialog1.FileName), ".bmp", true) == 0)
                    {
                        inBmp.Save(saveFileDialog1.FileName, ImageFormat.Bmp);
                    }
                }
                else
                {
                    ret = false;
                }
            }
            catch (SystemException ex)
            {
                ret = false;

                MessageBox.Show(ex.Message);
            }

            return ret;
        }
        #endregion
        #endregion

        #region dbgmsg用パラメータゲットメソッド
        //ファイル名
        public string getFileName()
        {
            // Strips the directory; while FileName is null, Path.GetFileName returns null.
            return Path.GetFileName(FileName);
        }
        #endregion

        #region 輝度tableゲットメソッド
        //座標(x,y)の輝度を返す
        public byte getY(int x, int y)
        {
            try
            {
                // Out-of-range coordinates or a missing table raise an exception that is caught
                // and turned into 0.
                return yMatrix[x, y];
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        //輝度Yを参照したとき画素数を返す．Yは輝度
        public uint getY(byte Y)
        {
            try
            {
                // A byte index always fits the 256 bins, so the catch only matters when no
                // histogram has been built, giving 0.
                return histogram[Y];
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        //最大輝度
        public byte getMaxY()
        {
            return maxY;
        }

        //最小輝度
        public byte getMinY()
        {
            return minY;
        }

        //輝度Yを参照したとき最大画素数を返す．Yは輝度
        public uint getMaxYPixels()
        {
            uint maxYPixelsEl;

            try
            {
                maxYPixelsEl = 0;

                // Finds the tallest histogram bin; if no histogram exists the exception is caught
                // and 0 is returned.
                for (int tmpY = 0; tmpY < 256; tmpY++)
                {
                    if (maxYPixelsEl < histogram[tmpY])
                    {
                        maxYPixelsEl = histogram[tmpY];
                    }
                }
            }
            catch (Exception ex)
            {
                maxYPixelsEl = 0;
            }

            return maxYPixelsEl;
        }
        #endregion

        #region 画像サイズ取得
        //横幅
        public int getWidth()
        {
            return bmpWidth;
        }

        //高さ
        public int getHeight()
        {
            return bmpHeight;
        }
        #endregion

        #region RGBの値のアクセスメソッド
        #region getter

        public byte getR(int x, int y)
        {
            // Out-of-range coordinates or a missing table give 0 instead of an exception; getG and
            // getB follow the same rule.
            if (rMatrix == null || y < 0 || y >= rMatrix.GetLength(1) || x < 0 || x >= rMatrix.GetLength(0)) return 0;

            return rMatrix[x, y];
        }
        public byte getG(int x, int y)
        {
            if (gMatrix == null || y < 0 || y >= gMatrix.GetLength(1) || x < 0 || x >= gMatrix.GetLength(0)) return 0;

            return gMatrix[x, y];
        }
        public byte getB(int x, int y)
        {
            if (bMatrix == null || y < 0 || y >= bMatrix.GetLength(1) || x < 0 || x >= bMatrix.GetLength(0)) return 0;

            return bMatrix[x, y];
        }

        public Color getPixel(int x, int y)
        {
            // Out-of-range coordinates or missing tables give Color.Black; alpha is always 255.
            if (bMatrix == null || y < 0 || y >= bMatrix.GetLength(1) || x < 0 || x >= bMatrix.GetLength(0)) return Color.Black;
            
            return Color.FromArgb(rMatrix[x, y], gMatrix[x, y], bMatrix[x, y]);
        }

        #endregion

        #region setter

        public void setR(int x, int y, byte value)
        {
            // Out-of-range writes and writes before the tables exist are silently ignored; the
            // luminance grid and histogram are not updated.
            if (rMatrix == null || y < 0 || y >= rMatrix.GetLength(1) || x < 0 || x >= rMatrix.GetLength(0)) return;

            rMatrix[x, y] = value;
        }
        public void setG(int x, int y, byte value)
        {
            if (gMatrix == null || y < 0 || y >= gMatrix.GetLength(1) || x < 0 || x >= gMatrix.GetLength(0)) return;

            gMatrix[x, y] = value;
        }
        public void setB(int x, int y, byte value)
        {
            if (bMatrix == null || y < 0 || y >= bMatrix.GetLength(1) || x < 0 || x >= bMatrix.GetLength(0)) return;

            bMatrix[x, y] = value;
        }

        public void setPixel(int x, int y, Color c)
        {
            // Only the red, green and blue components of c are stored; its alpha is dropped.
            if (bMatrix == null || y < 0 || y >= bMatrix.GetLength(1) || x < 0 || x >= bMatrix.GetLength(0)) return;
            
            rMatrix[x, y] = c.R;
            gMatrix[x, y] = c.G;
            bMatrix[x, y] = c.B;
        }

        public void setPixel(int x, int y, byte r, byte g, byte b)
        {
            // Same bounds rule as the Color overload, but it takes the three channel values
            // directly.
            if (bMatrix == null || y < 0 || y >= bMatrix.GetLength(1) || x < 0 || x >= bMatrix.GetLength(0)) return;

            rMatrix[x, y] = r;
            gMatrix[x, y] = g;
            bMatrix[x, y] = b;
        }


        #endregion

        #endregion
    }
}
