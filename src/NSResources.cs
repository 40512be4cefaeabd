/*
 * Resolves named images, text and icons from a file beside the executing assembly, falling back to
 * an embedded resource of the assembly given to Init. Icons use only the embedded route. Init must
 * run first for the embedded lookup, and any failure yields null.
 */
using System;

namespace ZalviMex
{
	/// <summary>
	/// Loads images, text and icons from the work folder or from the embedded resources of the registered assembly
	/// </summary>
	public class NSResources
	{
		private static string NameSpace = null;
		private static System.IO.Stream myStream = null;

		public static void Init(string ns, System.Reflection.Assembly ma)
		{
			myAssembly = ma;
			NameSpace = ns;
		}

		private static System.Reflection.Assembly myAssembly;

		/// <summary>
		/// Directory of the executing assembly's first module, computed once when the class is
		/// first used.
		/// </summary>
		private static string workFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);

		public static string WorkFolder
		{
			get { return workFolder; }

		}

		public static System.Drawing.Bitmap GetImage(string imageName)
		{
			System.Drawing.Bitmap image = null;

			string resLocation = workFolder + "\\" + imageName;

			try
			{
				image = new System.Drawing.Bitmap(resLocation);
			}
			catch
			{
			}

			if (image != null)
				return image;

			// Backslashes become dots, so with namespace "App", "img\\logo.png" looks up
			// "App.img.logo.png".
			resLocation = NameSpace + "." + imageName.Replace("\\", ".");

			try
			{
				myStream = myAssembly.GetManifestResourceStream(resLocation);
				image = new System.Drawing.Bitmap(myStream);
			}
			catch
			{
			}

			// Null when neither file nor resource loaded, including when Init was never called.
			return image;
		}

		public static string GetText(string textName)
		{
			string text = null;

			string resLocation = workFolder + "\\" + textName;

			try
			{
				System.IO.TextReader reader = System.IO.File.OpenText(resLocation);

				text = reader.ReadToEnd();
				reader.Close();
			}
			catch
			{
			}

			// Null here only if the file could not be opened or read.
			if (text != null)
				return text;

			resLocation = NameSpace + "." + textName.Replace("\\", ".");

			try
			{
				myStream = myAssembly.GetManifestResourceStream(resLocation);
				System.IO.StreamReader reader = new System.IO.StreamReader(myStream);

				text = reader.ReadToEnd();
				reader.Close();
			}
			catch
			{
			}

			return text;
		}

		public static System.Drawing.Icon GetIcon(string iconName)
		{
			System.Drawing.Icon icon = null;

			// No file-system lookup, unlike images and text.
			string resLocation = NameSpace + "." + iconName.Replace("\\", ".");

			try
			{
				myStream = myAssembly.GetManifestResourceStream(resLocation);
				icon = new System.Drawing.Icon(myStream);
			}
			catch
			{
			}

			return icon;
		}
	}
}
