using System.Drawing;

namespace PrivoLix.StyleGuard.Browser
{
    partial class BrowseCollections
    {
        private System.Windows.Forms.WebBrowser detailBrowser;
        private System.Windows.Forms.ListView collectionsListView;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ImageList borderImages;
        private System.Windows.Forms.PictureBox centerSpine;
        private System.Windows.Forms.ImageList logoImages;
        private System.Windows.Forms.PictureBox closeButton;
        private System.Windows.Forms.PictureBox maxButton;
        private System.Windows.Forms.PictureBox minButton;
        private System.Windows.Forms.RadioButton collectionsRadioButton;
        private System.Windows.Forms.RadioButton stylesRadioButton;
        private System.Windows.Forms.Panel toolbarPanel;
        private System.Windows.Forms.Panel indexPanel;
        private System.Windows.Forms.Button button27;
        private System.Windows.Forms.TextBox searchBox;
        private System.Windows.Forms.ImageList smallLogoImages;
        private System.Windows.Forms.RadioButton moreCollectionsRadioButton;
        private System.Windows.Forms.Panel waitPanel;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView stylesListView;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.Label searchLabel;
        private System.Windows.Forms.ListView serverCollectionsListView;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.Label DebugIndicator;
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        // variabels used for moving the form 
        private Point MOUSEPOS;

        //  code added to handle mouse format changes and the ability to resize the form
        private int VIRTUALBORDERX = 20;
        private int VIRTUALBORDERY = 10;
        private bool SHOWVIRTUALBORDERS = true;
        private int MINHEIGHT = 100;
        private int MAXHEIGHT = 2048;
        private int MINWIDTH = 100;
        private int MAXWIDTH = 2048;

        // variables used for sizing the form
        private Point RESIZESTART;
        private Point RESIZEDESTINATION;
        private Rectangle R0;
        private Rectangle R1;
        private Rectangle R2;
        private Rectangle R3;
        private Rectangle R4;
        private Rectangle R5;
        private Rectangle R6;
        private Rectangle R7;
        private Rectangle R8;
        private Rectangle R9;

