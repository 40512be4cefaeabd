/*
 * Checks the library's static services: platform detection, background tiling, resource lookup,
 * languages and the settings file. Each test calls the matching Init itself, because these classes
 * keep their state in statics. Settings go to fresh folders from Host.NewWorkPath, and changes to
 * the platform or the thread culture are undone in finally blocks.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using Xunit;
using ZalviMex;

public class CommonTests
{
	[Fact]
	public void PlatformIsUnknownUnderMonoAndCachedAfterTheFirstRead()
	{
		// Setting the cached field to -1 makes the next read detect the platform again, which
		// gives Unknown under Mono. Once a value is stored, it is returned without detecting, as
		// the PocketPC read shows.
		Host.SetPlatform(-1);
		Assert.Equal(AlbeDex.Platforms.Unknown, AlbeDex.Platform);
		Host.SetPlatform(AlbeDex.Platforms.PocketPC);
		Assert.Equal(AlbeDex.Platforms.PocketPC, AlbeDex.Platform);
		Host.SetPlatform(-1);
	}

	[Fact]
	public void BackgroundIsTiledAtSourceSizeWithAquamarineLeftTransparent()
	{
		Bitmap tile = new Bitmap(3, 2);
		for (int x = 0; x < 3; x++)
			for (int y = 0; y < 2; y++)
				tile.SetPixel(x, y, Color.Blue);
		tile.SetPixel(0, 0, Color.Red);
		tile.SetPixel(1, 1, Color.Aquamarine);

		// The 3 by 2 tile repeats from the top left corner. Pixel (6, 4) maps to (6 mod 3, 4 mod
		// 2) = (0, 0), the red pixel, and (5, 3) maps to (2, 1), blue. Pixel (4, 3) maps to (1,
		// 1), the aquamarine pixel, which comes out with alpha 0.
		Bitmap background = NSGraphics.MakeBackgroundImage(tile, 7, 5);

		Assert.Equal(new Size(7, 5), background.Size);
		Assert.Equal(Color.Red.ToArgb(), background.GetPixel(6, 4).ToArgb());
		Assert.Equal(Color.Blue.ToArgb(), background.GetPixel(5, 3).ToArgb());
		Assert.Equal(0, background.GetPixel(4, 3).A);
	}

	[Fact]
	public void ResourcesComeFromTheWorkFolderFirstThenFromTheHostsAssembly()
	{
		// A file in the work folder wins over the assembly. Once it is deleted the lookup returns
		// null, so note.txt has no embedded copy.
		NSResources.Init("Tests", Host.Asm);
		string file = Path.Combine(NSResources.WorkFolder, "note.txt");
		File.WriteAllText(file, "from disk");
		try {
			Assert.Equal("from disk", NSResources.GetText("note.txt"));
		} finally {
			File.Delete(file);
		}
		Assert.Null(NSResources.GetText("note.txt"));
		Assert.StartsWith("English.xml", NSResources.GetText("lang\\available.txt"));
		Assert.Equal(new Size(20, 30), NSResources.GetImage("images\\runner_small.png").Size);
		Assert.Null(NSResources.GetImage("images\\none.png"));
		Assert.Equal(16, NSResources.GetIcon("images\\app.ico").Width);

		// Icons are never read from the work folder.
		file = Path.Combine(NSResources.WorkFolder, "disk.ico");
		// The icon on disk is a copy of the embedded one, so the null comes from where GetIcon
		// looks, not from the data.
		using (Stream s = Host.Asm.GetManifestResourceStream("Tests.images.app.ico"))
		using (FileStream f = File.Create(file))
			s.CopyTo(f);
		try {
			Assert.Null(NSResources.GetIcon("disk.ico"));
		} finally {
			File.Delete(file);
		}
	}

	[Fact]
	public void LanguageIsChosenCaseBlindWithEnglishAsTheFallBack()
	{
		// No language is active before SetLanguage, and the available list gives the assembly's
		// languages in order.
		MultiLang.Init("tests", "Tests", Host.Asm);
		Assert.Equal("", MultiLang.GetLanguage());
		Assert.Equal(new[] { "English", "German" }, MultiLang.AvailableLanguages());

		// Matching ignores case, and the stored name keeps the file's own spelling. An unknown tag
		// gives an empty string, and an unknown language falls back to English while still
		// reporting success.
		Assert.True(MultiLang.SetLanguage("gERMAN"));
		Assert.Equal("German", MultiLang.GetLanguage());
		Assert.Equal("Hilfe", MultiLang.LangItem("Help"));
		Assert.Equal("", MultiLang.LangItem("no_such_tag"));

		Assert.True(MultiLang.SetLanguage("Klingon"));
		Assert.Equal("English", MultiLang.GetLanguage());
		Assert.Equal("Help", MultiLang.LangItem("Help"));
	}

	[Fact]
	public void UserLanguageFilesNeedTheHostsIdAndCannotReplaceEnglish()
	{
		// Init scans the lang folder inside the work folder, so the files must exist before it
		// runs. Dutch carries this host's id and follows the built-in languages. Swedish names
		// another host and is skipped. The user's English.xml cannot replace the built-in English.
		string dir = Path.Combine(NSResources.WorkFolder, "lang");
		Directory.CreateDirectory(dir);
		try {
			File.WriteAllText(Path.Combine(dir, "Dutch.xml"), "<language lang='Dutch' appl='tests'><Help>Hulp</Help></language>");
			File.WriteAllText(Path.Combine(dir, "Swedish.xml"), "<language lang='Swedish' appl='other'><Help>Hjalp</Help></language>");
			File.WriteAllText(Path.Combine(dir, "English.xml"), "<language lang='English' appl='tests'><Help>Mine</Help></language>");
			MultiLang.Init("tests", "Tests", Host.Asm);
			Assert.Equal(new[] { "English", "German", "Dutch" }, MultiLang.AvailableLanguages());
			MultiLang.SetLanguage("dutch");
			Assert.Equal("Hulp", MultiLang.LangItem("Help"));
			MultiLang.SetLanguage("English");
			Assert.Equal("Help", MultiLang.LangItem("Help"));
		} finally {
			Directory.Delete(dir, true);
		}
	}

	[Fact]
	public void SettingsFileIsCreatedOnFirstStartAndEachValueSavedAtOnce()
	{
		string dir = Host.NewWorkPath();
		string file = Path.Combine(dir, "s.xml");
		NSOptions.Init("s.xml", dir);
		Assert.True(NSOptions.FirstTimeStart);
		XmlDocument doc = new XmlDocument();
		doc.Load(file);
		Assert.Equal("options", doc.DocumentElement.Name);

		// Each setter writes the file at once, and dates are stored as yyyyMMdd, as 19770605
		// shows.
		NSOptions.setStrValue("name", "Zed");
		NSOptions.setIntValue("count", 42);
		NSOptions.setBoolValue("flag", true);
		NSOptions.setDateValue("day", new DateTime(1977, 6, 5));
		Assert.Contains("<day>19770605</day>", File.ReadAllText(file));

		NSOptions.Init("s.xml", dir);
		Assert.False(NSOptions.FirstTimeStart);
		Assert.Equal("Zed", NSOptions.getStrValue("name"));
		Assert.Equal(42, NSOptions.getIntValue("count"));
		Assert.True(NSOptions.getBoolValue("flag"));
		Assert.Equal(new DateTime(1977, 6, 5), NSOptions.getDateValue("day"));
	}

	[Fact]
	public void MissingOrMalformedSettingsReadAsDefaults()
	{
		NSOptions.Init("s.xml", Host.NewWorkPath());
		// Values that don't parse read as defaults: many reads as 0 and yes as false. Missing keys
		// give an empty string and DateTime.MinValue.
		NSOptions.setStrValue("count", "many");
		NSOptions.setStrValue("flag", "yes");
		Assert.Equal(0, NSOptions.getIntValue("count"));
		Assert.False(NSOptions.getBoolValue("flag"));
		Assert.Equal("", NSOptions.getStrValue("missing"));
		Assert.Equal(DateTime.MinValue, NSOptions.getDateValue("missing"));
		// #FF8000 is read as the hex pairs FF, 80 and 00, giving 255, 128, 0. A colour name gives
		// Color.Empty.
		Assert.Equal(Color.FromArgb(255, 128, 0), NSOptions.ConvertToColor("#FF8000"));
		Assert.Equal(Color.Empty, NSOptions.ConvertToColor("orange"));
	}

	[Fact]
	public void DefaultLanguageFollowsTheCultureElseEnglishAndIsSaved()
	{
		CultureInfo culture = Thread.CurrentThread.CurrentCulture;
		MultiLang.Init("tests", "Tests", Host.Asm);
		try {
			// Each check uses a fresh settings file. de-DE picks German, and fr-FR, with no French
			// file on offer, picks English; each choice is written under the language key.
			NSOptions.Init("s.xml", Host.NewWorkPath());
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			Assert.Equal("German", NSOptions.GetLanguage());
			Assert.Equal("German", NSOptions.getStrValue("language"));

			NSOptions.Init("s.xml", Host.NewWorkPath());
			Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
			Assert.Equal("English", NSOptions.GetLanguage());
			Assert.Equal("English", NSOptions.getStrValue("language"));
		} finally {
			Thread.CurrentThread.CurrentCulture = culture;
		}
	}
}
