/*
 * Runs xUnit tests against the live main window, reaching its private controls by reflection and
 * clicking them as a user would. Before and after each test the shipped range list is copied into
 * the startup folder, so every test starts from the same ranges. A timer that fires inside each
 * modal dialog's message loop lets helpers read message boxes, type into file dialogs and fill the
 * mail dialog. Result rows are compared as sorted, pipe-joined cell texts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace IPHits.Tests {
	// Drives the real main window as Main builds it, with the IPHits.xml that ships beside it.
	public class FrmMainTests : IDisposable {
		/// <summary>
		/// The form reads its settings file and range list from this folder.
		/// </summary>
		static readonly string Dir = Application.StartupPath;
		static readonly string Ranges = Path.Combine(Dir, "rangetest.txt");
		/// <summary>
		/// Four levels above the startup folder is the tree that holds src and stubs.
		/// </summary>
		static readonly string Source = Path.Combine(Dir, "..", "..", "..", "..");
		/// <summary>
		/// Read once, when the class is first used; each test writes it back so one test's edits do
		/// not reach the next.
		/// </summary>
		static readonly string Shipped = File.ReadAllText(Path.Combine(Source, "src", "rangetest.txt"));
		const string MailDir = "/tmp/iphits-mail/new";

		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own form.
		/// </summary>
		readonly FrmMain form = new FrmMain();

		public FrmMainTests() {
			File.WriteAllText(Ranges, Shipped);
		}

		public void Dispose() {
			form.Dispose();
			File.WriteAllText(Ranges, Shipped);
		}

		/// <summary>
		/// If no field has this name, GetField returns null and the call throws
		/// NullReferenceException.
		/// </summary>
		static T Field<T>(object o, string name) {
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		/// <summary>
		/// MenuItem and Button each have their own PerformClick, so the control is cast to
		/// whichever it is; any other type throws InvalidCastException.
		/// </summary>
		void Click(string name) {
			object control = Field<object>(form, name);
			if (control is MenuItem) {
				((MenuItem)control).PerformClick();
			}
			else {
				((Button)control).PerformClick();
			}
		}

		string Status() {
			return Field<StatusBarPanel>(form, "sbpStatus").Text;
		}

		// Runs open, which shows modal dialogs, and hands each new one to act from inside its loop.
		static void WhileModal(Action open, Action<Form> act) {
			// Forms already open before the call are never handed to act.
			List<Form> seen = Application.OpenForms.Cast<Form>().ToList();
			Timer timer = new Timer();
			// Ticks are delivered by the modal dialog's own message loop, so they fire while open
			// is still blocked.
			timer.Interval = 100;
			timer.Tick += delegate {
				foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !seen.Contains(f)).ToList()) {
					seen.Add(dialog);
					// The timer stops during act, so a nested WhileModal (Messages inside the mail
					// dialog) can handle its own boxes without this tick running again.
					timer.Stop();
					act(dialog);
					timer.Start();
				}
			};
			timer.Start();
			try {
				open();
			}
			finally {
				// Disposing stops the timer, so no tick outlives open.
				timer.Dispose();
			}
		}

		// The texts of the message boxes that open shows, each closed in turn.
		static List<string> Messages(Action open) {
			List<string> texts = new List<string>();
			WhileModal(open, box => {
				// Reads the message box form's private text field by name.
				texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
				box.Close();
			});
			return texts;
		}

		// Types path into the open or save dialog that open shows and accepts it.
		static void ChooseFile(Action open, string path) {
			WhileModal(open, dialog => {
				// The file name box is taken to be the first combo box of exactly that type that a
				// user can type into.
				dialog.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle != ComboBoxStyle.DropDownList).Text = path;
				dialog.Controls.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
			});
		}

		static string Web(string ip, string date) {
			return ip + " - - [" + date + "] \"GET / HTTP/1.1\" 200 512";
		}

		static string Firewall(string time, string ip) {
			return "Dec 10 " + time + " gw kernel: IN=eth0 OUT= SRC=" + ip + " DST=10.0.0.1 PROTO=TCP DPT=22";
		}

		/// <summary>
		/// Each call overwrites test.log, points the form at it, picks the pattern by its display
		/// name and clicks Find Hits.
		/// </summary>
		void FindHits(string pattern, params string[] lines) {
			string log = Path.Combine(Dir, "test.log");
			File.WriteAllLines(log, lines);
			Field<TextBox>(form, "txtLogName").Text = log;
			Field<ComboBox>(form, "cboPatterns").SelectedItem = pattern;
			Click("cmdFindHits");
		}

		string[] Rows() {
			ListView list = Field<ListView>(form, "lvDetails");
			// Sorted, so the order in which the form lists rows does not affect comparisons.
			return list.Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).OrderBy(r => r).ToArray();
		}

		[Fact]
		public void Start_lists_patterns_categories_and_the_ranges_that_parse() {
			// The heading line yields no range, so these three lines give "2 IP Ranges Loaded."
			File.WriteAllLines(Ranges, new[] { "a heading line", "Local:10.0.0.0-10.255.255.255", "Docs:192.0.2.0-192.0.2.255" });
			form.Show();

			Assert.NotNull(form.Icon);
			Assert.Equal(new[] { "Apache access log", "iptables firewall log" }, Field<ComboBox>(form, "cboPatterns").Items.Cast<string>());
			Assert.Contains("Scanner", Field<ComboBox>(form, "cboContent").Items.Cast<string>());
			Assert.Equal("2 IP Ranges Loaded.", Status());
		}

		[Fact]
		public void Start_without_its_files_shows_the_codes_messages() {
			string settings = Path.Combine(Dir, "IPHits.xml");
			// Renamed rather than deleted, so the finally block can put it back for later tests.
			File.Move(settings, settings + ".away");
			File.Delete(Ranges);
			try {
				// Both messages appear in this order, so a missing settings file does not stop the
				// attempt to load ranges.
				Assert.Equal(new[] { "XML File not found.", "Unable to find rangetest.txt in Application folder" }, Messages(form.Show));
			}
			finally {
				File.Move(settings + ".away", settings);
			}
			Assert.Empty(Field<ComboBox>(form, "cboPatterns").Items);
		}

		[Fact]
		public void Load_blocked_ips_puts_the_chosen_file_in_the_log_box() {
			string log = Path.Combine(Dir, "blocked.log");
			File.WriteAllText(log, "");
			form.Show();

			ChooseFile(() => Click("cmdLoadBlockedIPs"), log);

			Assert.Equal(log, Field<TextBox>(form, "txtLogName").Text);
		}

		[Fact]
		public void Find_hits_tallies_each_ip_in_a_range_and_asks_for_a_log() {
			form.Show();
			Assert.Equal(new[] { "Missing Blocked IP Log file name, IP Ranges file name, and/or Patterns combo box entry." }, Messages(() => Click("cmdFindHits")));

			FindHits("Apache access log", Web("192.0.2.10", "10/Dec/2026:10:00:00 +0000"), Web("10.1.1.1", "10/Dec/2026:10:00:01 +0000"), Web("192.0.2.10", "10/Dec/2026:10:00:02 +0000"), "not a log line");

			Assert.Equal(new[] { "192.0.2.10|192.0.2.0|192.0.2.255|2|false||TEST-NET-1 (RFC 5737)|10/Dec/2026:10:00:00 +0000" }, Rows());
			Assert.Equal("2 hits found. Done.", Status());

			Field<TextBox>(form, "txtLogName").Text = Path.Combine(Dir, "missing.log");
			// A log that does not exist gives one message and a failed status.
			Assert.Single(Messages(() => Click("cmdFindHits")));
			Assert.Equal("Parsing log failed.", Status());
		}

		[Fact]
		public void Find_hits_in_raw_mode_lists_every_matching_line() {
			form.Show();
			FindHits("iptables firewall log", Firewall("10:00:00", "198.51.100.7"));
			FindHits("iptables firewall log", Firewall("10:00:05", "8.8.8.8"), Firewall("10:00:09", "198.51.100.7"));

			Assert.Equal(new[] {
				"198.51.100.7|198.51.100.0|198.51.100.255|raw|raw|raw|TEST-NET-2 (RFC 5737)|Dec 10 10:00:00",
				"198.51.100.7|198.51.100.0|198.51.100.255|raw|raw|raw|TEST-NET-2 (RFC 5737)|Dec 10 10:00:09" }, Rows());
		}

		[Fact]
		public void Apply_labels_the_selected_rows_only() {
			form.Show();
			FindHits("Apache access log", Web("192.0.2.10", "d1"), Web("203.0.113.255", "d2"));
			Field<ListView>(form, "lvDetails").Items.Cast<ListViewItem>().First(i => i.Text == "192.0.2.10").Selected = true;
			Field<ComboBox>(form, "cboContent").SelectedItem = "Scanner";
			Field<CheckBox>(form, "chkBadData").Checked = true;

			Click("cmdApply");

			Assert.Equal(new[] {
				"192.0.2.10|192.0.2.0|192.0.2.255|1|true|Scanner|TEST-NET-1 (RFC 5737)|d1",
				"203.0.113.255|203.0.113.0|203.0.113.255|1|false||TEST-NET-3 (RFC 5737)|d2" }, Rows());
		}

		[Fact]
		public void Export_writes_tallied_entries_as_fields_and_raw_entries_as_the_line() {
			string output = Path.Combine(Dir, "export.txt");
			File.Delete(output);
			form.Show();
			FindHits("Apache access log", Web("192.0.2.10", "d1"));
			FindHits("iptables firewall log", Firewall("10:00:00", "198.51.100.7"));

			// Mono has no shell opener, so the Process.Start that follows the export throws.
			Assert.Throws<Win32Exception>(() => ChooseFile(() => Click("cmdExport"), output));

			// Tallied entries are written as comma-joined columns, and raw entries as their
			// original log line.
			Assert.Equal(new[] { "192.0.2.10,192.0.2.0,192.0.2.255,1,false,,TEST-NET-1 (RFC 5737),d1", Firewall("10:00:00", "198.51.100.7") }, File.ReadAllLines(output).OrderBy(l => l));
		}

		[Fact]
		public void Clear_about_and_exit() {
			form.Show();
			FindHits("Apache access log", Web("192.0.2.10", "d1"));
			Click("cmdClear");
			Assert.Empty(Rows());

			string about = null;
			WhileModal(() => Click("menuHelpAbout"), dialog => {
				about = dialog.Controls.OfType<Label>().Single().Text;
				dialog.AcceptButton.PerformClick();
			});
			// The About label must match the main window's title.
			Assert.Equal(form.Text, about);

			Click("menuFileExit");
			Assert.True(form.IsDisposed);
		}

		[Fact]
		public void Address_in_range_includes_both_ends_and_nothing_past_them() {
			byte[] lo = { 10, 0, 0, 5 };
			byte[] hi = { 10, 1, 0, 3 };

			Assert.True(form.IsAddressInRange(new byte[] { 10, 0, 0, 5 }, lo, hi));
			Assert.True(form.IsAddressInRange(new byte[] { 10, 1, 0, 3 }, lo, hi));
			Assert.True(form.IsAddressInRange(new byte[] { 10, 0, 255, 0 }, lo, hi));
			Assert.False(form.IsAddressInRange(new byte[] { 10, 0, 0, 4 }, lo, hi));
			Assert.False(form.IsAddressInRange(new byte[] { 10, 1, 0, 4 }, lo, hi));
			Assert.False(form.IsAddressInRange(new byte[] { 9, 255, 255, 255 }, lo, hi));
		}

		[Fact]
		public void Download_test_ranges_replaces_and_reloads_the_list_unless_the_server_is_down() {
			string served = File.ReadAllText(Path.Combine(Source, "stubs", "rangetest.txt"));
			form.Show();

			// The default download returns the stubs copy, which replaces the file and reloads
			// four ranges.
			Click("menuSettingsDLTestRanges");
			Assert.Equal(served, File.ReadAllText(Ranges));
			Assert.Equal("4 IP Ranges Loaded.", Status());
			FindHits("Apache access log", Web("198.18.0.1", "d1"));
			Assert.Equal(new[] { "198.18.0.1|198.18.0.0|198.19.255.255|1|false||Benchmarking (RFC 2544)|d1" }, Rows());

			File.WriteAllText(Ranges, "Docs:192.0.2.0-192.0.2.255");
			// Nothing answers on port 1, so the download fails: the file keeps its one line and
			// the loaded list keeps its four ranges.
			form.iprangesurl = "http://localhost:1/rangetest.txt";
			Messages(() => Click("menuSettingsDLTestRanges"));
			Assert.Equal("Docs:192.0.2.0-192.0.2.255", File.ReadAllText(Ranges));
			Assert.Equal(4, form.IPRanges.Count);
		}

		[Fact]
		public void Email_results_mails_the_export_text_and_stays_open_on_an_error() {
			form.Show();
			FindHits("iptables firewall log", Firewall("10:00:00", "198.51.100.7"));
			// Taken before sending, so the new mail file can be picked out afterwards.
			string[] before = Directory.GetFiles(MailDir);
			List<string> errors = null;
			bool openAfterError = false;
			bool sent = false;

			WhileModal(() => Click("cmdEmailResults"), dialog => {
				Field<TextBox>(dialog, "txtFrom").Text = "analyst@example.org";
				Field<TextBox>(dialog, "txtServer").Text = "localhost";
				// With the To box empty the first Send fails: one message box appears and the
				// dialog stays visible.
				errors = Messages(Field<Button>(dialog, "cmdSend").PerformClick);
				openAfterError = dialog.Visible;
				Field<TextBox>(dialog, "txtTo").Text = "soc@example.org";
				Field<Button>(dialog, "cmdSend").PerformClick();
				// A successful send sets DialogResult to OK, which ends the modal loop.
				sent = dialog.DialogResult == DialogResult.OK;
			});

			Assert.Single(errors);
			Assert.True(openAfterError);
			Assert.True(sent);
			string mail = File.ReadAllText(Directory.GetFiles(MailDir).Except(before).Single());
			// The subject is the pattern name, and the body is the raw entry's export line.
			Assert.Contains("\nSubject: iptables firewall log\n", mail);
			Assert.EndsWith("\n\n" + Firewall("10:00:00", "198.51.100.7") + "\n", mail);
		}
	}
}
