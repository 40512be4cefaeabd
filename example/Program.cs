using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using ZalviMex;

namespace Example
{
	/// <summary>
	/// A host form for the library: a list with a soft-key menu for options, help and quit
	/// </summary>
	public class Program
	{
		static Form form;
		static MainMenu mainMenu;
		static TeldaFen list;
		static NSOptions options;
		static NSHelp help;
		static Font font = new Font("Verdana", 10, FontStyle.Regular);

		[STAThread]
		static void Main()
		{
			Assembly asm = Assembly.GetExecutingAssembly();
			MultiLang.Init("example", "Example", asm);
			NSResources.Init("Example", asm);
			NSOptions.Init("settings.xml", NSResources.WorkFolder);
			MultiLang.SetLanguage(NSOptions.GetLanguage());

			form = new Form();
			form.Text = "Example";
			form.ClientSize = new Size(240, 320);
			NSMessageBox.Init(form);
			form.Controls.Add(NSMessageBox.self);
			NSMessageBox.self.MessageBoxClosed += new NSMessageBox.MessageBoxClosedHandler(MessageBoxClosed);

			mainMenu = new MainMenu();
			AddMenuItem("options", new EventHandler(ShowOptions));
			AddMenuItem("Help", new EventHandler(ShowHelp));
			AddMenuItem("quit", new EventHandler(Quit));
			form.Menu = mainMenu;

			// The panels are built once and shown in turn over the list.
			options = new NSOptions();
			form.Controls.Add(options);
			options.OptionsClosed += new NSOptions.OptionsClosedHandler(OptionsClosed);
			form.Load += new EventHandler(FormLoad);

			help = new NSHelp(NSResources.GetText("help.html"), NSResources.GetText("license.html"));
			form.Controls.Add(help);
			help.Visible = false;
			help.HelpClosed += new NSHelp.HelpClosedHandler(HelpClosed);

			list = new TeldaFen();
			form.Controls.Add(list);
			list.OnDrawHeader += new TeldaFen.DrawHeaderHandler(DrawHeader);
			list.OnDrawListItem += new TeldaFen.DrawListItemHandler(DrawListItem);
			list.OnSelectItem += new TeldaFen.ItemSelectedHandler(SelectItem);
			list.Init(24, 20, 24, Color.White, true, true);

			// The arrow keys go to the list rather than moving the focus.
			list.PreviewKeyDown += new PreviewKeyDownEventHandler(ListPreviewKeyDown);

			Application.Run(form);
		}

		/// <summary>
		/// Under Mono the options page is built once the form has its window (a hidden panel
		/// whose window came first is never shown again) and while it is visible (a hidden
		/// list box does not take its saved choice). Hiding it does not take the focus from its
		/// first box, so the list is given the focus.
		/// </summary>
		static void FormLoad(object sender, EventArgs e)
		{
			options.InitControl(NSResources.GetText("options.xml"));
			options.Visible = false;
			form.ActiveControl = list;
		}

		static void AddMenuItem(string tag, EventHandler click)
		{
			MenuItem mi = new MenuItem();
			mi.Text = MultiLang.LangItem(tag);
			mi.Click += click;
			mainMenu.MenuItems.Add(mi);
		}

		static void ListPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			e.IsInputKey = true;
		}

		static string RowText(int num)
		{
			return MultiLang.LangItem("row") + " " + (num + 1);
		}

		static void DrawHeader(object sender, DrawHeader e)
		{
			e.g.FillRectangle(Brushes.SteelBlue, 0, 0, e.size.Width, e.size.Height);
			e.g.DrawString(MultiLang.LangItem("list_header"), font, Brushes.White, 4, 4);
		}

		static void DrawListItem(object sender, DrawListItem e)
		{
			e.g.FillRectangle(e.selected ? Brushes.Navy : Brushes.White, e.dstRect);
			e.g.DrawString(RowText(e.ItemNum), font, e.selected ? Brushes.White : Brushes.Black, e.dstRect.X + 4, e.dstRect.Y + 4);
		}

		static void SelectItem(object sender, ItemSelectedArgs e)
		{
			NSMessageBox.Show(list, RowText(e.ItemNum), NSMessageBox.MessageTypes.Info);
		}

		static void ShowOptions(object sender, EventArgs e)
		{
			list.Visible = false;
			options.Visible = true;
			options.SetVisible();
			form.Menu = options.OptionsMenu;
		}

		static void OptionsClosed(object sender, OptionsClosedArgs e)
		{
			ShowList(options);
		}

		static void ShowHelp(object sender, EventArgs e)
		{
			list.Visible = false;
			help.SetVisible();
			form.Menu = help.LocalMenu;
		}

		static void HelpClosed(object sender, HelpClosedArgs e)
		{
			ShowList(help);
		}

		static void ShowList(Control panel)
		{
			panel.Visible = false;
			list.Visible = true;
			form.Menu = mainMenu;
			list.Focus();
		}

		static void Quit(object sender, EventArgs e)
		{
			NSMessageBox.Show(form, MultiLang.LangItem("quit_question"), NSMessageBox.MessageTypes.Question);
		}

		static void MessageBoxClosed(object sender, MessageBoxClosedArgs e)
		{
			if (e.dialogResult == DialogResult.Yes)
				form.Close();
			else
				list.Focus();
		}
	}
}
