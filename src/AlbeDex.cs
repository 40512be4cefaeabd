/*
 * Works out the platform once and caches it as a Platforms code. On Windows CE a native call
 * supplies a type string that maps to SmartPhone or PocketPC; Windows NT maps to Desktop; anything
 * else becomes Unknown.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ZalviMex
{
	/// <summary>
	/// Common Function (Platform)
	/// </summary>
	public class AlbeDex
	{
		[DllImport("coredll.dll")]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, StringBuilder pvParam, uint fWinIni);
 
        private static uint SPI_GETPLATFORMTYPE = 0x0101;

		/// <summary>
		/// Returns Platforms after one of <see cref="Platforms">Plateform Constants</see>
		/// </summary>
		public static int Platform {
			get {
				// -1 means not yet computed; the getter always sets another value, so even an
				// Unknown result is cached.
				if (platform != -1)
					return platform;

				// For example, PlatformID.WinCE becomes "wince".
				string platformStr = Environment.OSVersion.Platform.ToString().ToLower();
				switch (platformStr)
				{
					case "wince":
						StringBuilder platformType = new StringBuilder(200);
						SystemParametersInfo(SPI_GETPLATFORMTYPE, 200, platformType, 0);
						// Matched case-insensitively; any other string leaves platform at -1.
						switch (platformType.ToString().ToLower())
						{
							case "smartphone":
								platform = Platforms.SmartPhone;
								break;
							case "pocketpc":
								platform = Platforms.PocketPC;
								break;
						}
						break;
					case "win32nt":
						platform = Platforms.Desktop;
						break;
				}

				if (platform == -1)
					platform = Platforms.Unknown;

				return platform;
			}
		}
		/// <summary>
		/// Internal Variable for Platform Constants
		/// </summary>
		static int platform = -1;

		/// <summary>
		/// Platform Constants
		/// </summary>
		public class Platforms {
			public const int Desktop = 0;
			public const int PocketPC = 1;
			public const int SmartPhone = 2;
			public const int Unknown = 9;
		}
	}
}
