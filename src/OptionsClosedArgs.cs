using System;

namespace ZalviMex
{
	/// <summary>
	/// OptionsClosedArgs is the argument object (class) passed when the options are closed
	/// </summary>
	public class OptionsClosedArgs : EventArgs
	{
		/// <summary>
		/// True when changes were made before the options window was closed.
		/// </summary>
		public bool ChangesDone;
	}
}
