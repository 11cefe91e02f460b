/*
 * Loads JPEG photos, shows one at a chosen integer zoom, lets the user drag the date text supplied
 * by Cimg onto it, and prints or saves the photo with that text stamped at full resolution. Files
 * come from the menu, a drop or the command line; DropSub or listTopDirs fill listFname, openFile
 * reads orgBmp, and cBsize_SelectedIndexChanged builds the zoomed pair dispBmp and dispBmpOrg.
 * drawStringOnImage stamps dispBmp through gDrawText and scales its rectangle and font size back
 * up into gDrawRectOrg and gFontSizeOrg. Printing and saving copy orgBmp and stamp the copy with
 * those values. gFont is first created in Form1_Shown, and the stamp calls need it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.IO;
using CImg;

namespace pgm
{
	public class Form1 : Form
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.ToolStripMenuItem FMenuItem;
		private System.Windows.Forms.ToolStripMenuItem FMenuItemFile;
		private System.Windows.Forms.ToolStripMenuItem FMenuItemClose;
		private System.Windows.Forms.Panel panelPicture;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ComboBox cBdateStyle;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
		private System.Windows.Forms.ToolStripMenuItem PMenuItem;
		private System.Windows.Forms.ToolStripMenuItem PMenuItemPrint;
		private System.Drawing.Printing.PrintDocument printDocument1;
		private System.Windows.Forms.ToolStripMenuItem RMenuItem;
		private System.Windows.Forms.ToolStripMenuItem RMenuItemRight;
		private System.Windows.Forms.ToolStripMenuItem RMenuItemLeft;
		private System.Windows.Forms.ToolStripMenuItem PMenuItemPrintPrev;
		private System.Windows.Forms.PrintPreviewDialog printPreviewDialog1;
		private System.Windows.Forms.ToolStripMenuItem PMenuItemPrintDialog;
		private System.Windows.Forms.PrintDialog printDialog1;
		private System.Windows.Forms.PageSetupDialog pageSetupDialog1;
		private System.Windows.Forms.ToolStripMenuItem PMenuItemPage;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label lSize;
		private System.Windows.Forms.ComboBox cBsize;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.CheckBox cbKeepAspect;
		private System.Windows.Forms.ToolStripMenuItem FMenuItemSaveAs;
		private System.Windows.Forms.Button bNext;
		private System.Windows.Forms.Button bPrev;
		private System.Windows.Forms.ToolStripMenuItem FMenuItemFolder;
		private System.Windows.Forms.FolderBrowserDialog fBDialog;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		/// <summary>
		/// Replaced by a new instance for every file opened, so file name, date text and saving all
		/// refer to the current file.
		/// </summary>
		private CImg.Cimg Cimg;
		private Rectangle gPicRectOrg = new Rectangle(0, 0, 0, 0);
		/// <summary>
		/// Stamp rectangle in original-image pixels, derived from gDrawRect times the zoom divisor;
		/// drawStringOnOrgBmp draws there.
		/// </summary>
		private Rectangle gDrawRectOrg = new Rectangle(0, 0, 0, 0);
		/// <summary>
		/// Stamp rectangle in displayed pixels; a width of 0 means no stamp has been placed yet.
		/// </summary>
		private Rectangle gDrawRect = new Rectangle(0, 0, 0, 0);
		private string selectedPath;
		/// <summary>
		/// Full paths of the images to step through; listFnameIndex points into it and the Next and
		/// Previous buttons keep it in range.
		/// </summary>
		private System.Collections.ArrayList listFname;
		private int listFnameIndex;
		/// <summary>
		/// Full-resolution image as read or rotated; it is never stamped and is the source for
		/// zooming, printing and saving.
		/// </summary>
		private System.Drawing.Bitmap orgBmp;
		/// <summary>
		/// Unstamped copy of dispBmp, used to paint over the old stamp before drawing it at a new
		/// place.
		/// </summary>
		private System.Drawing.Bitmap dispBmpOrg;
		/// <summary>
		/// Zoomed bitmap shown in the picture box; gDrawText draws the stamp straight into it.
		/// </summary>
		private System.Drawing.Bitmap dispBmp;
		/// <summary>
		/// Display-size font; gFontSizeOrg holds the matching size for full-resolution output.
		/// </summary>
		private Font gFont;
		private Color gColor = Color.Red;
		private float gFontSizeOrg = 72;
		/// <summary>
		/// True between MouseDown and MouseUp, so MouseMove drags the stamp only while the button
		/// is held.
		/// </summary>
		private bool bMouseDown;
		/// <summary>
		/// Graphics bound to the current dispBmp; recreated whenever dispBmp is replaced.
		/// </summary>
		private Graphics gDrawText;

		#region Constructor and Destructor
		public Form1()
		{
			//
			// Windows フォーム デザイナでは、この呼び出しが必要です。
			//
			InitializeComponent();

			try
			{
				this.Text = "印刷：デジカメの日付も一緒";
				listFname = new System.Collections.ArrayList();
				listFnameIndex = 0;
				this.panelPicture.AutoScroll = true;
				this.pictureBox1.Location = new System.Drawing.Point(0,0);
				this.pictureBox1.Size = new System.Drawing.Size(this.panelPicture.Width,this.panelPicture.Height);
				// Setting the index raises the zoom handler, which returns at once because no
				// image is loaded yet.
				this.cBsize.SelectedIndex = 0;
				// Raises the date-format handler, which draws nothing because gDrawRect still has
				// width 0.
				this.cBdateStyle.SelectedIndex = 0;
				this.toolStripStatusLabel1.Text = "";
				// The page setup and print dialogs share one PrinterSettings, and all three
				// dialogs share printDocument1, so preview, dialog and direct print all render
				// through printDocument1_PrintPage with the same settings.
				this.printDialog1.PrinterSettings = this.pageSetupDialog1.PrinterSettings;
				this.pageSetupDialog1.Document = this.printDocument1;
				this.printDialog1.Document = this.printDocument1;
				this.printPreviewDialog1.Document = this.printDocument1;
				this.cbKeepAspect.Checked = true;

				this.AllowDrop = true;
				// Navigation stays off until a list with more than one entry is loaded.
				this.bNext.Enabled = this.bPrev.Enabled = false;
			}
			catch (System.SystemException ee)
			{
				MessageBox.Show(ee.Message);
			}
		}
		#endregion 

		#region Private methods
		/// <summary>
		/// Sizes the picture box to the bitmap and grows or shrinks the form so the whole bitmap is
		/// visible, when it fits on screen.
		/// </summary>
		private void fitWindow2ImageSize(System.Drawing.Bitmap bmp)
		{
			int PWidth	= bmp.Width;
			// The form's client height must also hold the option panel, status strip and menu, so
			// those are added to the picture height.
			int PHeight	= bmp.Height + this.panel1.Height + this.statusStrip1.Height + this.menuStrip1.Height;
			// Nothing is resized when the client area already matches, so repeated zoom events at
			// the same size do not disturb the window.
			if (this.ClientSize.Width != PWidth || this.ClientSize.Height != PHeight)
			{
				this.pictureBox1.Size = new System.Drawing.Size(bmp.Width,bmp.Height);
				// The window is resized only when the whole picture fits on the primary screen;
				// otherwise the panel scrolls.
				if (PWidth < System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width)
				{
					if (PHeight < System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height)
					{
						this.ClientSize = new System.Drawing.Size(PWidth,PHeight);
					}
				}
			}
		}
		/// <summary>
		/// Lists every JPEG under the folder, opens the first and shows it at the current zoom with
		/// the stamp at its current place.
		/// </summary>
		private void listTopDirs(string path)
		{
			try
			{
				// Kept after the list is built; the list itself is rebuilt from scratch.
				this.selectedPath = path;
				DirectoryInfo di = new DirectoryInfo(path);
				this.listFname.Clear();
				// Subfolders are searched too, and only files matching *.jpg are listed.
				FileInfo[] infos = di.GetFiles("*.jpg", SearchOption.AllDirectories); //拡張子jpgのみ
				for (int i=0; i<infos.Length ; i++)
				{
					listFname.Add(infos[i].FullName);
				}

				this.listFnameIndex = 0;
				// An empty folder leaves the list empty, and indexing it throws; the catch below
				// shows the message.
				openFile(this.listFname[this.listFnameIndex].ToString(),ref this.orgBmp);
				// Rebuilds the zoomed display and stamp for the new image at the current zoom.
				cBsize_SelectedIndexChanged(null,null);
				reDrawStringOnImage(new System.Drawing.Point(gDrawRect.Left,gDrawRect.Top));

				// Previous is off because the index is 0; Next turns on only when another entry
				// exists.
				this.bNext.Enabled = this.bPrev.Enabled = false;
				if (this.listFname.Count >1)
					this.bNext.Enabled = true;
			}
			catch (System.SystemException ee)
			{
				MessageBox.Show(ee.Message);
			}
		}
		/// <summary> create rendered bitmap
		/// </summary>
		/// <param name="bmp"></param>
		private void createBitmap(System.Drawing.Bitmap bmp)
		{
			// dispBmp and dispBmpOrg are always created together, so the null test on one covers
			// both.
			if (this.dispBmpOrg != null)
			{
				// Old bitmaps are disposed before the references are replaced, so their memory is
				// not held until collection.
				this.dispBmp.Dispose();
				this.dispBmpOrg.Dispose();
			}
			// Cimg is created fresh for each file in openFile, so file name and date here belong
			// to the file just read.
			this.toolStripStatusLabel1.Text = this.Cimg.getFileName() +": "+ this.Cimg.extractExifdate(this.cBdateStyle.Text);
			// Full-size copies; every caller of openFile then runs cBsize_SelectedIndexChanged,
			// which replaces both with zoomed bitmaps.
			this.dispBmpOrg	= new System.Drawing.Bitmap(bmp);			
			this.dispBmp	= new System.Drawing.Bitmap(bmp);			
			this.pictureBox1.Image = this.dispBmp;
			if (gDrawText != null)
			{
				gDrawText.Dispose();
			}
			// gDrawText draws into dispBmp, so it must be recreated whenever dispBmp is replaced
			// or it would paint on a disposed bitmap.
			gDrawText = System.Drawing.Graphics.FromImage(this.dispBmp);
			this.gPicRectOrg = new System.Drawing.Rectangle(0,0,bmp.Width,bmp.Height);

		}
		/// <summary> Open files
		/// </summary>
		/// <param name="fname">File name</param>
		/// <param name="bmp"></param>
		private void openFile(string fname,ref System.Drawing.Bitmap bmp)
		{
			// readFile without a name is used when fname is null; createBitmap runs only when the
			// read succeeds.
			this.Cimg	= new Cimg();
			// A failed read leaves the display bitmaps as they were.
			bool ret;
			if (fname == null)
			{
				ret = this.Cimg.readFile(ref bmp);
			}
			else
			{
				ret = this.Cimg.readFile(fname,ref bmp);
			}
			if (ret == true)
			{
				// The read goes into the ref argument, but the display copies are made from
				// orgBmp; every caller passes orgBmp as bmp.
				createBitmap(this.orgBmp);
			}
		}
		#endregion

		/// <summary>
		/// Dispose破棄処理
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないようにしてください。
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.FMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.FMenuItemFolder = new System.Windows.Forms.ToolStripMenuItem();
			this.FMenuItemFile = new System.Windows.Forms.ToolStripMenuItem();
			this.FMenuItemSaveAs = new System.Windows.Forms.ToolStripMenuItem();
			this.FMenuItemClose = new System.Windows.Forms.ToolStripMenuItem();
			this.RMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.RMenuItemRight = new System.Windows.Forms.ToolStripMenuItem();
			this.RMenuItemLeft = new System.Windows.Forms.ToolStripMenuItem();
			this.PMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.PMenuItemPrintPrev = new System.Windows.Forms.ToolStripMenuItem();
			this.PMenuItemPage = new System.Windows.Forms.ToolStripMenuItem();
			this.PMenuItemPrintDialog = new System.Windows.Forms.ToolStripMenuItem();
			this.PMenuItemPrint = new System.Windows.Forms.ToolStripMenuItem();
			this.panel3 = new System.Windows.Forms.Panel();
			this.panelPicture = new System.Windows.Forms.Panel();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.bNext = new System.Windows.Forms.Button();
			this.bPrev = new System.Windows.Forms.Button();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.cbKeepAspect = new System.Windows.Forms.CheckBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.lSize = new System.Windows.Forms.Label();
			this.cBsize = new System.Windows.Forms.ComboBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.cBdateStyle = new System.Windows.Forms.ComboBox();
			this.button2 = new System.Windows.Forms.Button();
			this.printDocument1 = new System.Drawing.Printing.PrintDocument();
			this.printPreviewDialog1 = new System.Windows.Forms.PrintPreviewDialog();
			this.printDialog1 = new System.Windows.Forms.PrintDialog();
			this.pageSetupDialog1 = new System.Windows.Forms.PageSetupDialog();
			this.fBDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.statusStrip1.SuspendLayout();
			this.menuStrip1.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panelPicture.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.panel1.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
			this.statusStrip1.Location = new System.Drawing.Point(0, 401);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(575, 22);
			this.statusStrip1.TabIndex = 1;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// toolStripStatusLabel1
			// 
			this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			this.toolStripStatusLabel1.Size = new System.Drawing.Size(114, 17);
			this.toolStripStatusLabel1.Text = "toolStripStatusLabel1";
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.FMenuItem,
            this.RMenuItem,
            this.PMenuItem});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size(575, 24);
			this.menuStrip1.TabIndex = 3;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// FMenuItem
			// 
			this.FMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.FMenuItemFolder,
            this.FMenuItemFile,
            this.FMenuItemSaveAs,
            this.FMenuItemClose});
			this.FMenuItem.Name = "FMenuItem";
			this.FMenuItem.Size = new System.Drawing.Size(66, 20);
			this.FMenuItem.Text = "ファイル(&F)";
			// 
			// FMenuItemFolder
			// 
			this.FMenuItemFolder.Name = "FMenuItemFolder";
			this.FMenuItemFolder.Size = new System.Drawing.Size(173, 22);
			this.FMenuItemFolder.Text = "フォルダブラウズ(&F)";
			this.FMenuItemFolder.Click += new System.EventHandler(this.FMenuItemFolder_Click);
			// 
			// FMenuItemFile
			// 
			this.FMenuItemFile.Name = "FMenuItemFile";
			this.FMenuItemFile.Size = new System.Drawing.Size(173, 22);
			this.FMenuItemFile.Text = "ファイルを開く(&O)";
			this.FMenuItemFile.Click += new System.EventHandler(this.FMenuItemFile_Click);
			// 
			// FMenuItemSaveAs
			// 
			this.FMenuItemSaveAs.Name = "FMenuItemSaveAs";
			this.FMenuItemSaveAs.Size = new System.Drawing.Size(173, 22);
			this.FMenuItemSaveAs.Text = "名前を付けて保存(&S)";
			this.FMenuItemSaveAs.Click += new System.EventHandler(this.FMenuItemSaveAs_Click);
			// 
			// FMenuItemClose
			// 
			this.FMenuItemClose.Name = "FMenuItemClose";
			this.FMenuItemClose.Size = new System.Drawing.Size(173, 22);
			this.FMenuItemClose.Text = "閉じる(&C)";
			this.FMenuItemClose.Click += new System.EventHandler(this.FMenuItemClose_Click);
			// 
			// RMenuItem
			// 
			this.RMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.RMenuItemRight,
            this.RMenuItemLeft});
			this.RMenuItem.Name = "RMenuItem";
			this.RMenuItem.Size = new System.Drawing.Size(57, 20);
			this.RMenuItem.Text = "回転(&R)";
			// 
			// RMenuItemRight
			// 
			this.RMenuItemRight.Name = "RMenuItemRight";
			this.RMenuItemRight.Size = new System.Drawing.Size(131, 22);
			this.RMenuItemRight.Text = "右に90°(&R)";
			this.RMenuItemRight.Click += new System.EventHandler(this.RMenuItemRight_Click);
			// 
			// RMenuItemLeft
			// 
			this.RMenuItemLeft.Name = "RMenuItemLeft";
			this.RMenuItemLeft.Size = new System.Drawing.Size(131, 22);
			this.RMenuItemLeft.Text = "左に90°(&L)";
			this.RMenuItemLeft.Click += new System.EventHandler(this.RMenuItemLeft_Click);
			// 
			// PMenuItem
			// 
			this.PMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.PMenuItemPrintPrev,
            this.PMenuItemPage,
            this.PMenuItemPrintDialog,
            this.PMenuItemPrint});
			this.PMenuItem.Name = "PMenuItem";
			this.PMenuItem.Size = new System.Drawing.Size(56, 20);
			this.PMenuItem.Text = "印刷(&P)";
			// 
			// PMenuItemPrintPrev
			// 
			this.PMenuItemPrintPrev.Name = "PMenuItemPrintPrev";
			this.PMenuItemPrintPrev.Size = new System.Drawing.Size(154, 22);
			this.PMenuItemPrintPrev.Text = "印刷プレビュー(&V)";
			this.PMenuItemPrintPrev.Click += new System.EventHandler(this.PMenuItemPrintPrev_Click);
			// 
			// PMenuItemPage
			// 
			this.PMenuItemPage.Name = "PMenuItemPage";
			this.PMenuItemPage.Size = new System.Drawing.Size(154, 22);
			this.PMenuItemPage.Text = "ページ設定...(&P)";
			this.PMenuItemPage.Click += new System.EventHandler(this.PMenuItemPage_Click);
			// 
			// PMenuItemPrintDialog
			// 
			this.PMenuItemPrintDialog.Name = "PMenuItemPrintDialog";
			this.PMenuItemPrintDialog.Size = new System.Drawing.Size(154, 22);
			this.PMenuItemPrintDialog.Text = "印刷...(&D)";
			this.PMenuItemPrintDialog.Click += new System.EventHandler(this.PMenuItemPrintDialog_Click);
			// 
			// PMenuItemPrint
			// 
			this.PMenuItemPrint.Name = "PMenuItemPrint";
			this.PMenuItemPrint.Size = new System.Drawing.Size(154, 22);
			this.PMenuItemPrint.Text = "印刷(&P)";
			this.PMenuItemPrint.Click += new System.EventHandler(this.PMenuItemPrint_Click);
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.panelPicture);
			this.panel3.Controls.Add(this.panel1);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel3.Location = new System.Drawing.Point(0, 24);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(575, 377);
			this.panel3.TabIndex = 4;
			// 
			// panelPicture
			// 
			this.panelPicture.Controls.Add(this.pictureBox1);
			this.panelPicture.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelPicture.Location = new System.Drawing.Point(0, 53);
			this.panelPicture.Name = "panelPicture";
			this.panelPicture.Size = new System.Drawing.Size(575, 324);
			this.panelPicture.TabIndex = 5;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Cross;
			this.pictureBox1.Location = new System.Drawing.Point(25, 17);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(100, 50);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseMove);
			this.pictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseDown);
			this.pictureBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseUp);
			// 
			// panel1
			// 
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.bNext);
			this.panel1.Controls.Add(this.bPrev);
			this.panel1.Controls.Add(this.groupBox3);
			this.panel1.Controls.Add(this.groupBox2);
			this.panel1.Controls.Add(this.groupBox1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(575, 53);
			this.panel1.TabIndex = 4;
			// 
			// bNext
			// 
			this.bNext.Location = new System.Drawing.Point(484, 15);
			this.bNext.Name = "bNext";
			this.bNext.Size = new System.Drawing.Size(31, 23);
			this.bNext.TabIndex = 9;
			this.bNext.Text = ">>";
			this.bNext.UseVisualStyleBackColor = true;
			this.bNext.Click += new System.EventHandler(this.bNext_Click);
			// 
			// bPrev
			// 
			this.bPrev.Location = new System.Drawing.Point(447, 15);
			this.bPrev.Name = "bPrev";
			this.bPrev.Size = new System.Drawing.Size(31, 23);
			this.bPrev.TabIndex = 8;
			this.bPrev.Text = "<<";
			this.bPrev.UseVisualStyleBackColor = true;
			this.bPrev.Click += new System.EventHandler(this.bPrev_Click);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.cbKeepAspect);
			this.groupBox3.Location = new System.Drawing.Point(340, 3);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(101, 45);
			this.groupBox3.TabIndex = 7;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "印刷条件";
			// 
			// cbKeepAspect
			// 
			this.cbKeepAspect.AutoSize = true;
			this.cbKeepAspect.Location = new System.Drawing.Point(6, 18);
			this.cbKeepAspect.Name = "cbKeepAspect";
			this.cbKeepAspect.Size = new System.Drawing.Size(90, 16);
			this.cbKeepAspect.TabIndex = 0;
			this.cbKeepAspect.Text = "縦横比を守る";
			this.cbKeepAspect.UseVisualStyleBackColor = true;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.lSize);
			this.groupBox2.Controls.Add(this.cBsize);
			this.groupBox2.Location = new System.Drawing.Point(245, 3);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(73, 45);
			this.groupBox2.TabIndex = 6;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "表示倍率";
			// 
			// lSize
			// 
			this.lSize.AutoSize = true;
			this.lSize.Location = new System.Drawing.Point(16, 21);
			this.lSize.Name = "lSize";
			this.lSize.Size = new System.Drawing.Size(0, 12);
			this.lSize.TabIndex = 7;
			// 
			// cBsize
			// 
			this.cBsize.FormattingEnabled = true;
			this.cBsize.Items.AddRange(new object[] {
            "実寸",
            "1/2",
            "1/3",
            "1/4",
            "1/5",
            "1/6",
            "1/7",
            "1/8"});
			this.cBsize.Location = new System.Drawing.Point(6, 17);
			this.cBsize.Name = "cBsize";
			this.cBsize.Size = new System.Drawing.Size(60, 20);
			this.cBsize.TabIndex = 6;
			this.cBsize.SelectedIndexChanged += new System.EventHandler(this.cBsize_SelectedIndexChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.cBdateStyle);
			this.groupBox1.Controls.Add(this.button2);
			this.groupBox1.Location = new System.Drawing.Point(12, 3);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(215, 45);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "日付の設定";
			// 
			// cBdateStyle
			// 
			this.cBdateStyle.FormattingEnabled = true;
			this.cBdateStyle.Items.AddRange(new object[] {
            "yyyy/MM/dd HH:mm:ss",
            "yyyy/MM/dd HH:mm",
            "yyyy/MM/dd",
            "MM/dd HH:mm:ss",
            "MM/dd HH:mm",
            "MM/dd",
            "yyyy-MM-dd HH:mm:ss",
            "yyyy-MM-dd HH:mm",
            "yyyy-MM-dd",
            "MM-dd HH:mm:ss",
            "MM-dd HH:mm",
            "MM-dd"});
			this.cBdateStyle.Location = new System.Drawing.Point(60, 17);
			this.cBdateStyle.Name = "cBdateStyle";
			this.cBdateStyle.Size = new System.Drawing.Size(148, 20);
			this.cBdateStyle.TabIndex = 4;
			this.cBdateStyle.SelectedIndexChanged += new System.EventHandler(this.cBdateStyle_SelectedIndexChanged);
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(6, 16);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(48, 23);
			this.button2.TabIndex = 2;
			this.button2.Text = "フォント";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// printDocument1
			// 
			this.printDocument1.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printDocument1_PrintPage);
			// 
			// printPreviewDialog1
			// 
			this.printPreviewDialog1.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.printPreviewDialog1.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.printPreviewDialog1.ClientSize = new System.Drawing.Size(400, 300);
			this.printPreviewDialog1.Enabled = true;
			this.printPreviewDialog1.Icon = ((System.Drawing.Icon)(resources.GetObject("printPreviewDialog1.Icon")));
			this.printPreviewDialog1.Name = "printPreviewDialog1";
			this.printPreviewDialog1.Visible = false;
			// 
			// printDialog1
			// 
			this.printDialog1.UseEXDialog = true;
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.FileName = "openFileDialog1";
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(575, 423);
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.menuStrip1);
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "Form1";
			this.Text = "Form1";
			this.Shown += new System.EventHandler(this.Form1_Shown);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.Form1_DragDrop);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.Form1_DragEnter);
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.panel3.ResumeLayout(false);
			this.panelPicture.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.panel1.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Lists a folder chosen in the browser dialog; cancelling keeps the current list and
		/// image.
		/// </summary>
		private void FMenuItemFolder_Click(object sender, System.EventArgs e)
		{
			try
			{
				System.Windows.Forms.DialogResult ret;
				ret = this.fBDialog.ShowDialog();
				
				if (ret != System.Windows.Forms.DialogResult.OK)
				{
					return;
				}

				listTopDirs(this.fBDialog.SelectedPath);
			}
			catch (System.SystemException ee)
			{
				MessageBox.Show(ee.Message);
			}
		}

		/// <summary>
		/// Lets the user pick one or more JPEG files, which then follow the same path as dropped
		/// files.
		/// </summary>
		private void FMenuItemFile_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The finally block restores the cursor even when opening fails.
				this.Cursor = Cursors.WaitCursor;
				this.openFileDialog1.CheckFileExists=true;
				this.openFileDialog1.Multiselect = true;
				this.openFileDialog1.FileName="";
				this.openFileDialog1.Filter = "画像ファイル(*.jpg)|*.jpg";
				this.openFileDialog1.FilterIndex = 1;
				
				DialogResult sts;
				sts = this.openFileDialog1.ShowDialog();
				if (sts == DialogResult.OK)
				{
					String[] sFiles = this.openFileDialog1.FileNames;
					DropSub(sFiles);
				}
			}
			catch (System.SystemException ee)
			{
				MessageBox.Show(ee.Message);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Redraws the stamp in the new date format at the same place; before the first click
		/// nothing is drawn.
		/// </summary>
		private void cBdateStyle_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				reDrawStringOnImage(new System.Drawing.Point(gDrawRect.Left,gDrawRect.Top));
			}
			catch (System.SystemException ee)
			{
				MessageBox.Show(ee.Message);
			}
		}
		/// <summary>
		/// Shared entry for drops, the open dialog and command-line files: builds listFname, opens
		/// its first entry at the current zoom and sets the navigation buttons.
		/// </summary>
		private void DropSub(String[] sDropped)
		{
			// A folder is recognised only as the first dropped item; the other items are then
			// ignored. Files are listed as given, without checking their extension.
			if (System.IO.Directory.Exists(sDropped[0]) == true)
			{
				this.listTopDirs(sDropped[0]);
			}
			else
			{
				this.listFname.Clear();
				for (int i=0; i< sDropped.Length; i++)
				{
					listFname.Add(sDropped[i]);
				}
			}
			// An empty list makes the next indexing throw; every caller catches and shows the
			// message.
			this.listFnameIndex = 0;


			this.openFile(this.listFname[this.listFnameIndex].ToString(),ref this.orgBmp);
			cBsize_SelectedIndexChanged(null,null);
			reDrawStringOnImage(new System.Drawing.Point(gDrawRect.Left,gDrawRect.Top));

			this.bNext.Enabled = this.bPrev.Enabled = false;
			if (this.listFname.Count > 1)
				this.bNext.Enabled = true;


		}
		/// <summary>
		/// Accepts only file drops; anything else shows the no-drop cursor.
		/// </summary>
		private void Form1_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			try
			{
				if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					e.Effect = DragDropEffects.All;
				}
				else
				{
					e.Effect = DragDropEffects.None;
				}
			}
			catch (System.SystemException ee)
			{
				MessageBox.Show(ee.Message);
			}

		}
		/// <summary>
		/// Opens one file and rebuilds the zoomed view and stamp; nextPrevFile uses it to step
		/// through the list.
		/// </summary>
		private void DragDropFileOpen(string fname,ref System.Drawing.Bitmap orgBmp)
		{
			this.openFile(fname,ref orgBmp);
			cBsize_SelectedIndexChanged(null,null);
			reDrawStringOnImage(new System.Drawing.Point(gDrawRect.Left,gDrawRect.Top));
		}

		/// <summary>
		/// With autoConvert false the drop data is taken as the plain array of dropped paths.
		/// </summary>
		private void Form1_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			try
			{
				String[] sFiles = (String[])e.Data.GetData(DataFormats.FileDrop,false);
				DropSub(sFiles);
			}
			catch (System.SystemException ee)
			{
				MessageBox.Show(ee.Message);
			}

		}
		/// <summary>
		/// Returns a new bitmap scaled by 1/div with bicubic filtering, or null on failure; the
		/// caller owns the result. With div 1 it is a same-size copy.
		/// </summary>
		private System.Drawing.Bitmap zoomGdi(Bitmap inBmp, int div)
		{
			Bitmap outBmp = null;
			try
			{
				// Integer division floors the size: a 1001x751 photo at 1/2 becomes 500x375. A
				// photo narrower or shorter than div pixels yields a zero size and the Bitmap
				// constructor throws, which is caught here and returns null.
				int		dWidth  = inBmp.Width/div;
				int		dHeight = inBmp.Height/div;
				// 32bpp, because Mono's libgdiplus does not paint a 24bpp bitmap into the picture box.
				outBmp		= new  System.Drawing.Bitmap(dWidth,dHeight,PixelFormat.Format32bppRgb);
				// The Graphics is disposed right after drawing; only outBmp outlives this method.
				System.Drawing.Graphics gr		= System.Drawing.Graphics.FromImage(outBmp);
				gr.InterpolationMode=InterpolationMode.HighQualityBicubic;
				Rectangle ir = new Rectangle(0,0,inBmp.Width,inBmp.Height);
				// The destination is one pixel wider and taller than the bitmap, so bicubic
				// scaling reaches the right and bottom edges instead of leaving a faded border.
				Rectangle or = new Rectangle(0,0,outBmp.Width+1,outBmp.Height+1);
				gr.DrawImage(inBmp,or,ir,System.Drawing.GraphicsUnit.Pixel);
				gr.Dispose();
			}
			catch (System.SystemException ee)
			{
				MessageBox.Show(ee.Message);
				outBmp	= null;
			}
			return(outBmp);
		}

		/// <summary>
		/// Rebuilds the display for the chosen zoom from orgBmp, rescales the stamp rectangle and
		/// font, resizes the window and redraws the stamp.
		/// </summary>
		private void cBsize_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				if (this.orgBmp == null) return;

				// Zoom entries run from actual size to 1/8, so SelectedIndex 0..7 maps to divisors
				// 1..8.
				int div = this.cBsize.SelectedIndex+1;
				System.Drawing.Bitmap inBmp = zoomGdi(this.orgBmp,div);

				// dispBmp and dispBmpOrg are replaced as a pair, so both old bitmaps are disposed
				// together.
				if (this.dispBmp != null)
				{
					this.dispBmp.Dispose();
					this.dispBmpOrg.Dispose();
				}
				this.dispBmp	= inBmp;
				// Taken before any stamp is drawn, so it stays an unstamped reference for erasing.
				this.dispBmpOrg = new System.Drawing.Bitmap(this.dispBmp);
			
				// The stamp rectangle is kept in original-image pixels and scaled down here, so
				// zoom changes keep the stamp at the same place in the photo. Example: an original
				// at (800,600) shows at (200,150) at 1/4.
				gDrawRect = new System.Drawing.Rectangle(this.gDrawRectOrg.Left/div,this.gDrawRectOrg.Top/div,this.gDrawRectOrg.Width/div,this.gDrawRectOrg.Height/div);
				// The display font is rebuilt from the stored full-size value, for example 72 at
				// 1/4 becomes 18.
				if (gFont != null)
					gFont = new Font(gFont.Name,gFontSizeOrg/div,gFont.Style,gFont.Unit);
				
				fitWindow2ImageSize(this.dispBmp);
				this.pictureBox1.Image = this.dispBmp;
				if (gDrawText != null)
				{
					gDrawText.Dispose();
				}
				// The previous Graphics pointed at the disposed bitmap, so a new one is made for
				// the new dispBmp.
				gDrawText = System.Drawing.Graphics.FromImage(this.dispBmp);
				reDrawStringOnImage(new System.Drawing.Point(gDrawRect.Left,gDrawRect.Top));
			}
			catch (System.SystemException ee)
			{
				MessageBox.Show(ee.Message);
			}
		}

		/// <summary>
		/// Picks the stamp font and colour, starting from the current ones.
		/// </summary>
		private void button2_Click(object sender, System.EventArgs e)
		{
			try
			{
				FontDialog fd = new FontDialog();
				if (gFont != null)
				{
					fd.Font = gFont;
				}
				fd.Color = gColor;

				fd.FontMustExist = true;
				fd.ShowColor = true;
				fd.ShowEffects = true;
				fd.ShowApply = true;	

				//ダイアログを表示し、戻り値がOKの時は、選択されたフォントとテキストなどを表示する
				if(fd.ShowDialog() == DialogResult.OK)
				{
					gFont = fd.Font;
					gColor  = fd.Color;

					// Uses the same index-to-divisor mapping as the zoom handler.
					int div = this.cBsize.SelectedIndex+1;
					// The chosen size counts at the current zoom; multiplying by the divisor
					// stores the size for full-resolution output. Example: 18 pt at 1/4 is stored
					// as 72.
					gFontSizeOrg = gFont.Size*div;
				}
				// The stamp is redrawn even when the dialog is cancelled, which leaves it
				// unchanged.
				fd.Dispose();

				reDrawStringOnImage(new System.Drawing.Point(gDrawRect.Left,gDrawRect.Top));
			}
			catch (System.SystemException ee)
			{
				MessageBox.Show(ee.Message);
			}
		}
		/// <summary>
		/// Stamps the date into the given full-resolution bitmap at gDrawRectOrg with the full-size
		/// font; print and save pass a copy of orgBmp.
		/// </summary>
		private void drawStringOnOrgBmp(System.Drawing.Bitmap bmp)
		{
			System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(bmp);
			string text = this.Cimg.extractExifdate(this.cBdateStyle.Text);
			// f2 uses the full-resolution size so the saved or printed stamp matches its look on
			// the zoomed screen.
			Font f2 = new Font(gFont.Name,gFontSizeOrg,gFont.Style,gFont.Unit);
			// f2 is a temporary font, disposed below together with the Graphics.
			TextRenderer.DrawText(gr,text,f2 , gDrawRectOrg, gColor);
			gr.Dispose();
			f2.Dispose();
		}
		/// <summary>
		/// Moves the on-screen stamp to pos: erases the old area, measures and draws the text on
		/// dispBmp, then records the full-resolution rectangle and font size.
		/// </summary>
		private void drawStringOnImage(System.Drawing.Point pos)
		{
			// Nothing is drawn until an image has been loaded and zoomed.
			if (dispBmp == null) return;
			if (dispBmpOrg == null) return;

			string s = this.Cimg.extractExifdate(this.cBdateStyle.Text);
			// A null date text leaves the picture and both rectangles unchanged.
			if (s == null) return;

			// Before drawing at the new place, the previous stamp area is restored from the
			// unstamped copy dispBmpOrg; without it, dragging would leave a trail of dates.
			if (gDrawRect.Width !=0)
			{
				gDrawText.DrawImage(dispBmpOrg,
					gDrawRect,
					gDrawRect.Left,gDrawRect.Top,gDrawRect.Width,gDrawRect.Height,
					System.Drawing.GraphicsUnit.Pixel);
			}
			// The rectangle is sized from the display font, so it fits the text at the current
			// zoom.
			Size txtSize = TextRenderer.MeasureText(s,gFont);
			gDrawRect = new Rectangle(pos.X,pos.Y,txtSize.Width,txtSize.Height);
			TextRenderer.DrawText(gDrawText,s,gFont , gDrawRect, gColor);
			// The picture box shows dispBmp itself, which was changed in place, so it must be told
			// to repaint.
			pictureBox1.Refresh();

			// The displayed rectangle and font size are scaled back up to original pixels so
			// printing and saving stamp at full resolution. Example: at 1/3 a 40x12 stamp at
			// (10,5) becomes 120x36 at (30,15).
			int div = this.cBsize.SelectedIndex+1;
			gDrawRectOrg = new System.Drawing.Rectangle(gDrawRect.Left*div,gDrawRect.Top*div,gDrawRect.Width*div,gDrawRect.Height*div);

			// Keeps the stored size in step with the display font, for example 18 pt at 1/4 is
			// stored as 72.
			gFontSizeOrg = gFont.Size*div;

		}
		/// <summary>
		/// Redraws the stamp at gDrawRect's current top-left, for use after the image, zoom, font
		/// or format changes.
		/// </summary>
		private void reDrawStringOnImage(System.Drawing.Point pos)
		{
			// A zero width means no position was ever chosen with the mouse, so nothing is drawn
			// until the first click on the picture.
			if (gDrawRect.Width !=0)
			{
				drawStringOnImage(new System.Drawing.Point(gDrawRect.Left,gDrawRect.Top));
			}		
		}

		/// <summary>
		/// Starts a drag and places the stamp at the click; picture box coordinates equal dispBmp
		/// pixels because the image is drawn unscaled at the top-left.
		/// </summary>
		private void pictureBox1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			try
			{
				if (orgBmp == null) return;
				bMouseDown = true;

				System.Drawing.Point pos = new System.Drawing.Point(e.X,e.Y);
				drawStringOnImage(pos);
			}
			catch (System.SystemException ee)
			{
				MessageBox.Show(ee.Message);
			}

		}

		/// <summary>
		/// Moves the stamp with the pointer, but only while a drag started by MouseDown is active.
		/// </summary>
		private void pictureBox1_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			try
			{
				if (orgBmp == null) return;
				if (bMouseDown == false) return;

				System.Drawing.Point pos = new System.Drawing.Point(e.X,e.Y);
				drawStringOnImage(pos);
			}
			catch (System.SystemException ee)
			{
				MessageBox.Show(ee.Message);
			}
		}

		/// <summary>
		/// The release point is the stamp's final place; the drag then ends.
		/// </summary>
		private void pictureBox1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			try
			{
				if (orgBmp == null) return;
				if (bMouseDown == false) return;

				System.Drawing.Point pos = new System.Drawing.Point(e.X,e.Y);
				drawStringOnImage(pos);
				bMouseDown = false;
			}
			catch (System.SystemException ee)
			{
				MessageBox.Show(ee.Message);
			}
		}

		/// <summary>
		/// Prints straight away with the current printer settings, without showing a dialog.
		/// </summary>
		private void PMenuItemPrint_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (orgBmp == null) return ;
				this.printDocument1.Print();
			}
			catch (System.SystemException ee)
			{
				MessageBox.Show(ee.Message);
			}
		}
		/// <summary>
		/// Fits srcRect's shape inside dstRect and returns the largest centred rectangle with the
		/// same aspect ratio through dstRect.
		/// </summary>
		private void adjustCoordinate(System.Drawing.Rectangle srcRect,ref System.Drawing.Rectangle dstRect)
		{
			// Aspect ratios are height over width. When the target is relatively taller, the width
			// is kept and the height shrinks; otherwise the height is kept. The result is centred.
			// Example: a 400x300 image in a 200x200 box gives 200x150 at vertical offset 25.
			float ar1 = Convert.ToSingle(srcRect.Height) / Convert.ToSingle(srcRect.Width);
			float ar2 = Convert.ToSingle(dstRect.Height)/ Convert.ToSingle(dstRect.Width);
			int w2,h2;
			int sx,sy;

			w2 = dstRect.Width;
			h2 = dstRect.Height;

			if (ar2 > ar1)
			{
				h2		= (int)(Convert.ToSingle(w2) * ar1);
			}
			else
			{
				w2		= (int)(Convert.ToSingle(h2)/ar1);
			}
			// Half of the leftover space goes on each side; integer division puts an odd pixel on
			// the far side.
			sx		= dstRect.X + (dstRect.Width - w2) / 2;
			sy		= dstRect.Y + (dstRect.Height - h2) / 2;
			dstRect = new Rectangle(sx,sy,w2,h2);
		}
		/// <summary>
		/// Renders the single page for both preview and print: stamps a copy of orgBmp and draws it
		/// into the page margins.
		/// </summary>
		private void printDocument1_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
		{
			try
			{
				if (this.orgBmp == null) return ;

				// Stamping is done on a copy so orgBmp stays unstamped for further edits.
				System.Drawing.Bitmap bmp2 = new System.Drawing.Bitmap(this.orgBmp);
				this.drawStringOnOrgBmp(bmp2);

				if (this.cbKeepAspect.Checked)
				{
					System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0,0,bmp2.Width,bmp2.Height);
					// MarginBounds is in the page's default units of hundredths of an inch, and
					// the fitted rectangle stays in those units.
					System.Drawing.Rectangle rect2 = e.MarginBounds;
					this.adjustCoordinate(rect,ref rect2);
				
					e.Graphics.InterpolationMode	=InterpolationMode.HighQualityBicubic;
					// The whole bitmap, without a source rectangle: on a printer page Mono's libgdiplus
					// takes the place of a drawing with a source rectangle in pixels as points.
					e.Graphics.DrawImage(bmp2,rect2);
				}
				else
				{
					e.Graphics.InterpolationMode	=InterpolationMode.HighQualityBicubic;
					// Without aspect keeping, the image is stretched to fill the margins exactly.
					e.Graphics.DrawImage(bmp2,e.MarginBounds);
				}

				// The whole image always fits on one page.
				e.HasMorePages = false;	// １ページ印刷
				bmp2.Dispose();
			}
			catch (System.SystemException ee)
			{
				MessageBox.Show(ee.Message);
			}
		}

		/// <summary>
		/// Shows the print dialog and prints only when it is confirmed and an image is displayed.
		/// </summary>
		private void PMenuItemPrintDialog_Click(object sender, System.EventArgs e)
		{
			try
			{
				printDialog1.AllowSelection = true;
				if ( printDialog1.ShowDialog() == DialogResult.OK )
				{
					if (this.dispBmp == null) return ;
					this.printDocument1.Print();
				}
			}
			catch (System.SystemException ee)
			{
				MessageBox.Show(ee.Message);
			}
		}

		/// <summary>
		/// Page settings chosen here go to printDocument1, so MarginBounds in the page handler
		/// follow them.
		/// </summary>
		private void PMenuItemPage_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.pageSetupDialog1.ShowDialog();
			}
			catch (System.SystemException ee)
			{
				MessageBox.Show(ee.Message);
			}
		}

		/// <summary>
		/// The preview renders through printDocument1_PrintPage; with no image loaded that handler
		/// draws nothing.
		/// </summary>
		private void PMenuItemPrintPrev_Click(object sender, System.EventArgs e)
		{
			try
			{
				printPreviewDialog1.ShowDialog();
			}
			catch (System.SystemException ee)
			{
				MessageBox.Show(ee.Message);
			}
		}

		private void FMenuItemClose_Click(object sender, System.EventArgs e)
		{
			try
			{
				Close();
			}
			catch (System.SystemException ee)
			{
				MessageBox.Show(ee.Message);
			}
		}

		/// <summary>
		/// Runs once when the form first appears: creates the default stamp font and opens any
		/// files named on the command line.
		/// </summary>
		private void Form1_Shown(object sender, System.EventArgs e)
		{
			try
			{
				// The default font follows the zoom box's font family at the full-size point size.
				this.gFont = new  Font(cBsize.Font.Name,gFontSizeOrg,cBsize.Font.Style,cBsize.Font.Unit);

				String[] cmds  = Environment.GetCommandLineArgs();
				// With no arguments the form starts empty.
				if (cmds.Length < 2) return;

            	// Argument 0 is the program path, so only the rest are treated as files.
            	String[] sFiles = new String[cmds.Length-1];
				for (int i=0; i<sFiles.Length; i++)
				{
					sFiles[i] = cmds[i+1];
				}

				DropSub(sFiles);
				// Reopens the first entry to set the navigation buttons from the index, which
				// DropSub reset to 0.
				nextPrevFile();
			}
			catch (System.SystemException ee)
			{
				MessageBox.Show(ee.Message);
			}

		}

		/// <summary>
		/// Turns the original 90 degrees clockwise and rebuilds the view; gDrawRectOrg is not
		/// changed, so the stamp keeps its pixel position in the turned image.
		/// </summary>
		private void RMenuItemRight_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (this.orgBmp == null) return;
				// Rotation changes orgBmp itself; the display is then rebuilt from it at the
				// current zoom. It turns a fresh clone, because Mono's libgdiplus crashes when it
				// turns a 24bpp bitmap that has already been drawn.
				this.orgBmp = (System.Drawing.Bitmap)this.orgBmp.Clone();
				this.orgBmp.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
				cBsize_SelectedIndexChanged(sender,e);
			}
			catch (System.SystemException ee)
			{
				MessageBox.Show(ee.Message);
			}
		}

		private void RMenuItemLeft_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (this.orgBmp == null) return;
				this.orgBmp = (System.Drawing.Bitmap)this.orgBmp.Clone();
				// A 270-degree clockwise turn is the 90-degree counter-clockwise turn.
				this.orgBmp.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);
				cBsize_SelectedIndexChanged(sender,e);
			}
			catch (System.SystemException ee)
			{
				MessageBox.Show(ee.Message);
			}
		}


		/// <summary>
		/// Saves a stamped copy of the full-resolution image through Cimg, which holds the current
		/// file; orgBmp itself stays unstamped.
		/// </summary>
		private void FMenuItemSaveAs_Click(object sender, System.EventArgs e)
		{
			try
			{
				System.Drawing.Bitmap bmp2 = new System.Drawing.Bitmap(this.orgBmp);
				this.drawStringOnOrgBmp(bmp2);
				this.Cimg.saveFile(bmp2);
				bmp2.Dispose();
			}
			catch (System.SystemException ee)
			{
				MessageBox.Show(ee.Message);
			}

		}

		/// <summary>
		/// Opens the entry at listFnameIndex and enables each button only when a further entry
		/// exists in its direction.
		/// </summary>
		private void nextPrevFile()
		{
			this.Cursor = Cursors.WaitCursor;
			DragDropFileOpen(listFname[this.listFnameIndex].ToString(),ref this.orgBmp);


			// Next is disabled on the last entry and Previous on the first, so the index stays
			// within the list.
			if (this.listFnameIndex >= (this.listFname.Count-1))
			{
				this.bNext.Enabled = false;
			}
			else
			{
				this.bNext.Enabled = true;
			}

			if (this.listFnameIndex == 0)
			{
				this.bPrev.Enabled = false;
			}
			else
			{
				this.bPrev.Enabled = true;
			}
			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// The button is enabled only when a later entry exists, so the index stays within the
		/// list.
		/// </summary>
		private void bNext_Click(object sender, System.EventArgs e)
		{
			this.listFnameIndex++;
			nextPrevFile();
		}

		/// <summary>
		/// The button is enabled only when the index is above 0, so it never goes negative.
		/// </summary>
		private void bPrev_Click(object sender, System.EventArgs e)
		{
			this.listFnameIndex--;
			nextPrevFile();
		}

	}
}
