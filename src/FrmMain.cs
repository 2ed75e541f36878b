/*
 * Main window of a WinForms tool that scans a log file for IP addresses falling inside known
 * ranges and tallies them. On load it reads IPHits.xml from the startup folder for a ranges URL,
 * named log patterns and client categories, then reads rangetest.txt into IPRanges. Find Hits runs
 * the chosen pattern's regex over each log line, takes the IP and date from the capture groups
 * named in the pattern's parameter list, and records matches in FoundIPs. The list view, Apply,
 * export and email all read FoundIPs, and downloading new ranges rewrites rangetest.txt and
 * reloads IPRanges.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Net;
using System.Net.NetworkInformation;
namespace IPHits {
	public class FrmMain : System.Windows.Forms.Form {
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Log patterns keyed by name; being sorted, its GetByIndex order matches the order in
		/// which LoadXMLSettings fills cboPatterns.
		/// </summary>
		private System.Collections.SortedList Patterns;
		/// <summary>
		/// Read from the settings file and used as the download address for the test ranges.
		/// </summary>
		public string iprangesurl;
		private System.Windows.Forms.StatusBar sbStatus;
		private System.Windows.Forms.ListView lvDetails;
		private System.Windows.Forms.ColumnHeader colIP;
		private System.Windows.Forms.ColumnHeader colIPRangeStart;
		private System.Windows.Forms.ColumnHeader colIPRangeEnd;
		private System.Windows.Forms.ColumnHeader colTime;
		private System.Windows.Forms.ColumnHeader colComment;
		private System.Windows.Forms.ColumnHeader colNumHits;
		private System.Windows.Forms.ColumnHeader colContent;
		private System.Windows.Forms.ColumnHeader colSentBadData;
		/// <summary>
		/// IPRange entries parsed from rangetest.txt; emptied and refilled on each LoadTestRanges
		/// call.
		/// </summary>
		public System.Collections.ArrayList IPRanges;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuFile;
		private System.Windows.Forms.MenuItem menuFileExit;
		private System.Windows.Forms.MenuItem menuSettings;
		private System.Windows.Forms.MenuItem menuSettingsDLTestRanges;

		/// <summary>
		/// Results keyed by the IP string, or by an integer entry count for patterns in raw mode.
		/// </summary>
		public System.Collections.Hashtable FoundIPs;

		private System.Windows.Forms.StatusBarPanel sbpStatus;
		private System.Windows.Forms.StatusBarPanel sbpProgress;
		private System.Windows.Forms.Panel panelTop;
		private System.Windows.Forms.Button cmdLoadBlockedIPs;
		private System.Windows.Forms.Button cmdFindHits;
		private System.Windows.Forms.ComboBox cboPatterns;
		private System.Windows.Forms.TextBox txtLogName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Panel panelBottom;
		private System.Windows.Forms.Button cmdEmailResults;
		private System.Windows.Forms.Button cmdClear;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button cmdApply;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cboContent;
		private System.Windows.Forms.CheckBox chkBadData;
		private System.Windows.Forms.Button cmdExport;
		private System.Windows.Forms.MenuItem menuHelp;
		private System.Windows.Forms.MenuItem menuHelpOnlineSupport;
		private System.Windows.Forms.MenuItem menuHelpAbout;
		private System.Windows.Forms.Label label3;

		public FrmMain() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Created after InitializeComponent and before the Load event, whose loaders fill
			// Patterns and IPRanges.
			Patterns = new SortedList();
			IPRanges = new System.Collections.ArrayList();
			FoundIPs = new System.Collections.Hashtable();

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
			this.sbStatus = new System.Windows.Forms.StatusBar();
			this.sbpStatus = new System.Windows.Forms.StatusBarPanel();
			this.sbpProgress = new System.Windows.Forms.StatusBarPanel();
			this.lvDetails = new System.Windows.Forms.ListView();
			this.colIP = new System.Windows.Forms.ColumnHeader();
			this.colIPRangeStart = new System.Windows.Forms.ColumnHeader();
			this.colIPRangeEnd = new System.Windows.Forms.ColumnHeader();
			this.colNumHits = new System.Windows.Forms.ColumnHeader();
			this.colSentBadData = new System.Windows.Forms.ColumnHeader();
			this.colContent = new System.Windows.Forms.ColumnHeader();
			this.colComment = new System.Windows.Forms.ColumnHeader();
			this.colTime = new System.Windows.Forms.ColumnHeader();
			this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
			this.menuFile = new System.Windows.Forms.MenuItem();
			this.menuFileExit = new System.Windows.Forms.MenuItem();
			this.menuSettings = new System.Windows.Forms.MenuItem();
			this.menuSettingsDLTestRanges = new System.Windows.Forms.MenuItem();
			this.menuHelp = new System.Windows.Forms.MenuItem();
			this.menuHelpOnlineSupport = new System.Windows.Forms.MenuItem();
			this.menuHelpAbout = new System.Windows.Forms.MenuItem();
			this.panelTop = new System.Windows.Forms.Panel();
			this.cmdLoadBlockedIPs = new System.Windows.Forms.Button();
			this.cmdFindHits = new System.Windows.Forms.Button();
			this.cboPatterns = new System.Windows.Forms.ComboBox();
			this.txtLogName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.panelBottom = new System.Windows.Forms.Panel();
			this.cmdEmailResults = new System.Windows.Forms.Button();
			this.cmdClear = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label3 = new System.Windows.Forms.Label();
			this.cmdApply = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.cboContent = new System.Windows.Forms.ComboBox();
			this.chkBadData = new System.Windows.Forms.CheckBox();
			this.cmdExport = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.sbpStatus)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpProgress)).BeginInit();
			this.panelTop.SuspendLayout();
			this.panelBottom.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// sbStatus
			// 
			this.sbStatus.Location = new System.Drawing.Point(0, 414);
			this.sbStatus.Name = "sbStatus";
			this.sbStatus.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																										 this.sbpStatus,
																										 this.sbpProgress});
			this.sbStatus.ShowPanels = true;
			this.sbStatus.Size = new System.Drawing.Size(632, 16);
			this.sbStatus.TabIndex = 4;
			// 
			// sbpStatus
			// 
			this.sbpStatus.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.sbpStatus.Name = "sbpStatus";
			this.sbpStatus.Width = 496;
			// 
			// sbpProgress
			// 
			this.sbpProgress.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.sbpProgress.MinWidth = 120;
			this.sbpProgress.Name = "sbpProgress";
			this.sbpProgress.Width = 120;
			// 
			// lvDetails
			// 
			this.lvDetails.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																									this.colIP,
																									this.colIPRangeStart,
																									this.colIPRangeEnd,
																									this.colNumHits,
																									this.colSentBadData,
																									this.colContent,
																									this.colComment,
																									this.colTime});
			this.lvDetails.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvDetails.FullRowSelect = true;
			this.lvDetails.HideSelection = false;
			this.lvDetails.Location = new System.Drawing.Point(0, 100);
			this.lvDetails.Name = "lvDetails";
			this.lvDetails.Size = new System.Drawing.Size(632, 214);
			this.lvDetails.TabIndex = 8;
			this.lvDetails.UseCompatibleStateImageBehavior = false;
			this.lvDetails.View = System.Windows.Forms.View.Details;
			// 
			// colIP
			// 
			this.colIP.Text = "IP";
			this.colIP.Width = 95;
			// 
			// colIPRangeStart
			// 
			this.colIPRangeStart.Text = "IPStart";
			this.colIPRangeStart.Width = 95;
			// 
			// colIPRangeEnd
			// 
			this.colIPRangeEnd.Text = "IPEnd";
			this.colIPRangeEnd.Width = 95;
			// 
			// colNumHits
			// 
			this.colNumHits.Text = "# Hits";
			this.colNumHits.Width = 40;
			// 
			// colSentBadData
			// 
			this.colSentBadData.Text = "Bad Data";
			this.colSentBadData.Width = 57;
			// 
			// colContent
			// 
			this.colContent.Text = "Client";
			this.colContent.Width = 58;
			// 
			// colComment
			// 
			this.colComment.Text = "Comment";
			this.colComment.Width = 92;
			// 
			// colTime
			// 
			this.colTime.Text = "Time";
			this.colTime.Width = 105;
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																									this.menuFile,
																									this.menuSettings,
																									this.menuHelp});
			// 
			// menuFile
			// 
			this.menuFile.Index = 0;
			this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							 this.menuFileExit});
			this.menuFile.Text = "&File";
			// 
			// menuFileExit
			// 
			this.menuFileExit.Index = 0;
			this.menuFileExit.Text = "E&xit";
			this.menuFileExit.Click += new System.EventHandler(this.menuFileExit_Click);
			// 
			// menuSettings
			// 
			this.menuSettings.Index = 1;
			this.menuSettings.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																										 this.menuSettingsDLTestRanges});
			this.menuSettings.Text = "&Settings";
			// 
			// menuSettingsDLTestRanges
			// 
			this.menuSettingsDLTestRanges.Index = 0;
			this.menuSettingsDLTestRanges.Text = "&Download Test Ranges";
			this.menuSettingsDLTestRanges.Click += new System.EventHandler(this.menuSettingsDLTestRanges_Click);
			// 
			// menuHelp
			// 
			this.menuHelp.Index = 2;
			this.menuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																									 this.menuHelpOnlineSupport,
																									 this.menuHelpAbout});
			this.menuHelp.Text = "&Help";
			// 
			// menuHelpOnlineSupport
			// 
			this.menuHelpOnlineSupport.Index = 0;
			this.menuHelpOnlineSupport.Text = "&Online Support";
			this.menuHelpOnlineSupport.Click += new System.EventHandler(this.menuHelpOnlineSupport_Click);
			// 
			// menuHelpAbout
			// 
			this.menuHelpAbout.Index = 1;
			this.menuHelpAbout.Text = "About";
			this.menuHelpAbout.Click += new System.EventHandler(this.menuHelpAbout_Click);
			// 
			// panelTop
			// 
			this.panelTop.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelTop.Controls.Add(this.cmdLoadBlockedIPs);
			this.panelTop.Controls.Add(this.cmdFindHits);
			this.panelTop.Controls.Add(this.cboPatterns);
			this.panelTop.Controls.Add(this.txtLogName);
			this.panelTop.Controls.Add(this.label2);
			this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelTop.Location = new System.Drawing.Point(0, 0);
			this.panelTop.Name = "panelTop";
			this.panelTop.Size = new System.Drawing.Size(632, 100);
			this.panelTop.TabIndex = 19;
			// 
			// cmdLoadBlockedIPs
			// 
			this.cmdLoadBlockedIPs.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.cmdLoadBlockedIPs.Location = new System.Drawing.Point(492, 20);
			this.cmdLoadBlockedIPs.Name = "cmdLoadBlockedIPs";
			this.cmdLoadBlockedIPs.Size = new System.Drawing.Size(128, 24);
			this.cmdLoadBlockedIPs.TabIndex = 19;
			this.cmdLoadBlockedIPs.Text = "Load &Blocked IPs";
			this.cmdLoadBlockedIPs.Click += new System.EventHandler(this.cmdLoadBlockedIPs_Click);
			// 
			// cmdFindHits
			// 
			this.cmdFindHits.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.cmdFindHits.Location = new System.Drawing.Point(492, 52);
			this.cmdFindHits.Name = "cmdFindHits";
			this.cmdFindHits.Size = new System.Drawing.Size(128, 24);
			this.cmdFindHits.TabIndex = 18;
			this.cmdFindHits.Text = "&Find Hits";
			this.cmdFindHits.Click += new System.EventHandler(this.cmdFindHits_Click);
			// 
			// cboPatterns
			// 
			this.cboPatterns.Location = new System.Drawing.Point(248, 54);
			this.cboPatterns.Name = "cboPatterns";
			this.cboPatterns.Size = new System.Drawing.Size(240, 21);
			this.cboPatterns.TabIndex = 17;
			// 
			// txtLogName
			// 
			this.txtLogName.Location = new System.Drawing.Point(8, 22);
			this.txtLogName.Name = "txtLogName";
			this.txtLogName.Size = new System.Drawing.Size(480, 20);
			this.txtLogName.TabIndex = 16;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(152, 62);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(96, 16);
			this.label2.TabIndex = 20;
			this.label2.Text = "Log generated by";
			// 
			// panelBottom
			// 
			this.panelBottom.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelBottom.Controls.Add(this.cmdEmailResults);
			this.panelBottom.Controls.Add(this.cmdClear);
			this.panelBottom.Controls.Add(this.groupBox1);
			this.panelBottom.Controls.Add(this.cmdExport);
			this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelBottom.Location = new System.Drawing.Point(0, 314);
			this.panelBottom.Name = "panelBottom";
			this.panelBottom.Size = new System.Drawing.Size(632, 100);
			this.panelBottom.TabIndex = 20;
			// 
			// cmdEmailResults
			// 
			this.cmdEmailResults.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.cmdEmailResults.Location = new System.Drawing.Point(480, 60);
			this.cmdEmailResults.Name = "cmdEmailResults";
			this.cmdEmailResults.Size = new System.Drawing.Size(128, 24);
			this.cmdEmailResults.TabIndex = 21;
			this.cmdEmailResults.Text = "E&mail Results";
			this.cmdEmailResults.Click += new System.EventHandler(this.cmdEmailResults_Click);
			// 
			// cmdClear
			// 
			this.cmdClear.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.cmdClear.Location = new System.Drawing.Point(480, 12);
			this.cmdClear.Name = "cmdClear";
			this.cmdClear.Size = new System.Drawing.Size(128, 24);
			this.cmdClear.TabIndex = 20;
			this.cmdClear.Text = "&Clear Results";
			this.cmdClear.Click += new System.EventHandler(this.cmdClear_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.cmdApply);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.cboContent);
			this.groupBox1.Controls.Add(this.chkBadData);
			this.groupBox1.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.groupBox1.Location = new System.Drawing.Point(5, 14);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(470, 62);
			this.groupBox1.TabIndex = 19;
			this.groupBox1.TabStop = false;
			this.groupBox1.Enter += new System.EventHandler(this.groupBox1_Enter);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(3, 7);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(110, 15);
			this.label3.TabIndex = 22;
			this.label3.Text = "Please Fill This Out:";
			this.label3.Click += new System.EventHandler(this.label3_Click);
			// 
			// cmdApply
			// 
			this.cmdApply.Location = new System.Drawing.Point(360, 23);
			this.cmdApply.Name = "cmdApply";
			this.cmdApply.Size = new System.Drawing.Size(104, 23);
			this.cmdApply.TabIndex = 14;
			this.cmdApply.Text = "&Apply";
			this.cmdApply.Click += new System.EventHandler(this.cmdSubmit_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(35, 27);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(37, 15);
			this.label1.TabIndex = 13;
			this.label1.Text = "Client:";
			// 
			// cboContent
			// 
			this.cboContent.Location = new System.Drawing.Point(72, 24);
			this.cboContent.Name = "cboContent";
			this.cboContent.Size = new System.Drawing.Size(160, 21);
			this.cboContent.TabIndex = 11;
			this.cboContent.SelectedIndexChanged += new System.EventHandler(this.cboContent_SelectedIndexChanged);
			// 
			// chkBadData
			// 
			this.chkBadData.Location = new System.Drawing.Point(239, 26);
			this.chkBadData.Name = "chkBadData";
			this.chkBadData.Size = new System.Drawing.Size(120, 16);
			this.chkBadData.TabIndex = 12;
			this.chkBadData.Text = "IP Sent Bad Data?";
			// 
			// cmdExport
			// 
			this.cmdExport.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.cmdExport.Location = new System.Drawing.Point(480, 36);
			this.cmdExport.Name = "cmdExport";
			this.cmdExport.Size = new System.Drawing.Size(128, 24);
			this.cmdExport.TabIndex = 18;
			this.cmdExport.Text = "&Export Results";
			this.cmdExport.Click += new System.EventHandler(this.cmdExport_Click);
			// 
			// FrmMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(632, 430);
			this.Controls.Add(this.lvDetails);
			this.Controls.Add(this.panelBottom);
			this.Controls.Add(this.panelTop);
			this.Controls.Add(this.sbStatus);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.MinimumSize = new System.Drawing.Size(640, 480);
			this.Name = "FrmMain";
			this.Text = "IPHits (v1.20)";
			this.Load += new System.EventHandler(this.FrmMain_Load);
			((System.ComponentModel.ISupportInitialize)(this.sbpStatus)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpProgress)).EndInit();
			this.panelTop.ResumeLayout(false);
			this.panelTop.PerformLayout();
			this.panelBottom.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() {
			Application.EnableVisualStyles();
			Application.Run(new FrmMain());
		}

		private void LoadXMLSettings() {
			string XMLSettings = Application.StartupPath + @"\IPHits.xml";

			char[] delimiters = new char[] {','};

			if (File.Exists(XMLSettings) == false) {
				MessageBox.Show(this, "XML File not found.", "Error");
				return;
			}

			// Elements are read in strict document order: settings, iprangesurl, logpatterns, then
			// categories. Any deviation throws, and the catch drops the rest of the settings
			// and shows the error.
			try {
				XmlTextReader tr = new XmlTextReader(XMLSettings);
				// Stops the reader from resolving external resources such as DTDs referenced by
				// the settings file.
				tr.XmlResolver = null;
				tr.ReadStartElement("settings");
				iprangesurl = tr.ReadElementString("iprangesurl");
				tr.ReadStartElement("logpatterns");

				while (tr.IsStartElement("pattern")) {
					Pattern p = new Pattern();
					tr.ReadStartElement("pattern");

					p.Name = tr.ReadElementString("name");
					p.Raw = tr.ReadElementString("raw");

					// The comma-separated parameter names map to their 1-based positions, which
					// cmdFindHits_Click uses as regex group numbers; for example "ip,date" gives
					// ip=1 and date=2.
					string parms = tr.ReadElementString("parameters");
					string[] parm = parms.Split(delimiters);

					int counter = 1;
					foreach (string item in parm) {
						p.Parameters.Add(item, counter);
						counter++;
					}

					p.Regex = tr.ReadElementString("regex");

					// SortedList.Add throws on a duplicate pattern name, which ends loading
					// through the catch below.
					Patterns.Add(p.Name, p);
					tr.ReadEndElement();
				}

				tr.ReadEndElement();

				// Filling the combo from the sorted enumeration keeps combo index i equal to
				// Patterns.GetByIndex(i), which cmdFindHits_Click relies on.
				IDictionaryEnumerator eDic = Patterns.GetEnumerator();
				Pattern pd;

				while (eDic.MoveNext()) {
					pd = (Pattern)(eDic.Value);
					cboPatterns.Items.Add(pd.Name);
				}

				tr.ReadStartElement("categories");
				
				while (tr.IsStartElement("category")) {
					cboContent.Items.Add(tr.ReadElementString("category"));
				}

				// Closes categories and then the outer settings element.
				tr.ReadEndElement();
				tr.ReadEndElement();
				tr.Close();
			}
			catch (Exception ex) {
				MessageBox.Show(this, ex.Message, "Error");
				return;
			}
		}

		public bool IsAddressInRange(byte[] ip, byte[] lo, byte[] hi) {
			for (int i = 0; i < ip.Length; i++) {
				if (ip[i] < lo[i]) {
					return false;
				}
				else if (ip[i] > lo[i]) {
					break;
				}
			}

			for (int i = 0; i < ip.Length; i++) {
				if (ip[i] > hi[i]) {
					return false;
				}
				else if (ip[i] < hi[i]) {
					break;
				}
			}

			return true;
		}

		/// <summary>
		/// IPAddress.Parse throws FormatException on text that is not an address; inside
		/// cmdFindHits_Click that ends the scan in its catch.
		/// </summary>
		private byte[] GetBytes(string ip) {
			return IPAddress.Parse(ip).GetAddressBytes();
		}

		private void LoadTestRanges() {
			string IPRangeFileName = Application.StartupPath + @"\rangetest.txt";

			if ((File.Exists(IPRangeFileName)) == false) {
				MessageBox.Show(null, "Unable to find rangetest.txt in Application folder", "Error");
				return;
			}

			// The list is cleared before reading, so a read failure partway through leaves only
			// the ranges read so far, and shows the error.
			IPRanges.Clear();

			try {
				FileStream fs = File.Open(IPRangeFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				StreamReader srIPRanges = new StreamReader(fs, Encoding.ASCII);

				string rangebuff = "";
				Match r_matches;
				string rrPattern = @"(.*):(\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b)-(\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b)";
				int IPRanges_counter = 0;

			
				while ((rangebuff = srIPRanges.ReadLine()) != null) {
					r_matches = Regex.Match(rangebuff, rrPattern);
					if (r_matches.Success == true) {
						IPRanges.Add(new IPRange(r_matches.Groups[1].Value, r_matches.Groups[2].Value, r_matches.Groups[3].Value));
						IPRanges_counter++;
					}
				}
				srIPRanges.Close();

				// The count covers only lines that matched the range format.
				sbpStatus.Text = IPRanges_counter.ToString() + " IP Ranges Loaded.";
			}
			catch (Exception ex) {
				MessageBox.Show(null, ex.Message, "Error");
			}
		}

		/// <summary>
		/// Each loader reports its own errors, so the form still opens if either file is missing or
		/// bad.
		/// </summary>
		private void FrmMain_Load(object sender, System.EventArgs e) {
			LoadXMLSettings();
			LoadTestRanges();
			
		}

		/// <summary>
		/// Only records the path; the file is opened when Find Hits runs.
		/// </summary>
		private void cmdLoadBlockedIPs_Click(object sender, System.EventArgs e) {
			OpenFileDialog fd = new OpenFileDialog();

			fd.Filter = "Log Files (*.*) | *.*";

			if (fd.ShowDialog() == DialogResult.OK) {
				txtLogName.Text = fd.FileName;
			}
		}

		/// <summary>
		/// ListView.Clear removes the columns as well as the items, so the columns have to be added
		/// again before rows are rebuilt. Hashtable order is not defined, so row order can vary
		/// between refreshes.
		/// </summary>
		private void RefreshListView() {
			lvDetails.Clear();

			lvDetails.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {colIP, colIPRangeStart, colIPRangeEnd, colNumHits, colSentBadData, colContent, colComment, colTime});
			IDictionaryEnumerator e = FoundIPs.GetEnumerator();

			while (e.MoveNext()) {
				Results r = (Results)(e.Value);
				ListViewItem item = lvDetails.Items.Add(r.ip);
				item.SubItems.Add(r.ipStart);
				item.SubItems.Add(r.ipEnd);

				if (r.raw == "") {
					item.SubItems.Add(r.hits.ToString());
					item.SubItems.Add(r.badData);
					item.SubItems.Add(r.content);
				}
				else {
					// Raw entries show "raw" in the hits, bad data and client columns.
					item.SubItems.Add("raw");
					item.SubItems.Add("raw");
					item.SubItems.Add("raw");
				}
				item.SubItems.Add(r.comment);
				item.SubItems.Add(r.date);
			}
		}

		/// <summary>
		/// For each line the chosen regex must match, then the ranges are tried in list order and
		/// the first one containing the IP takes the hit, so with overlapping ranges the earlier
		/// one wins. FoundIPs is not cleared first, so a second run adds to the counts already
		/// shown.
		/// </summary>
		private void cmdFindHits_Click(object sender, System.EventArgs e) {
			try {
				sbpStatus.Text = "Parsing log...";

				// check if log is selected
				if (txtLogName.Text == "" || cboPatterns.Text == "") {
					MessageBox.Show(this, "Missing Blocked IP Log file name, IP Ranges file name, and/or Patterns combo box entry.");
					return;
				}

				FileStream fs = File.Open(txtLogName.Text, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				StreamReader sr = new StreamReader(fs, Encoding.ASCII);

				String buff = "";
				int hits = 0;
				Match matches;

				// If the combo text was typed rather than picked, SelectedIndex is -1 and
				// GetByIndex throws, which ends in the catch.
				Pattern p = (Pattern)(Patterns.GetByIndex(cboPatterns.SelectedIndex));

				while ((buff = sr.ReadLine()) != null) {
					matches = Regex.Match(buff, p.Regex);

					if (matches.Success == true) {
						foreach (IPRange ip in IPRanges) {
							// The pattern's parameters must include "ip" and "date"; their
							// positions select the capture groups.
							int ii = Convert.ToInt32(p.Parameters["ip"].ToString(), 10);
							int id = Convert.ToInt32(p.Parameters["date"].ToString(), 10);
							string mip = matches.Groups[ii].ToString();

							if (IsAddressInRange(GetBytes(mip), ip.IPStartBytes, ip.IPEndBytes) == true) {
								// Shows the count before this hit is added.
								sbpStatus.Text = hits.ToString() + " hits found.";
								// In raw mode every matching line gets its own entry keyed by the
								// integer entry count, which earlier runs' entries do not reuse. Those
								// keys are never IP strings, so cmdSubmit_Click's lookup by i.Text
								// returns null for these rows.
								if (p.Raw == "true") {
									Results rs = new Results();

									rs.ip = mip;
									rs.ipStart = ip.IPStart;
									rs.ipEnd = ip.IPEnd;
									rs.hits = 1;
									rs.badData = "false";
									rs.comment = ip.Comment;
									rs.date = matches.Groups[id].ToString();
									rs.raw = buff;

									FoundIPs.Add(FoundIPs.Count, rs);

									RefreshListView();
								}
								else if (!FoundIPs.Contains(mip)) {
									Results r = new Results();

									r.ip = mip;
									r.ipStart = ip.IPStart;
									r.ipEnd = ip.IPEnd;
									r.hits = 1;
									r.badData = "false";
									r.comment = ip.Comment;
									r.date = matches.Groups[id].ToString();

									FoundIPs.Add(mip, r);

									RefreshListView();
								}
								else {
									((Results)(FoundIPs[mip])).hits++;
									RefreshListView();
								}

								// Counts matched lines, not distinct IPs; break stops checking
								// further ranges for this line.
								hits++;
								break;
								
							}
						}
					}
				}
				// Closing the reader also closes the underlying FileStream.
				sr.Close();
				sbpStatus.Text = hits.ToString() + " hits found. Done.";
			}
			catch (Exception ex) {
				sbpStatus.Text = "Parsing log failed.";
				MessageBox.Show(this, ex.Message, "Error");
			}
		}

		/// <summary>
		/// Wired to the Apply button. Sets the chosen client and bad-data flag on the Results
		/// behind each selected row, found by the row's IP text, then redraws from FoundIPs.
		/// </summary>
		private void cmdSubmit_Click(object sender, System.EventArgs e) {
			Results r;

				foreach (ListViewItem i in lvDetails.SelectedItems) {
					r = (Results)(FoundIPs[i.Text]);
					if (r != null) {
						r.content = cboContent.Text;
						if (chkBadData.Checked) {
							r.badData = "true";
						}
						else {
							r.badData = "false";
						}
					}
				}

			RefreshListView();
		}

		private void cmdExport_Click(object sender, System.EventArgs e) {
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
		  sfd.FilterIndex = 1 ;
		  sfd.RestoreDirectory = true ;

			string filename = "";

			if (sfd.ShowDialog() == DialogResult.OK) {
				filename = sfd.FileName;
			}
			else {
				return;
			}

			// FileMode.Create overwrites an existing file with the same name.
			FileStream fsO;
			fsO = new FileStream(filename, FileMode.Create, FileAccess.Write);
			StreamWriter sw = new StreamWriter(fsO);

			IDictionaryEnumerator en = FoundIPs.GetEnumerator();

			while (en.MoveNext()) {
				Results r = (Results)(en.Value);
				
				// Writes one comma-separated line per entry in the list-view column order; raw
				// entries write the original log line.
				if (r.raw == "") {
					sw.Write(r.ip + "," + r.ipStart + "," + r.ipEnd + "," + r.hits + "," + r.badData + "," + r.content + "," + r.comment + "," + r.date + System.Environment.NewLine);
				}
				else {
					sw.Write(r.raw + System.Environment.NewLine);
				}
			}

			sw.Close();
			fsO.Close();

			// Opens the written file with the program associated with its extension.
			Process.Start(filename);
		
		}

		private void cmdClear_Click(object sender, System.EventArgs e) {
			FoundIPs.Clear();
			RefreshListView();
		}

		private void menuSettingsDLTestRanges_Click(object sender, System.EventArgs e) {
			sbpStatus.Text = "Downloading current test ranges...";
			// Lets the status bar repaint before the blocking download starts.
			Application.DoEvents();

			try {

				HttpWebRequest ipRangesRequest = (HttpWebRequest)WebRequest.Create(iprangesurl);
				HttpWebResponse ipRangesResponse = (HttpWebResponse)ipRangesRequest.GetResponse();

				Stream ipRangesStream = ipRangesResponse.GetResponseStream();
				StreamReader ipRangesReader = new StreamReader(ipRangesStream);

				string ipRangesString = ipRangesReader.ReadToEnd();

				ipRangesResponse.Close();

				string FileNameRangeTest = Application.StartupPath + @"\rangetest.txt";
			
				// Overwrites rangetest.txt with the downloaded text, then LoadTestRanges reparses
				// it into IPRanges.
				FileStream fsRange = new FileStream(FileNameRangeTest, FileMode.Create, FileAccess.Write);
				StreamWriter swRange = new StreamWriter(fsRange);

				swRange.Write(ipRangesString);
				swRange.Close();
				fsRange.Close();
				LoadTestRanges();
			}
			catch (Exception ex) {
				sbpStatus.Text = "Downloading test ranges failed.";
				MessageBox.Show(this, ex.Message, "Error");
			}
		}

		/// <summary>
		/// Builds the same text as the export, passes it to the modal EmailResults dialog and uses
		/// the pattern name as the subject.
		/// </summary>
		private void cmdEmailResults_Click(object sender, System.EventArgs e) {
			EmailResults er = new EmailResults();
			string r = "";

			IDictionaryEnumerator en = FoundIPs.GetEnumerator();

			while (en.MoveNext()) {
				Results result = (Results)(en.Value);
				if (result.raw == "") {
					r += result.ip + "," + result.ipStart + "," + result.ipEnd + "," + result.hits + "," + result.badData + "," + result.content + "," + result.comment + "," + result.date;
					r += System.Environment.NewLine;
				}
				else {
					r += result.raw + System.Environment.NewLine;
				}
			}

			er.results = r;
			er.subject = cboPatterns.Text;
			er.ShowDialog();
		}

		private void menuFileExit_Click(object sender, System.EventArgs e) {
			Close();
		}

		private void cmdApply_Click(object sender, System.EventArgs e) {
		}

		/// <summary>
		/// Opens the support page through the shell's default handler. A Win32Exception is shown
		/// only when its ErrorCode equals the value tested; other codes of that type are ignored
		/// without notice.
		/// </summary>
		private void menuHelpOnlineSupport_Click(object sender, System.EventArgs e) {
			string strURL = "http://www.support-site.example/onlinehelp/iphits.htm";
			try {
				Process.Start(strURL);
			} catch (System.ComponentModel.Win32Exception noBrowser) {
				if (noBrowser.ErrorCode == -2147467259)
					MessageBox.Show(noBrowser.Message);
			} catch (System.Exception other) {
				MessageBox.Show(other.Message);
			}
		}

		private void menuHelpAbout_Click(object sender, System.EventArgs e) {
			aboutiphits about = new aboutiphits();
			about.ShowDialog();
		}

		private void cboContent_SelectedIndexChanged(object sender, System.EventArgs e) {
		
		}

		private void groupBox1_Enter(object sender, System.EventArgs e) {
		
		}

		private void label3_Click(object sender, System.EventArgs e) {
		
		}
	}
}
