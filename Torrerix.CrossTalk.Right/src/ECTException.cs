using System;

namespace Torrerix.CrossTalk.Right
{
	/// <summary>
	/// Used internally to raise exceptions.
	/// </summary>
	public class ECTException : Exception
	{
		/// <summary>
		/// Thrown for bridge-level failures and reported under the generic result code.
		/// </summary>
		public ECTException(string aMsg) : base(aMsg) {}
	}
}
