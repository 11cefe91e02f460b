/*
 * Tests the photo window by reaching its private fields and handlers through reflection by name,
 * so renaming one in Form1 breaks a test at run time, not at build. Open gives each test a fresh
 * window. Results are judged by counting red, green or blue pixels in the shown bitmap, a
 * print-preview page, a screen capture or a printed PDF. One test starts pgm.exe under mono and
 * one prints through the system printer, so the suite needs a screen and a PDF printer.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using pgm;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the window's handlers as its menus, buttons and mouse do, never showing it: a shown
// window would read the test runner's own arguments as photos. Dialogs are skipped; each test
// does the work that follows them.
public class Form1Tests
{
    /// <summary>
    /// Form1's controls and handlers are private instance members, so every lookup uses these
    /// flags.
    /// </summary>
    const BindingFlags Flags = BindingFlags.NonPublic | BindingFlags.Instance;
    static readonly string A = CimgTests.Photo("dated/a.jpg"), B = CimgTests.Photo("dated/sub/b.jpg");

    /// <summary>
    /// A wrong field name makes GetField return null, so the call that follows throws.
    /// </summary>
    static object Get(Form1 f, string name) { return typeof(Form1).GetField(name, Flags).GetValue(f); }
    static void Set(Form1 f, string name, object value) { typeof(Form1).GetField(name, Flags).SetValue(f, value); }
    static object Call(Form1 f, string name, params object[] args) { return typeof(Form1).GetMethod(name, Flags).Invoke(f, args); }
    /// <summary>
    /// Handlers called this way get a null sender.
    /// </summary>
    static void Click(Form1 f, string name) { Call(f, name, null, EventArgs.Empty); }
    static string Status(Form1 f) { return ((ToolStripStatusLabel)Get(f, "toolStripStatusLabel1")).Text; }
    static Bitmap Shown(Form1 f) { return (Bitmap)((PictureBox)Get(f, "pictureBox1")).Image; }
    /// <summary>
    /// gDrawRect is where the date stamp sits on the shown bitmap; its width is 0 when no date is
    /// drawn.
    /// </summary>
    static Rectangle Stamp(Form1 f) { return (Rectangle)Get(f, "gDrawRect"); }

    // The window as Program makes it, with the default font that Form1_Shown gives it, and the
    // photos opened as the start, the open dialog and a drop open them.
    static Form1 Open(params string[] files)
    {
        Form1 f = new Form1();
        Font font = ((ComboBox)Get(f, "cBsize")).Font;
        // Drawing the date needs gFont before the first click: the size comes from gFontSizeOrg,
        // and the name, style and unit from the size box's font.
        Set(f, "gFont", new Font(font.Name, (float)Get(f, "gFontSizeOrg"), font.Style, font.Unit));
        // Wrapping files in an object array passes the whole string array as DropSub's one
        // argument; passed bare, the string array would itself become the argument list, one path
        // per parameter.
        if (files.Length > 0) Call(f, "DropSub", new object[] { files });
        return f;
    }

    static void Mouse(Form1 f, string handler, int x, int y)
    {
        // Each event arrives as one left-button click with no wheel movement, at picture-box
        // coordinates.
        Call(f, "pictureBox1_Mouse" + handler, null, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
    }

    static int Count(Bitmap bmp, Rectangle area, Func<Color, bool> test)
    {
        // Clipping lets callers pass areas that run past the bitmap, such as everything right of
        // the stamp up to 320 wide.
        area.Intersect(new Rectangle(Point.Empty, bmp.Size));
        int n = 0;
        for (int y = area.Top; y < area.Bottom; y++)
            for (int x = area.Left; x < area.Right; x++)
                if (test(bmp.GetPixel(x, y))) n++;
        return n;
    }
    /// <summary>
    /// The bounds are loose, so near-red and near-green pixels count as well as pure ones.
    /// </summary>
    static bool IsRed(Color c) { return c.R > 180 && c.G < 90 && c.B < 90; }
    static bool IsGreen(Color c) { return c.R < 60 && c.G > 120 && c.B < 60; }
    static int Red(Bitmap bmp, Rectangle area) { return Count(bmp, area, IsRed); }

    static Bitmap PreviewPage(Form1 f)
    {
        PrintDocument doc = (PrintDocument)Get(f, "printDocument1");
        PreviewPrintController preview = new PreviewPrintController();
        // A preview controller renders the pages into images instead of sending them to a printer;
        // page 0 is copied into a bitmap of its own.
        doc.PrintController = preview;
        doc.Print();
        return new Bitmap(preview.GetPreviewPageInfo()[0].Image);
    }

    static Rectangle GreenBox(Bitmap page)
    {
        // Starting left and top at the far edge and right and bottom at 0 lets every green pixel
        // widen the box. Right and bottom end one past the last green pixel, so a single green
        // pixel at (5,7) gives a 1×1 box. With no green at all, left stays beyond right.
        int left = page.Width, top = page.Height, right = 0, bottom = 0;
        for (int y = 0; y < page.Height; y++)
            for (int x = 0; x < page.Width; x++)
                if (IsGreen(page.GetPixel(x, y)))
                {
                    left = Math.Min(left, x); top = Math.Min(top, y);
                    right = Math.Max(right, x + 1); bottom = Math.Max(bottom, y + 1);
                }
        return Rectangle.FromLTRB(left, top, right, bottom);
    }

    [Fact]
    public void StartedWithTwoPhotosTheWindowPaintsTheFirst()
    {
        // The quotes keep paths with spaces whole, and UseShellExecute false starts mono directly
        // with these arguments.
        Process p = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pgm.exe") + "\" \"" + A + "\" \"" + B + "\"") { UseShellExecute = false });
        try
        {
            Size screen = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Size;
            Bitmap shot = new Bitmap(screen.Width, screen.Height);
            int green = 0;
            // Polls every half second for up to 60 tries, stopping once green covers 90% of the
            // 320×240 photo, which is 69120 pixels.
            for (int i = 0; i < 60 && green < 320 * 240 * 9 / 10; i++)
            {
                Thread.Sleep(500);
                using (Graphics g = Graphics.FromImage(shot)) g.CopyFromScreen(0, 0, 0, 0, screen);
                green = Count(shot, new Rectangle(Point.Empty, screen), IsGreen);
            }
            // The green count must fall between that 90% and the whole photo, and no strongly blue
            // pixel may appear anywhere on screen.
            Assert.InRange(green, 320 * 240 * 9 / 10, 320 * 240);
            Assert.Equal(0, Count(shot, new Rectangle(Point.Empty, screen), c => c.B > 150 && c.R < 60 && c.G < 60));
        }
        finally
        {
            // Killing the process in finally keeps the window from outliving a failed assert.
            p.Kill();
        }
    }

    [Fact]
    public void StartShowsTheFirstWithNextOnAndPrevOffAndTheButtonsStopAtTheEnds()
    {
        Form1 f = Open(A, B);
        // nextPrevFile sets the status and the button states for the current place in the list; at
        // the first of two files, Next is on and Prev off.
        Call(f, "nextPrevFile");
        Button next = (Button)Get(f, "bNext"), prev = (Button)Get(f, "bPrev");
        Assert.Equal("a.jpg: 2024/05/06 07:08:09", Status(f));
        Assert.True(next.Enabled);
        Assert.False(prev.Enabled);

        Click(f, "bNext_Click");
        Assert.Equal("b.jpg: 2023/01/02 03:04:05", Status(f));
        // b.jpg is shown at its own 240×320 size.
        Assert.Equal(new Size(240, 320), Shown(f).Size);
        Assert.False(next.Enabled);
        Assert.True(prev.Enabled);

        Click(f, "bPrev_Click");
        Assert.StartsWith("a.jpg: ", Status(f));
        Assert.False(prev.Enabled);
    }

    [Fact]
    public void AFolderListsItsPhotosWithSubfoldersAndShowsTheFirst()
    {
        Form1 f = Open();
        // The dated folder holds a.jpg and, in a subfolder, b.jpg, so finding both shows that
        // subfolders are searched.
        Call(f, "listTopDirs", CimgTests.Photo("dated"));
        ArrayList list = (ArrayList)Get(f, "listFname");
        // Names are sorted before comparing because the listing order is not fixed here; the
        // status must then name whichever file came first.
        Assert.Equal(new[] { "a.jpg", "b.jpg" }, new[] { Path.GetFileName((string)list[0]), Path.GetFileName((string)list[1]) }.OrderBy(n => n));
        Assert.StartsWith(Path.GetFileName((string)list[0]) + ": 202", Status(f));
        Assert.True(((Button)Get(f, "bNext")).Enabled);
        Assert.False(((Button)Get(f, "bPrev")).Enabled);
    }

    [Fact]
    public void OpenedFilesShowTheFirst()
    {
        Form1 f = Open(A, B);
        Assert.Equal("a.jpg: 2024/05/06 07:08:09", Status(f));
        Assert.Equal(new Size(320, 240), Shown(f).Size);
        Assert.Equal(2, ((ArrayList)Get(f, "listFname")).Count);
        Assert.True(((Button)Get(f, "bNext")).Enabled);
        Assert.False(((Button)Get(f, "bPrev")).Enabled);
    }

    [Fact]
    public void AFolderDroppedOnTheWindowIsOpened()
    {
        Form1 f = Open();
        DataObject data = new DataObject(DataFormats.FileDrop, new[] { CimgTests.Photo("dated") });
        DragEventArgs enter = new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
        Call(f, "Form1_DragEnter", null, enter);
        // DragEnter must accept the file drop, or the DragDrop that follows would not be
        // delivered.
        Assert.Equal(DragDropEffects.All, enter.Effect);

        Call(f, "Form1_DragDrop", null, new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.All));
        Assert.Equal(2, ((ArrayList)Get(f, "listFname")).Count);
        Assert.StartsWith(Path.GetFileName((string)((ArrayList)Get(f, "listFname"))[0]) + ": 202", Status(f));
    }

    [Fact]
    public void ZoomShrinksThePhotoFitsTheWindowAndKeepsTheDateInPlace()
    {
        Form1 f = Open(A);
        // A click at (40,100) stamps the date there on the full-size view before any zoom.
        Mouse(f, "Down", 40, 100);
        Mouse(f, "Up", 40, 100);
        ComboBox size = (ComboBox)Get(f, "cBsize");
        int bars = ((Panel)Get(f, "panel1")).Height + ((StatusStrip)Get(f, "statusStrip1")).Height + ((MenuStrip)Get(f, "menuStrip1")).Height;

        // Index 1 halves the photo to 160×120. The client area becomes the photo plus the panel,
        // status and menu heights, and the stamp moves with the photo from (40,100) to (20,50).
        size.SelectedIndex = 1;
        Assert.Equal(new Size(160, 120), Shown(f).Size);
        Assert.Equal(new Size(160, 120 + bars), f.ClientSize);
        Assert.Equal(new Point(20, 50), Stamp(f).Location);
        Assert.True(Red(Shown(f), Stamp(f)) > 0);

        // Index 2 divides by three: 320/3 and 240/3 truncate to 106×80, and the stamp moves to
        // (13,33).
        size.SelectedIndex = 2;
        Assert.Equal(new Size(106, 80), Shown(f).Size);
        Assert.Equal(new Point(13, 33), Stamp(f).Location);
        // The stored full-size place is 13×3 and 33×3, one pixel short of the clicked 40 and 100.
        Assert.Equal(new Point(39, 99), ((Rectangle)Get(f, "gDrawRectOrg")).Location);
    }

    [Fact]
    public void AClickOrDragDrawsTheDateThereButNotOnAPhotoWithoutOne()
    {
        Form1 f = Open(A);
        Mouse(f, "Down", 10, 10);
        // The stamp follows the drag and ends where the button is let go, which leaves no red
        // above row 150.
        Mouse(f, "Move", 10, 150);
        Mouse(f, "Up", 10, 150);
        Assert.Equal(new Point(10, 150), Stamp(f).Location);
        Assert.True(Red(Shown(f), Stamp(f)) > 0);
        Assert.Equal(0, Red(Shown(f), new Rectangle(0, 0, 320, 150)));

        Form1 g = Open(CimgTests.Photo("nodate.jpg"));
        // A photo without a date shows an empty date after its name; a click then draws nothing
        // and leaves the stamp 0 wide.
        Assert.Equal("nodate.jpg: ", Status(g));
        Mouse(g, "Down", 10, 10);
        Assert.Equal(0, Red(Shown(g), new Rectangle(0, 0, 320, 240)));
        Assert.Equal(0, Stamp(g).Width);
    }

    [Fact]
    public void AnotherDateFormatRedrawsTheDate()
    {
        Form1 f = Open(A);
        Mouse(f, "Down", 10, 10);
        int full = Stamp(f).Width;
        ((ComboBox)Get(f, "cBdateStyle")).SelectedIndex = 2;
        Assert.InRange(Stamp(f).Width, 1, full * 2 / 3);
        Assert.Equal(0, Red(Shown(f), new Rectangle(Stamp(f).Right, 0, 320, 240)));
    }

    [Fact]
    public void TheChosenFontAndColourRedrawTheDate()
    {
        Form1 f = Open(A);
        Mouse(f, "Down", 10, 10);
        // What button2_Click keeps when the font dialog answers OK.
        Set(f, "gFont", new Font(FontFamily.GenericSansSerif, 12));
        Set(f, "gColor", Color.Blue);
        // Redrawing with the new font and colour replaces the red date with a blue one and records
        // 12 as gFontSizeOrg.
        Call(f, "reDrawStringOnImage", Point.Empty);
        Assert.Equal(0, Red(Shown(f), new Rectangle(0, 0, 320, 240)));
        Assert.True(Count(Shown(f), Stamp(f), c => c.B > 180 && c.G < 90) > 0);
        Assert.Equal(12f, (float)Get(f, "gFontSizeOrg"));
    }

    [Fact]
    public void RotationTurnsThePhoto()
    {
        Form1 f = Open(A);
        ((Bitmap)Get(f, "orgBmp")).SetPixel(0, 0, Color.Red);
        // A right turn makes the photo 240×320 and carries the top-left corner to (239,0).
        Click(f, "RMenuItemRight_Click");
        Bitmap org = (Bitmap)Get(f, "orgBmp");
        Assert.Equal(new Size(240, 320), Shown(f).Size);
        Assert.True(IsRed(org.GetPixel(239, 0)));

        // Two left turns after one right leave one left turn from the start, so the corner ends at
        // the bottom left, (0,319).
        Click(f, "RMenuItemLeft_Click");
        Click(f, "RMenuItemLeft_Click");
        Assert.Equal(new Size(240, 320), Shown(f).Size);
        Assert.True(IsRed(((Bitmap)Get(f, "orgBmp")).GetPixel(0, 319)));
    }

    [Fact]
    public void TheSavedPhotoIsFullSizeWithTheDateWhereItShowsZoomed()
    {
        Form1 f = Open(A);
        ((ComboBox)Get(f, "cBsize")).SelectedIndex = 1;
        // At half size, a click at (20,50) stands for (40,100) on the full-size photo.
        Mouse(f, "Down", 20, 50);
        // What FMenuItemSaveAs_Click hands to Cimg.saveFile.
        Bitmap saved = new Bitmap((Bitmap)Get(f, "orgBmp"));
        // The date must be drawn on the full-size copy from (40,100) onward, with no red in the
        // top 100 rows.
        Call(f, "drawStringOnOrgBmp", saved);
        Assert.Equal(new Size(320, 240), saved.Size);
        Assert.True(Red(saved, new Rectangle(40, 100, 280, 140)) > 0);
        Assert.Equal(0, Red(saved, new Rectangle(0, 0, 320, 100)));
    }

    [Fact]
    public void ThePreviewPageHoldsThePhotoFittedToTheMargins()
    {
        Form1 f = Open(A);
        Bitmap page = PreviewPage(f);
        Rectangle box = GreenBox(page);
        Assert.True(page.Height > page.Width);
        // Height over width, times 400, must be near 300, the photo's 240 to 320 ratio. Left plus
        // right must be near the page width, which centres the box across the page.
        Assert.InRange(box.Height * 400 / box.Width, 295, 305);
        Assert.InRange(box.Left + box.Right - page.Width, -4, 4);

        ((CheckBox)Get(f, "cbKeepAspect")).Checked = false;
        // Without the kept aspect, the photo stretches to the portrait margins, so the box turns
        // taller than wide.
        box = GreenBox(PreviewPage(f));
        Assert.True(box.Height > box.Width);
    }

    [Fact]
    public void ThePageSetupIsThePageThatPrints()
    {
        Form1 f = Open(A);
        ((PageSetupDialog)Get(f, "pageSetupDialog1")).PageSettings.Margins = new Margins(250, 250, 100, 100);
        Bitmap page = PreviewPage(f);
        Rectangle box = GreenBox(page);
        Assert.InRange(box.Left, 249, 251);
        Assert.InRange(box.Right, page.Width - 251, page.Width - 249);
    }

    [Fact]
    public void PrintingPutsThePhotoOnAPageOfThePrinter()
    {
        string folder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
        Directory.CreateDirectory(folder);
        // One second of slack lets a PDF written in the same second as the start still count.
        DateTime start = DateTime.Now.AddSeconds(-1);
        Form1 f = Open(A);
        Click(f, "PMenuItemPrint_Click");

        // cups-pdf writes the page into the user's folder PDF; it is read back at 20 dpi.
        string png = Path.Combine(Path.GetTempPath(), "printed.png");
        // Deleting any older image first makes the loop wait for this run's page.
        File.Delete(png);
        for (int i = 0; i < 60 && !File.Exists(png); i++)
        {
            Thread.Sleep(500);
            // Each pass converts every PDF newer than the start; pdftoppm adds .png to the name it
            // is given, so the extension is stripped first.
            foreach (string pdf in Directory.GetFiles(folder, "*.pdf").Where(p => File.GetLastWriteTime(p) > start))
                Process.Start("pdftoppm", "-r 20 -png -singlefile \"" + pdf + "\" \"" + png.Replace(".png", "") + "\"").WaitForExit();
        }
        Bitmap page = new Bitmap(png);
        Rectangle box = GreenBox(page);
        // At 20 dpi, 20 pixels is one inch: the box must sit one inch in from each side and be
        // centred down the page.
        Assert.InRange(box.Left, 19, 21);
        Assert.InRange(box.Right, page.Width - 21, page.Width - 19);
        Assert.InRange(box.Top + box.Bottom - page.Height, -2, 2);
    }

    [Fact]
    public void CloseClosesTheWindow()
    {
        Form1 f = Open(A);
        // Closing through the menu must leave the window disposed.
        Click(f, "FMenuItemClose_Click");
        Assert.True(f.IsDisposed);
    }

    [Fact]
    public void PrintFittingKeepsTheAspectAndCentres()
    {
        Form1 f = Open();
        object[] wide = { new Rectangle(0, 0, 400, 300), new Rectangle(10, 10, 200, 200) };
        // The adjusted rectangle is read back from the array, where Invoke writes ref arguments;
        // the first rectangle gives the aspect and the second the area to fit.
        Call(f, "adjustCoordinate", wide);
        // 400×300 is 4:3, so a fit 200 wide is 150 high, centred (200−150)/2 = 25 down from 10,
        // which puts the top at 35.
        Assert.Equal(new Rectangle(10, 35, 200, 150), wide[1]);
        object[] tall = { new Rectangle(0, 0, 300, 400), new Rectangle(10, 10, 200, 200) };
        Call(f, "adjustCoordinate", tall);
        // The tall case is the same turned on its side: 150 wide, with the left edge at 10 + 25 =
        // 35.
        Assert.Equal(new Rectangle(35, 10, 150, 200), tall[1]);
    }
}
