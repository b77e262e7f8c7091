/*
 * Exception carrying a ResultCodes value that Util.HandleException returns in place of the generic
 * code.
 */
using System;

namespace Torrerix.CrossTalk.Right
{
	public class CTException : Exception
	{
		public readonly short ResultCode;

		public CTException(short aResultCode, string aMessage) : base(aMessage)
		{
			ResultCode = aResultCode;
		}
	}
}
