using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ZalviMex;

/// <summary>
/// Plays the host's part in the order the library asks for, with the test assembly's languages.
/// </summary>
static class Host
{
	public static readonly Assembly Asm = typeof(Host).Assembly;

	public static string NewWorkPath()
	{
		string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	public static Form Start()
	{
		Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
		MultiLang.Init("tests", "Tests", Asm);
		NSResources.Init("Tests", Asm);
		NSOptions.Init("settings.xml", NewWorkPath());
		MultiLang.SetLanguage(NSOptions.GetLanguage());
		Form form = new Form();
		form.ClientSize = new Size(240, 320);
		NSMessageBox.Init(form);
		form.Controls.Add(NSMessageBox.self);
		form.Show();
		return form;
	}

	/// <summary>
	/// Calls a protected or private instance method, as a user's action or a timer would.
	/// </summary>
	public static object Call(object target, string method, params object[] args)
	{
		return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null,
			Array.ConvertAll(args, a => a.GetType()), null).Invoke(target, args);
	}

	public static T[] Find<T>(Control parent)
	{
		return parent.Controls.OfType<T>().ToArray();
	}

	public static void SetPlatform(int platform)
	{
		typeof(AlbeDex).GetField("platform", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, platform);
	}
}
