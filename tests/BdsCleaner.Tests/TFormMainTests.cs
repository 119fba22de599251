/*
 * Runs the main form's jobs through the harness, one test each: drops, the per-user data box,
 * clearing, reset, menu state, reloading options, the about box, exit and a reported exception.
 * Dialogs are answered by an OnDialog timer that is set before the click that opens them, because
 * that click returns only once the dialog closes. One test runs the built program under mono
 * instead.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using Xunit;

namespace BdsCleaner.Tests
{
	/// <summary>
	/// One test a job, each run from the form as the program starts it.
	/// </summary>
	public class TFormMainTests
	{
		/// <summary>
		/// Spaces around a filter are trimmed, so " a.*" works as "a.*". a.dcu fits both *.dcu and
		/// a.*, yet Listed holds it once.
		/// </summary>
		private const string Options = "<TOptions><Filters>*.dcu; a.*;*.pdb</Filters><KnownDirectories>__history</KnownDirectories></TOptions>";

		/// <summary>
		/// b.pas and sub/d.txt fit no filter. __history and deep/__history are known folders, and
		/// each is listed whole.
		/// </summary>
		private static readonly string[] Tree = { "a.dcu", "b.pas", "sub/c.pdb", "sub/d.txt", "__history/e.pas", "deep/__history/f.pas" };

		private static readonly string[] Listed = { "+__history/*.*", "+a.dcu", "+deep/__history/*.*", "+sub/c.pdb" };

		/// <summary>
		/// A project in proj/ whose units are in proj/ and lib/, with an assembly in ref/, and
		/// per-user data folders named after it.
		/// </summary>
		public static string MakeProject(string Name)
		{
			// proj/ is walked with its subfolders. Of lib/, the project test expects u.dcu and
			// __history but not deep/v.dcu, and it expects nothing of ref/, since r.dll is an
			// assembly and not a unit.
			string Folder = TFormHarness.MakeTree("proj/a.dcu", "proj/sub/b.pdb", "lib/u.pas", "lib/u.dcu", "lib/deep/v.dcu", "lib/__history/w.pas", "ref/r.dcu");

			File.WriteAllText(Path.Combine(Folder, "proj", Name + ".bdsproj"),
				"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<BorlandProject><PersonalityInfo/><DelphiDotNet.Personality><FileList>" +
				"<File FileName=\"Main.pas\" ContainerId=\"\" ModuleName=\"Main\"/>" +
				"<File FileName=\"../lib/u.pas\" ContainerId=\"\" ModuleName=\"u\"/>" +
				"<File FileName=\"../ref/r.dll\" ContainerId=\"DelphiDotNetAssemblyCompiler\"/>" +
				"</FileList></DelphiDotNet.Personality></BorlandProject>");
			// Created under the folders that the harness points XDG_DATA_HOME and XDG_CONFIG_HOME
			// at. The config one ends in " 2.0", so it can only be found by prefix.
			Directory.CreateDirectory(Path.Combine(TFormHarness.Root, "data", "Maker", Name));
			Directory.CreateDirectory(Path.Combine(TFormHarness.Root, "config", "Maker", Name + " 2.0"));
			return Folder;
		}

		[Fact]
		public void StartShowsTheStoredOptionsAndSize()
		{
			// With AppDataClear false, CheckAppDataClear is expected to be disabled.
			using (TFormHarness Harness = new TFormHarness("<TOptions><Filters>*.tmp</Filters><AppDataClear>false</AppDataClear></TOptions>",
				"<TApplicationSts><MainFormSize><Width>640</Width><Height>420</Height></MainFormSize></TApplicationSts>"))
			{
				Assert.Equal(new[] { "&File", "&More" }, Harness.Get<MenuStrip>("MenuBar").Items.Cast<ToolStripItem>().Select(Item => Item.Text));
				Assert.True(Harness.Get<MenuStrip>("MenuBar").Visible && Harness.ListFile.Visible && Harness.Get<StatusBar>("StatusBar").Visible);
				Assert.NotNull(Harness.Get<ToolStripMenuItem>("ItemClear").Image);
				Assert.Equal("*.tmp", Harness.Get<TextBox>("TextFilters").Text);
				Assert.False(Harness.Get<CheckBox>("CheckAppDataClear").Enabled);
				Assert.Equal(new Size(640, 420), Harness.Form.Size);
			}
		}

		[Fact]
		public void DroppedFolderListsMatchesAndKnownFolders()
		{
			string Folder = TFormHarness.MakeTree(TFormMainTests.Tree);

			using (TFormHarness Harness = new TFormHarness(TFormMainTests.Options))
			{
				Harness.Drop(Folder);

				Assert.Equal(TFormMainTests.Listed, Harness.Entries(Folder));
			}
		}

		[Fact]
		public void DroppedProjectListsItsFoldersAndUncheckedAppData()
		{
			string Folder = TFormMainTests.MakeProject("Alpha");

			using (TFormHarness Harness = new TFormHarness(TFormMainTests.Options))
			{
				Harness.Drop(Path.Combine(Folder, "proj", "Alpha.bdsproj"));

				// ".." stays unresolved in the paths. Both per-user data folders are marked and
				// left unchecked, and Root is shown as "~".
				Assert.Equal(new[] { "+proj/../lib/__history/*.*", "+proj/../lib/u.dcu", "+proj/a.dcu", "+proj/sub/b.pdb", "~/config/Maker/Alpha 2.0/*.*@", "~/data/Maker/Alpha/*.*@" }, Harness.Entries(Folder));
			}
		}

		[Fact]
		public void AppDataCheckBoxTogglesMarkedEntriesAlone()
		{
			string Folder = TFormMainTests.MakeProject("Beta");

			using (TFormHarness Harness = new TFormHarness(TFormMainTests.Options))
			{
				Harness.Drop(Path.Combine(Folder, "proj", "Beta.bdsproj"));
				Harness.ListFile.Items[0].Checked = false;
				string[] Before = Harness.Entries(Folder);

				// The first click checks only the marked entries, so each "@" entry gains "+" and
				// is sorted again. A second click restores the earlier list, with Items[0] still
				// unchecked.
				TFormHarness.Call(Harness.Get<CheckBox>("CheckAppDataClear"), "OnClick", EventArgs.Empty);
				Assert.Equal(Before.Select(Entry => Entry.EndsWith("@") ? "+" + Entry : Entry).OrderBy(Entry => Entry, StringComparer.Ordinal), Harness.Entries(Folder));

				TFormHarness.Call(Harness.Get<CheckBox>("CheckAppDataClear"), "OnClick", EventArgs.Empty);
				Assert.Equal(Before, Harness.Entries(Folder));
			}
		}

		[Fact]
		public void ClearDeletesCheckedEntriesOnlyOnOK()
		{
			string Folder = TFormHarness.MakeTree(TFormMainTests.Tree);

			using (TFormHarness Harness = new TFormHarness(TFormMainTests.Options))
			{
				Harness.Drop(Folder);
				// Set before the click, since Click blocks in the dialog's modal loop until Answer
				// sets DialogResult.
				Func<string> Seen = TFormHarness.OnDialog("TFormConfirm", Dialog => Dialog.DialogResult = DialogResult.Cancel);
				Harness.Click("ItemClear");

				Assert.Equal("TFormConfirm", Seen());
				Assert.Equal(TFormMainTests.Listed, Harness.Entries(Folder));
				Assert.True(File.Exists(Path.Combine(Folder, "a.dcu")));

				Harness.ListFile.Items.Cast<ListViewItem>().First(Item => Item.Text.EndsWith("c.pdb")).Checked = false;
				Seen = TFormHarness.OnDialog("TFormConfirm", Dialog => Dialog.DialogResult = DialogResult.OK);
				Harness.Click("ItemClear");

				Assert.Equal("TFormConfirm", Seen());
				// Only the unchecked c.pdb stays listed. On disk, a.dcu and __history are gone,
				// and deep is left empty once deep/__history is removed.
				Assert.Equal(new[] { "sub/c.pdb" }, Harness.Entries(Folder));
				Assert.Equal(new[] { "b.pas", "deep", "sub" }, Directory.GetFileSystemEntries(Folder).Select(Path.GetFileName).OrderBy(Name => Name));
				Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(Folder, "deep")));
				Assert.True(File.Exists(Path.Combine(Folder, "sub", "c.pdb")));
			}
		}

		[Fact]
		public void PathWithSlashACleansAndExits()
		{
			string Folder = TFormHarness.MakeTree(TFormMainTests.Tree);
			string Home = TFormHarness.NewFolder();
			// The program gets the folder and /a, and it must clean and close by itself within 60
			// seconds. The XDG folders under Home keep its stored files apart from the harness's.
			ProcessStartInfo Start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BdsCleaner.exe") + "\" \"" + Folder + "\" /a");

			Start.UseShellExecute = false;
			Start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Home, "config");
			Start.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(Home, "data");
			using (Process Program = Process.Start(Start))
				Assert.True(Program.WaitForExit(60000), "the program did not close");

			// Home holds no options, so the defaults apply and remove the same entries as Listed:
			// sub keeps only d.txt.
			Assert.Equal(new[] { "b.pas", "deep", "sub" }, Directory.GetFileSystemEntries(Folder).Select(Path.GetFileName).OrderBy(Name => Name));
			Assert.Equal(new[] { "d.txt" }, Directory.GetFileSystemEntries(Path.Combine(Folder, "sub")).Select(Path.GetFileName));
			Assert.True(Directory.GetFiles(Home, "Options.xml", SearchOption.AllDirectories).Length == 1, "the options were not stored");
		}

		[Fact]
		public void ResetEmptiesTheListAndTheSamePathsListAgain()
		{
			string Folder = TFormHarness.MakeTree(TFormMainTests.Tree);

			using (TFormHarness Harness = new TFormHarness(TFormMainTests.Options))
			{
				Harness.Drop(Folder);
				Harness.Click("ItemReset");
				Assert.Empty(Harness.Entries(Folder));

				// The same folder must list again after Reset.
				Harness.Drop(Folder);
				Assert.Equal(TFormMainTests.Listed, Harness.Entries(Folder));
			}
		}

		[Fact]
		public void FileMenuEnablesResetAndClearOnlyWithEntries()
		{
			using (TFormHarness Harness = new TFormHarness(TFormMainTests.Options))
			{
				ToolStripMenuItem File = Harness.Get<ToolStripMenuItem>("ItemFile");

				// Showing the drop-down raises BeforePopup through the stub menu item. Reset and
				// Clear are then expected to follow whether the list has entries.
				File.ShowDropDown();
				File.HideDropDown();
				Assert.False(Harness.Get<ToolStripMenuItem>("ItemReset").Enabled || Harness.Get<ToolStripMenuItem>("ItemClear").Enabled);

				Harness.Drop(TFormHarness.MakeTree(TFormMainTests.Tree));
				File.ShowDropDown();
				File.HideDropDown();
				Assert.True(Harness.Get<ToolStripMenuItem>("ItemReset").Enabled && Harness.Get<ToolStripMenuItem>("ItemClear").Enabled);
			}
		}

		[Fact]
		public void ReloadOptionsReadsTheFileAgain()
		{
			using (TFormHarness Harness = new TFormHarness(TFormMainTests.Options))
			{
				File.WriteAllText(TFormHarness.OptionsFile, "<TOptions><Filters>*.zz</Filters><AppDataClear>false</AppDataClear></TOptions>");
				Harness.Click("ItemLoadOptions");

				Assert.Equal("*.zz", Harness.Get<TextBox>("TextFilters").Text);
				Assert.False(Harness.Get<CheckBox>("CheckAppDataClear").Enabled);
			}
		}

		[Fact]
		public void AboutShowsTheProductAndVersion()
		{
			using (TFormHarness Harness = new TFormHarness())
			{
				string Text = null;
				Func<string> Seen = TFormHarness.OnDialog("TFormAbout", Dialog =>
				{
					Text = string.Join(" ", Dialog.Controls.Cast<Control>().Select(Control => Control.Text));
					Dialog.DialogResult = DialogResult.OK;
				});
				Harness.Click("ItemAbout");

				Assert.Equal("TFormAbout", Seen());
				Assert.Contains("BdsCleaner" + Environment.NewLine + "Version 1.0.0", Text);
			}
		}

		[Fact]
		public void ExitStoresFiltersAndSizeForTheNextStart()
		{
			using (TFormHarness Harness = new TFormHarness())
			{
				Harness.Get<TextBox>("TextFilters").Text = "*.keep";
				Harness.Form.Size = new Size(600, 450);
				Harness.Click("ItemExit");
				Assert.True(Harness.Form.IsDisposed);
			}

			// No file is written, so the new form starts on what the exit above stored.
			using (TFormHarness Harness = new TFormHarness(new Main.TFormMain()))
			{
				Assert.Equal("*.keep", Harness.Get<TextBox>("TextFilters").Text);
				Assert.Equal(new Size(600, 450), Harness.Form.Size);
			}
		}

		[Fact]
		public void ExceptionFromAHandlerIsReportedAndTheProgramGoesOn()
		{
			using (TFormHarness Harness = new TFormHarness())
			{
				string Text = null;
				bool Thrown = false;
				// Throws on the first paint only, so the repaint after the box closes reports
				// nothing.
				Harness.Form.Paint += delegate
				{
					if (!Thrown)
					{
						Thrown = true;
						throw new InvalidOperationException("painted badly");
					}
				};
				Func<string> Seen = TFormHarness.OnDialog("MessageBoxForm", Box =>
				{
					Text = (string) Box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Box);
					Box.Close();
				});
				Harness.Form.Invalidate();
				// Invalidate only queues a paint, so DoEvents pumps messages until the box shows
				// or 20 seconds pass.
				for (DateTime Until = DateTime.Now.AddSeconds(20); Seen() == null && DateTime.Now < Until; )
					Application.DoEvents();

				Assert.StartsWith("System.InvalidOperationException: painted badly", Text);
				Assert.Contains("ExceptionFromAHandlerIsReportedAndTheProgramGoesOn", Text);
				Assert.False(Harness.Form.IsDisposed);
				Harness.Drop(TFormHarness.MakeTree(TFormMainTests.Tree));
				// The default options list 4 entries of Tree: a.dcu, sub/c.pdb and both __history
				// folders.
				Assert.Equal(4, Harness.ListFile.Items.Count);
			}
		}
	}
}
