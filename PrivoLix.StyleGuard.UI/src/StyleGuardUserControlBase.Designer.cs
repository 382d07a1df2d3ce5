namespace PrivoLix.StyleGuard.UI
{
    partial class StyleGuardUserControlBase
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.StatusStrip StatusBarStrip;
        private System.Windows.Forms.ToolStripStatusLabel ToolStripMatchesLabel;
        private System.Windows.Forms.Panel panelSearchBox;
        private System.Windows.Forms.PictureBox SearchIconBox;
        private System.Windows.Forms.TextBox SearchBox;
        private System.Windows.Forms.Panel ProgressInfoPanel;
        private System.Windows.Forms.Label ProcessStatus;
        private System.Windows.Forms.Label IssueInfo;
        private System.Windows.Forms.Label ProcessStatusLabel;
        private System.Windows.Forms.Label IssueLabel;
        private System.Windows.Forms.Label RuleCount;
        private System.Windows.Forms.Label ProcessStatusCount;
        private System.Windows.Forms.Label RulesDesc;
        private System.Windows.Forms.Panel panelMain;
        private System.Diagnostics.EventLog eventLog1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelScanning;
        private System.Windows.Forms.Panel panelTop;
        private System.Windows.Forms.WebBrowser MainBrowser;
        private System.Windows.Forms.Button CloseButton;
        private System.Windows.Forms.ToolStripStatusLabel ToolStripShowProgress;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StyleGuardUserControlBase));
            this.StatusBarStrip = new System.Windows.Forms.StatusStrip();
            this.ToolStripShowProgress = new System.Windows.Forms.ToolStripStatusLabel();
            this.ToolStripMatchesLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelScanning = new System.Windows.Forms.ToolStripStatusLabel();
            this.panelSearchBox = new System.Windows.Forms.Panel();
            this.SearchIconBox = new System.Windows.Forms.PictureBox();
            this.SearchBox = new System.Windows.Forms.TextBox();
            this.ProgressInfoPanel = new System.Windows.Forms.Panel();
            this.CloseButton = new System.Windows.Forms.Button();
            this.ProcessStatus = new System.Windows.Forms.Label();
            this.IssueInfo = new System.Windows.Forms.Label();
            this.ProcessStatusLabel = new System.Windows.Forms.Label();
            this.IssueLabel = new System.Windows.Forms.Label();
            this.RuleCount = new System.Windows.Forms.Label();
            this.ProcessStatusCount = new System.Windows.Forms.Label();
            this.RulesDesc = new System.Windows.Forms.Label();
            this.panelMain = new System.Windows.Forms.Panel();
            this.MainBrowser = new System.Windows.Forms.WebBrowser();
            this.panelTop = new System.Windows.Forms.Panel();
            this.eventLog1 = new System.Diagnostics.EventLog();
            this.StatusBarStrip.SuspendLayout();
            this.panelSearchBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SearchIconBox)).BeginInit();
            this.ProgressInfoPanel.SuspendLayout();
            this.panelMain.SuspendLayout();
            this.panelTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).BeginInit();
            this.SuspendLayout();
            // 
            // StatusBarStrip
            // 
            resources.ApplyResources(this.StatusBarStrip, "StatusBarStrip");
            this.StatusBarStrip.BackColor = System.Drawing.Color.Transparent;
            this.StatusBarStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripShowProgress,
            this.ToolStripMatchesLabel,
            this.toolStripStatusLabelScanning});
            this.StatusBarStrip.Name = "StatusBarStrip";
            this.StatusBarStrip.ShowItemToolTips = true;
            this.StatusBarStrip.SizingGrip = false;
            this.StatusBarStrip.Paint += new System.Windows.Forms.PaintEventHandler(this.StatusBarStrip_Paint);
            // 
            // ToolStripShowProgress
            // 
            resources.ApplyResources(this.ToolStripShowProgress, "ToolStripShowProgress");
            this.ToolStripShowProgress.AutoToolTip = true;
            this.ToolStripShowProgress.BackColor = System.Drawing.SystemColors.Control;
            this.ToolStripShowProgress.BorderStyle = System.Windows.Forms.Border3DStyle.Raised;
            this.ToolStripShowProgress.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.ToolStripShowProgress.Image = Properties.Resources.open;
            this.ToolStripShowProgress.Margin = new System.Windows.Forms.Padding(0);
            this.ToolStripShowProgress.Name = "ToolStripShowProgress";
            this.ToolStripShowProgress.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.ToolStripShowProgress.Click += new System.EventHandler(this.ToolStripShowProgress_Click);
            this.ToolStripShowProgress.MouseEnter += new System.EventHandler(this.ToolStripShowProgress_MouseEnter);
            this.ToolStripShowProgress.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ToolStripShowProgress_MouseMove);
            // 
            // ToolStripMatchesLabel
            // 
            this.ToolStripMatchesLabel.BackColor = System.Drawing.SystemColors.Control;
            this.ToolStripMatchesLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Raised;
            this.ToolStripMatchesLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.ToolStripMatchesLabel.Margin = new System.Windows.Forms.Padding(0);
            this.ToolStripMatchesLabel.Name = "ToolStripMatchesLabel";
            this.ToolStripMatchesLabel.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
            resources.ApplyResources(this.ToolStripMatchesLabel, "ToolStripMatchesLabel");
            // 
            // toolStripStatusLabelScanning
            // 
            this.toolStripStatusLabelScanning.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripStatusLabelScanning.Image = Properties.Resources.scan;
            resources.ApplyResources(this.toolStripStatusLabelScanning, "toolStripStatusLabelScanning");
            this.toolStripStatusLabelScanning.Name = "toolStripStatusLabelScanning";
            this.toolStripStatusLabelScanning.Spring = true;
            // 
            // panelSearchBox
            // 
            resources.ApplyResources(this.panelSearchBox, "panelSearchBox");
            this.panelSearchBox.BackColor = System.Drawing.Color.White;
            this.panelSearchBox.Controls.Add(this.SearchIconBox);
            this.panelSearchBox.Controls.Add(this.SearchBox);
            this.panelSearchBox.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.panelSearchBox.Name = "panelSearchBox";
            // 
            // SearchIconBox
            // 
            resources.ApplyResources(this.SearchIconBox, "SearchIconBox");
            this.SearchIconBox.BackColor = System.Drawing.Color.Transparent;
            this.SearchIconBox.Image = Properties.Resources.SearchButtonSmall;
            this.SearchIconBox.Name = "SearchIconBox";
            this.SearchIconBox.TabStop = false;
            // 
            // SearchBox
            // 
            resources.ApplyResources(this.SearchBox, "SearchBox");
            this.SearchBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.SearchBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.SearchBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.SearchBox.ForeColor = System.Drawing.SystemColors.InfoText;
            this.SearchBox.Name = "SearchBox";
            this.SearchBox.Enter += new System.EventHandler(this.SearchBox_GotFocus);
            this.SearchBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SearchBox_KeyDown);
            this.SearchBox.Leave += new System.EventHandler(this.SearchBox_LostFocus);
            // 
            // ProgressInfoPanel
            // 
            resources.ApplyResources(this.ProgressInfoPanel, "ProgressInfoPanel");
            this.ProgressInfoPanel.BackColor = System.Drawing.Color.MintCream;
            this.ProgressInfoPanel.Controls.Add(this.CloseButton);
            this.ProgressInfoPanel.Controls.Add(this.ProcessStatus);
            this.ProgressInfoPanel.Controls.Add(this.IssueInfo);
            this.ProgressInfoPanel.Controls.Add(this.ProcessStatusLabel);
            this.ProgressInfoPanel.Controls.Add(this.IssueLabel);
            this.ProgressInfoPanel.Controls.Add(this.RuleCount);
            this.ProgressInfoPanel.Controls.Add(this.ProcessStatusCount);
            this.ProgressInfoPanel.Controls.Add(this.RulesDesc);
            this.ProgressInfoPanel.Name = "ProgressInfoPanel";
            // 
            // CloseButton
            // 
            resources.ApplyResources(this.CloseButton, "CloseButton");
            this.CloseButton.BackColor = System.Drawing.Color.Transparent;
            this.CloseButton.FlatAppearance.BorderColor = System.Drawing.Color.MintCream;
            this.CloseButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.CloseButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Silver;
            this.CloseButton.Image = Properties.Resources.close2013;
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.UseVisualStyleBackColor = false;
            this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // ProcessStatus
            // 
            this.ProcessStatus.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.ProcessStatus, "ProcessStatus");
            this.ProcessStatus.Name = "ProcessStatus";
            // 
            // IssueInfo
            // 
            this.IssueInfo.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.IssueInfo, "IssueInfo");
            this.IssueInfo.ForeColor = System.Drawing.Color.Gray;
            this.IssueInfo.Name = "IssueInfo";
            // 
            // ProcessStatusLabel
            // 
            this.ProcessStatusLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.ProcessStatusLabel, "ProcessStatusLabel");
            this.ProcessStatusLabel.Name = "ProcessStatusLabel";
            // 
            // IssueLabel
            // 
            this.IssueLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.IssueLabel, "IssueLabel");
            this.IssueLabel.Name = "IssueLabel";
            // 
            // RuleCount
            // 
            this.RuleCount.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.RuleCount, "RuleCount");
            this.RuleCount.ForeColor = System.Drawing.SystemColors.ControlText;
            this.RuleCount.Name = "RuleCount";
            // 
            // ProcessStatusCount
            // 
            this.ProcessStatusCount.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.ProcessStatusCount, "ProcessStatusCount");
            this.ProcessStatusCount.ForeColor = System.Drawing.SystemColors.ControlText;
            this.ProcessStatusCount.Name = "ProcessStatusCount";
            // 
            // RulesDesc
            // 
            this.RulesDesc.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.RulesDesc, "RulesDesc");
            this.RulesDesc.ForeColor = System.Drawing.SystemColors.ControlText;
            this.RulesDesc.Name = "RulesDesc";
            // 
            // panelMain
            // 
            resources.ApplyResources(this.panelMain, "panelMain");
            this.panelMain.BackColor = System.Drawing.Color.Transparent;
            this.panelMain.Controls.Add(this.ProgressInfoPanel);
            this.panelMain.Controls.Add(this.MainBrowser);
            this.panelMain.Name = "panelMain";
            this.panelMain.Resize += new System.EventHandler(this.panelMain_Resize);
            // 
            // MainBrowser
            // 
            resources.ApplyResources(this.MainBrowser, "MainBrowser");
            this.MainBrowser.IsWebBrowserContextMenuEnabled = false;
            this.MainBrowser.Name = "MainBrowser";
            this.MainBrowser.ScrollBarsEnabled = false;
            // 
            // panelTop
            // 
            resources.ApplyResources(this.panelTop, "panelTop");
            this.panelTop.BackColor = System.Drawing.Color.Transparent;
            this.panelTop.Controls.Add(this.panelSearchBox);
            this.panelTop.Name = "panelTop";
            // 
            // eventLog1
            // 
            this.eventLog1.SynchronizingObject = this;
            // 
            // StyleGuardUserControlBase
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(252, 252, 252);
            this.Controls.Add(this.StatusBarStrip);
            this.Controls.Add(this.panelMain);
            this.Controls.Add(this.panelTop);
            this.MinimumSize = new System.Drawing.Size(267, 0);
            this.Name = "StyleGuardUserControlBase";
            this.Load += new System.EventHandler(this.StyleGuard_Load);
            this.SizeChanged += new System.EventHandler(this.StyleGuard_SizeChanged);
            this.Enter += new System.EventHandler(this.SearchBox_GotFocus);
            this.Leave += new System.EventHandler(this.SearchBox_LostFocus);
            this.StatusBarStrip.ResumeLayout(false);
            this.StatusBarStrip.PerformLayout();
            this.panelSearchBox.ResumeLayout(false);
            this.panelSearchBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SearchIconBox)).EndInit();
            this.ProgressInfoPanel.ResumeLayout(false);
            this.panelMain.ResumeLayout(false);
            this.panelTop.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
