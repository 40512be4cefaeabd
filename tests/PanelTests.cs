/*
 * Builds NSOptions, NSMessageBox and NSHelp panels on a started host form and works them through
 * their soft-key menus. ShowOptions follows the host's order: add, subscribe, build from XML,
 * show, then hand the options menu to the form. The closed field holds ChangesDone and stays null
 * until OptionsClosed fires, so a save, a cancel and no close can be told apart.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZalviMex;

public class PanelTests
{
	/// <summary>
	/// The first page holds a language list, a sound check box, a volume list that depends on it,
	/// and a number field whose default of 150 lies in its 1 to 200 range. The second page holds
	/// one date, written as yyyyMMdd.
	/// </summary>
	const string Pages = @"<options>
	<page name='page_general'>
		<item><type>language</type></item>
		<item><type>checkbox</type><name>sound</name><default_value>false</default_value></item>
		<item><type>staticlist</type><name>volume</name><default_value>loud</default_value><dependent_on>sound</dependent_on>
			<appendix><listitem>quiet</listitem><listitem>loud</listitem></appendix></item>
		<item><type>numericupdown</type><name>level</name><default_value>150</default_value>
			<appendix><minvalue>1</minvalue><maxvalue>200</maxvalue></appendix></item>
	</page>
	<page name='page_dates'>
		<item><type>date</type><name>birthday</name><default_value>20240105</default_value></item>
	</page>
</options>";

	bool? closed;

	NSOptions ShowOptions(Form form, string xml)
	{
		NSOptions options = new NSOptions();
		form.Controls.Add(options);
		options.OptionsClosed += (s, e) => closed = e.ChangesDone;
		options.InitControl(xml);
		options.SetVisible();
		form.Menu = options.OptionsMenu;
		return options;
	}

	/// <summary>
	/// The Enter key's character, as Mono's combo box gets it from the keyboard.
	/// </summary>
	static void PressEnter(ComboBox box)
	{
		object[] args = { Message.Create(box.Handle, 0x0102, (IntPtr)13, IntPtr.Zero) };
		typeof(ComboBox).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, args);
	}

	[Fact]
	public void OptionsPageWritesDefaultsKeepsEditsAcrossPagesAndDoneSavesThem()
	{
		using (Form form = Host.Start()) {
			NSOptions options = ShowOptions(form, Pages);
			// On a first run, InitControl writes each item's default to the settings at once,
			// before any Done.
			Assert.False(NSOptions.getBoolValue("sound"));
			Assert.Equal("loud", NSOptions.getStrValue("volume"));
			Assert.Equal(new DateTime(2024, 1, 5), NSOptions.getDateValue("birthday"));

			CheckBox sound = Host.Find<CheckBox>(options).Single();
			// OnClick is protected, so the tap is made by reflection. MenuItems[1] is the page
			// submenu, where entry 0 is the first page and entry 1 is the dates page.
			Host.Call(sound, "OnClick", EventArgs.Empty);
			MenuItem pages = options.OptionsMenu.MenuItems[1];
			pages.MenuItems[1].PerformClick();
			Assert.Single(Host.Find<DateTimePicker>(options));
			Assert.Empty(Host.Find<CheckBox>(options));
			pages.MenuItems[0].PerformClick();
			// Switching pages swaps the controls, yet coming back shows the edit kept. The setting
			// stays false until Done.
			Assert.True(Host.Find<CheckBox>(options).Single().Checked);
			Assert.False(NSOptions.getBoolValue("sound"));

			// MenuItems[0] is Done, which saves the edit and closes with ChangesDone true.
			options.OptionsMenu.MenuItems[0].PerformClick();
			Assert.True(NSOptions.getBoolValue("sound"));
			Assert.Equal("loud", NSOptions.getStrValue("volume"));
			Assert.True(closed);

			// A rebuild in the same first run writes no defaults over what was saved.
			options.InitControl(Pages);
			Assert.True(NSOptions.getBoolValue("sound"));
		}
	}

	[Fact]
	public void DependentListFollowsItsCheckBoxAndNumberFieldIsBuiltOnPocketPCOnly()
	{
		using (Form form = Host.Start()) {
			NSOptions options = ShowOptions(form, Pages);
			// Index 1 is the volume list, after the language list. It starts disabled because
			// sound is false, and tapping the check box enables it.
			ComboBox volume = Host.Find<ComboBox>(options)[1];
			Assert.False(volume.Enabled);
			Host.Call(Host.Find<CheckBox>(options).Single(), "OnClick", EventArgs.Empty);
			Assert.True(volume.Enabled);
			// Off PocketPC no number field is built and level is never written, so it reads as 0.
			Assert.Empty(Host.Find<NumericUpDown>(options));
			Assert.Equal(0, NSOptions.getIntValue("level"));
		}
		Host.SetPlatform(AlbeDex.Platforms.PocketPC);
		try {
			using (Form form = Host.Start()) {
				NumericUpDown level = Host.Find<NumericUpDown>(ShowOptions(form, Pages)).Single();
				// The saved 150 lies past the control's own range of 0 to 100.
				Assert.Equal(150, level.Value);
				Assert.Equal(1, level.Minimum);
				Assert.Equal(200, level.Maximum);
			}
		} finally {
			Host.SetPlatform(-1);
		}
	}

	[Fact]
	public void CancelClosesWithoutSavingWhetherPagesOrOnePage()
	{
		using (Form form = Host.Start()) {
			NSOptions options = ShowOptions(form, Pages);
			Host.Call(Host.Find<CheckBox>(options).Single(), "OnClick", EventArgs.Empty);
			MenuItem pages = options.OptionsMenu.MenuItems[1];
			// With two pages, Cancel is entry 3 of the page submenu. It closes with ChangesDone
			// false and drops the unsaved edit.
			Assert.Equal("Cancel", pages.MenuItems[3].Text);
			pages.MenuItems[3].PerformClick();
			Assert.False(closed);
			Assert.False(NSOptions.getBoolValue("sound"));

			closed = null;
			// A single page gets no page submenu, so Cancel is the second top-level item.
			options = ShowOptions(form, "<options><page name='page_dates'/></options>");
			Assert.Equal("Cancel", options.OptionsMenu.MenuItems[1].Text);
			options.OptionsMenu.MenuItems[1].PerformClick();
			Assert.False(closed);
		}
	}

	[Fact]
	public void ChoicesConfirmedWithEnterAreSavedAndAChangedLanguageShowsTheNoticeBeforeClosing()
	{
		using (Form form = Host.Start()) {
			NSOptions options = ShowOptions(form, Pages);
			ComboBox[] boxes = Host.Find<ComboBox>(options);
			// Index 0 is the language list and index 1 is the volume list. Each choice is
			// confirmed with Enter before Done.
			boxes[0].SelectedItem = "German";
			boxes[1].SelectedIndex = 0;
			foreach (ComboBox box in boxes)
				PressEnter(box);
			// Done saves both choices and switches MultiLang at once. A changed language first
			// shows a notice, so OptionsClosed has not fired yet.
			options.OptionsMenu.MenuItems[0].PerformClick();
			Assert.Equal("German", NSOptions.getStrValue("language"));
			Assert.Equal("quiet", NSOptions.getStrValue("volume"));
			Assert.Equal("Hilfe", MultiLang.LangItem("Help"));
			Assert.Null(closed);
			Assert.True(NSMessageBox.self.Visible);
			Assert.Equal("Sprache gewechselt", Host.Find<Label>(NSMessageBox.self)[1].Text);

			// The notice's single OK key closes it. OptionsClosed then fires with true, and the
			// options menu the notice took over comes back.
			form.Menu.MenuItems[0].PerformClick();
			Assert.True(closed);
			Assert.Same(options.OptionsMenu, form.Menu);
		}
	}

	[Fact]
	public void QuestionTakesOverTheMenuAndHidesTheSenderUntilYes()
	{
		using (Form form = Host.Start()) {
			MainMenu main = new MainMenu();
			form.Menu = main;
			Panel sender = new Panel();
			form.Controls.Add(sender);
			DialogResult? result = null;
			NSMessageBox.self.MessageBoxClosed += (s, e) => result = e.dialogResult;

			// A question hides the sender, shows the box with title and text labels, and puts Yes
			// and No on the form's menu.
			NSMessageBox.Show(sender, "Quit?", NSMessageBox.MessageTypes.Question);
			Assert.Equal(new[] { "Yes", "No" }, form.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
			Assert.False(sender.Visible);
			Assert.True(NSMessageBox.self.Visible);
			Assert.Equal(new[] { "Question", "Quit?" }, Host.Find<Label>(NSMessageBox.self).Select(l => l.Text));

			// Yes restores the old menu, shows the sender again, hides the box and reports Yes.
			form.Menu.MenuItems[0].PerformClick();
			Assert.Same(main, form.Menu);
			Assert.True(sender.Visible);
			Assert.False(NSMessageBox.self.Visible);
			Assert.Equal(DialogResult.Yes, result);
		}
	}

	[Fact]
	public void OkTypesGiveOneKeyTheFormIsNotHiddenAndNoIsReported()
	{
		using (Form form = Host.Start()) {
			DialogResult? result = null;
			NSMessageBox.self.MessageBoxClosed += (s, e) => result = e.dialogResult;
			// When the form itself is the sender it stays visible. A Warning gets one OK key,
			// which reports OK, and No is a question's second key.
			NSMessageBox.Show(form, "Careful", NSMessageBox.MessageTypes.Warning);
			Assert.Equal("OK", form.Menu.MenuItems.Cast<MenuItem>().Single().Text);
			Assert.True(form.Visible);
			form.Menu.MenuItems[0].PerformClick();
			Assert.Equal(DialogResult.OK, result);

			NSMessageBox.Show(form, "Sure?", NSMessageBox.MessageTypes.Question);
			form.Menu.MenuItems[1].PerformClick();
			Assert.Equal(DialogResult.No, result);
		}
	}

	[Fact]
	public void HelpKeySwapsPageAndLabelAndOkCloses()
	{
		using (Form form = Host.Start()) {
			NSHelp help = new NSHelp("<p>help</p>", "<p>licence</p>");
			form.Controls.Add(help);
			help.SetVisible();
			form.Menu = help.LocalMenu;
			bool helpClosed = false;
			help.HelpClosed += (s, e) => helpClosed = true;

			// Entry 1 swaps the help and licence pages, and its label names the page it will show
			// next. Entry 0 closes the panel and raises HelpClosed.
			MenuItem swap = help.LocalMenu.MenuItems[1];
			Assert.Equal("License", swap.Text);
			swap.PerformClick();
			Assert.Equal("Help", swap.Text);
			swap.PerformClick();
			Assert.Equal("License", swap.Text);
			Assert.False(helpClosed);
			help.LocalMenu.MenuItems[0].PerformClick();
			Assert.True(helpClosed);
		}
	}
}