        // these are all the varabiles that you can use to detect if the form is currently resizing
        private bool ISMOVING;
        private bool ISREZISING;
        private bool ISRESIZINGLEFT;
        private bool ISRESIZINGRIGHT;
        private bool ISRESIZINGTOP;
        private bool ISRESIZINGBOTTOM;
        private bool ISRESIZINGTOPRIGHT;
        private bool ISRESIZINGTOPLEFT;
        private bool ISRESIZINGBOTTOMRIGHT;
        private bool ISRESIZINGBOTTOMLEFT;
        #region Windows Form Designer generated code

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BrowseCollections));
            this.detailBrowser = new System.Windows.Forms.WebBrowser();
            this.collectionsListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.logoImages = new System.Windows.Forms.ImageList(this.components);
            this.smallLogoImages = new System.Windows.Forms.ImageList(this.components);
            this.borderImages = new System.Windows.Forms.ImageList(this.components);
            this.collectionsRadioButton = new System.Windows.Forms.RadioButton();
            this.stylesRadioButton = new System.Windows.Forms.RadioButton();
            this.toolbarPanel = new System.Windows.Forms.Panel();
            this.moreCollectionsRadioButton = new System.Windows.Forms.RadioButton();
            this.indexPanel = new System.Windows.Forms.Panel();
            this.button27 = new System.Windows.Forms.Button();
            this.searchBox = new System.Windows.Forms.TextBox();
            this.waitPanel = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.stylesListView = new System.Windows.Forms.ListView();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.searchLabel = new System.Windows.Forms.Label();
            this.serverCollectionsListView = new System.Windows.Forms.ListView();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.minButton = new System.Windows.Forms.PictureBox();
            this.maxButton = new System.Windows.Forms.PictureBox();
            this.closeButton = new System.Windows.Forms.PictureBox();
            this.centerSpine = new System.Windows.Forms.PictureBox();
            this.DebugIndicator = new System.Windows.Forms.Label();
            this.toolbarPanel.SuspendLayout();
            this.indexPanel.SuspendLayout();
            this.waitPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.minButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.closeButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.centerSpine)).BeginInit();
            this.SuspendLayout();
            // 
            // detailBrowser
            // 
            this.detailBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.detailBrowser.Location = new System.Drawing.Point(383, 49);
            this.detailBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.detailBrowser.Name = "detailBrowser";
            this.detailBrowser.ScrollBarsEnabled = false;
            this.detailBrowser.Size = new System.Drawing.Size(335, 473);
            this.detailBrowser.TabIndex = 0;
            // 
            // collectionsListView
            // 
            this.collectionsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.collectionsListView.FullRowSelect = true;
            this.collectionsListView.GridLines = true;
            this.collectionsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.collectionsListView.HideSelection = false;
            this.collectionsListView.LargeImageList = this.logoImages;
            this.collectionsListView.Location = new System.Drawing.Point(50, 75);
            this.collectionsListView.MultiSelect = false;
            this.collectionsListView.Name = "collectionsListView";
            this.collectionsListView.Size = new System.Drawing.Size(263, 276);
            this.collectionsListView.SmallImageList = this.smallLogoImages;
            this.collectionsListView.TabIndex = 0;
            this.collectionsListView.UseCompatibleStateImageBehavior = false;
            this.collectionsListView.View = System.Windows.Forms.View.Details;
            this.collectionsListView.SelectedIndexChanged += new System.EventHandler(this.collectionListView_SelectedIndexChanged);
            this.collectionsListView.DoubleClick += new System.EventHandler(this.collectionListView_DoubleClick);
            this.collectionsListView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.collectionsListView_MouseClick);
            // 
            // logoImages
            // 
            this.logoImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.logoImages.ImageSize = new System.Drawing.Size(48, 48);
            this.logoImages.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // smallLogoImages
            // 
            this.smallLogoImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.smallLogoImages.ImageSize = new System.Drawing.Size(10, 10);
            this.smallLogoImages.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // borderImages
            // 
            this.borderImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("borderImages.ImageStream")));
            this.borderImages.TransparentColor = System.Drawing.Color.Transparent;
            this.borderImages.Images.SetKeyName(0, "bgbooktl.png");
            this.borderImages.Images.SetKeyName(1, "bgbooktm.png");
            this.borderImages.Images.SetKeyName(2, "bgbooktr.png");
            this.borderImages.Images.SetKeyName(3, "bgbookmr.png");
            this.borderImages.Images.SetKeyName(4, "bgbookbr.png");
            this.borderImages.Images.SetKeyName(5, "bgbookbm.png");
            this.borderImages.Images.SetKeyName(6, "bgbookbl.png");
            this.borderImages.Images.SetKeyName(7, "bgbookml.png");
            // 
            // collectionsRadioButton
            // 
            this.collectionsRadioButton.Appearance = System.Windows.Forms.Appearance.Button;
            this.collectionsRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.collectionsRadioButton.Location = new System.Drawing.Point(4, 3);
            this.collectionsRadioButton.Name = "collectionsRadioButton";
            this.collectionsRadioButton.Size = new System.Drawing.Size(68, 23);
            this.collectionsRadioButton.TabIndex = 2;
            this.collectionsRadioButton.TabStop = true;
            this.collectionsRadioButton.Text = "Collections";
            this.collectionsRadioButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.collectionsRadioButton.UseVisualStyleBackColor = true;
            this.collectionsRadioButton.CheckedChanged += new System.EventHandler(this.collectionsRadioButton_CheckedChanged);
            // 
            // stylesRadioButton
            // 
            this.stylesRadioButton.Appearance = System.Windows.Forms.Appearance.Button;
            this.stylesRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.stylesRadioButton.Location = new System.Drawing.Point(72, 3);
            this.stylesRadioButton.Name = "stylesRadioButton";
            this.stylesRadioButton.Size = new System.Drawing.Size(86, 23);
            this.stylesRadioButton.TabIndex = 3;
            this.stylesRadioButton.TabStop = true;
            this.stylesRadioButton.Text = "View Styles";
            this.stylesRadioButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.stylesRadioButton.UseVisualStyleBackColor = true;
            this.stylesRadioButton.CheckedChanged += new System.EventHandler(this.stylesRadioButton_CheckedChanged);
            // 
            // toolbarPanel
            // 
            this.toolbarPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.toolbarPanel.Controls.Add(this.moreCollectionsRadioButton);
            this.toolbarPanel.Controls.Add(this.collectionsRadioButton);
            this.toolbarPanel.Controls.Add(this.stylesRadioButton);
            this.toolbarPanel.Location = new System.Drawing.Point(50, 357);
            this.toolbarPanel.Name = "toolbarPanel";
            this.toolbarPanel.Size = new System.Drawing.Size(263, 32);
            this.toolbarPanel.TabIndex = 9;
            // 
            // moreCollectionsRadioButton
            // 
            this.moreCollectionsRadioButton.Appearance = System.Windows.Forms.Appearance.Button;
            this.moreCollectionsRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.moreCollectionsRadioButton.Location = new System.Drawing.Point(158, 3);
            this.moreCollectionsRadioButton.Name = "moreCollectionsRadioButton";
            this.moreCollectionsRadioButton.Size = new System.Drawing.Size(99, 23);
            this.moreCollectionsRadioButton.TabIndex = 4;
            this.moreCollectionsRadioButton.TabStop = true;
            this.moreCollectionsRadioButton.Text = "Download";
            this.moreCollectionsRadioButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.moreCollectionsRadioButton.UseVisualStyleBackColor = true;
            this.moreCollectionsRadioButton.CheckedChanged += new System.EventHandler(this.moreCollectionsRadioButton_CheckedChanged);
            // 
            // indexPanel
            // 
            this.indexPanel.AutoScroll = true;
            this.indexPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.indexPanel.Controls.Add(this.button27);
            this.indexPanel.Location = new System.Drawing.Point(334, 49);
            this.indexPanel.Name = "indexPanel";
            this.indexPanel.Size = new System.Drawing.Size(26, 302);
            this.indexPanel.TabIndex = 10;
            // 
            // button27
            // 
            this.button27.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.button27.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button27.Location = new System.Drawing.Point(3, 3);
            this.button27.Margin = new System.Windows.Forms.Padding(0);
            this.button27.Name = "button27";
            this.button27.Size = new System.Drawing.Size(18, 18);
            this.button27.TabIndex = 35;
            this.button27.Text = "#";
            this.button27.UseVisualStyleBackColor = true;
            this.button27.Click += new System.EventHandler(this.IndexButton_Click);
            // 
            // searchBox
            // 
            this.searchBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.searchBox.Location = new System.Drawing.Point(50, 49);
            this.searchBox.Name = "searchBox";
            this.searchBox.Size = new System.Drawing.Size(263, 20);
            this.searchBox.TabIndex = 11;
            this.searchBox.TextChanged += new System.EventHandler(this.searchBox_TextChanged);
            // 
            // waitPanel
            // 
            this.waitPanel.BackColor = System.Drawing.Color.Gainsboro;
            this.waitPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.waitPanel.Controls.Add(this.label1);
            this.waitPanel.Controls.Add(this.pictureBox1);
            this.waitPanel.Location = new System.Drawing.Point(411, 12);
            this.waitPanel.Name = "waitPanel";
            this.waitPanel.Size = new System.Drawing.Size(200, 45);
            this.waitPanel.TabIndex = 1;
            this.waitPanel.Visible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.DimGray;
            this.label1.Location = new System.Drawing.Point(52, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(118, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Updating, please wait...";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::PrivoLix.StyleGuard.Browser.Properties.Resources.Refresh;
            this.pictureBox1.Location = new System.Drawing.Point(20, 14);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(16, 16);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // stylesListView
            // 
            this.stylesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2});
            this.stylesListView.FullRowSelect = true;
            this.stylesListView.GridLines = true;
            this.stylesListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.stylesListView.HideSelection = false;
            this.stylesListView.LargeImageList = this.logoImages;
            this.stylesListView.Location = new System.Drawing.Point(50, 75);
            this.stylesListView.MultiSelect = false;
            this.stylesListView.Name = "stylesListView";
            this.stylesListView.Size = new System.Drawing.Size(263, 276);
            this.stylesListView.SmallImageList = this.smallLogoImages;
            this.stylesListView.TabIndex = 13;
            this.stylesListView.UseCompatibleStateImageBehavior = false;
            this.stylesListView.View = System.Windows.Forms.View.Details;
            this.stylesListView.SelectedIndexChanged += new System.EventHandler(this.stylesListView_SelectedIndexChanged);
            // 
            // searchLabel
            // 
            this.searchLabel.AutoSize = true;
            this.searchLabel.BackColor = System.Drawing.Color.White;
            this.searchLabel.Location = new System.Drawing.Point(50, 28);
            this.searchLabel.Name = "searchLabel";
            this.searchLabel.Size = new System.Drawing.Size(93, 13);
            this.searchLabel.TabIndex = 14;
            this.searchLabel.Text = "Search Collection:";
            // 
            // serverCollectionsListView
            // 
            this.serverCollectionsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3});
            this.serverCollectionsListView.FullRowSelect = true;
            this.serverCollectionsListView.GridLines = true;
            this.serverCollectionsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.serverCollectionsListView.HideSelection = false;
            this.serverCollectionsListView.LargeImageList = this.logoImages;
            this.serverCollectionsListView.Location = new System.Drawing.Point(50, 75);
            this.serverCollectionsListView.MultiSelect = false;
            this.serverCollectionsListView.Name = "serverCollectionsListView";
            this.serverCollectionsListView.Size = new System.Drawing.Size(263, 276);
            this.serverCollectionsListView.SmallImageList = this.smallLogoImages;
            this.serverCollectionsListView.TabIndex = 15;
            this.serverCollectionsListView.UseCompatibleStateImageBehavior = false;
            this.serverCollectionsListView.View = System.Windows.Forms.View.Details;
            this.serverCollectionsListView.SelectedIndexChanged += new System.EventHandler(this.serverCollectionsListView_SelectedIndexChanged);
            // 
            // minButton
            // 
            this.minButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.minButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.minButton.Image = global::PrivoLix.StyleGuard.Browser.Properties.Resources.Minimize;
            this.minButton.Location = new System.Drawing.Point(742, 13);
            this.minButton.Name = "minButton";
            this.minButton.Size = new System.Drawing.Size(16, 16);
            this.minButton.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.minButton.TabIndex = 7;
            this.minButton.TabStop = false;
            this.minButton.Click += new System.EventHandler(this.minButton_Click);
            // 
            // maxButton
            // 
            this.maxButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.maxButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.maxButton.Image = global::PrivoLix.StyleGuard.Browser.Properties.Resources.Maximize;
            this.maxButton.Location = new System.Drawing.Point(761, 13);
            this.maxButton.Name = "maxButton";
            this.maxButton.Size = new System.Drawing.Size(16, 16);
            this.maxButton.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.maxButton.TabIndex = 6;
            this.maxButton.TabStop = false;
            this.maxButton.Click += new System.EventHandler(this.maxButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.closeButton.Image = global::PrivoLix.StyleGuard.Browser.Properties.Resources.Close;
            this.closeButton.Location = new System.Drawing.Point(780, 13);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(16, 16);
            this.closeButton.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.closeButton.TabIndex = 5;
            this.closeButton.TabStop = false;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // centerSpine
            // 
            this.centerSpine.Image = global::PrivoLix.StyleGuard.Browser.Properties.Resources.bgbookmm;
            this.centerSpine.Location = new System.Drawing.Point(313, -6);
            this.centerSpine.Name = "centerSpine";
            this.centerSpine.Size = new System.Drawing.Size(69, 35);
            this.centerSpine.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.centerSpine.TabIndex = 4;
            this.centerSpine.TabStop = false;
            // 
            // DebugIndicator
            // 
            this.DebugIndicator.AutoSize = true;
            this.DebugIndicator.ForeColor = System.Drawing.Color.DarkBlue;
            this.DebugIndicator.Location = new System.Drawing.Point(50, 564);
            this.DebugIndicator.Name = "DebugIndicator";
            this.DebugIndicator.Size = new System.Drawing.Size(119, 13);
            this.DebugIndicator.TabIndex = 16;
            this.DebugIndicator.Text = "[Debug Mode Indicator]";
            // 
            // BrowseCollections
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(818, 595);
            this.Controls.Add(this.DebugIndicator);
            this.Controls.Add(this.serverCollectionsListView);
            this.Controls.Add(this.searchLabel);
            this.Controls.Add(this.stylesListView);
            this.Controls.Add(this.waitPanel);
            this.Controls.Add(this.searchBox);
            this.Controls.Add(this.indexPanel);
            this.Controls.Add(this.toolbarPanel);
            this.Controls.Add(this.minButton);
            this.Controls.Add(this.maxButton);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.centerSpine);
            this.Controls.Add(this.collectionsListView);
            this.Controls.Add(this.detailBrowser);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BrowseCollections";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "StyleGuard";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmBounds_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmBounds_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.frmBounds_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.frmBounds_MouseUp);
            this.Resize += new System.EventHandler(this.frmBounds_Resize);
            this.toolbarPanel.ResumeLayout(false);
            this.indexPanel.ResumeLayout(false);
            this.waitPanel.ResumeLayout(false);
            this.waitPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.minButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.closeButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.centerSpine)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
