/*
 * Codes that Right.Execute returns to the host: 0 for success and negative values for failures.
 */
using System;

namespace Torrerix.CrossTalk.Right
{
	public static class ResultCodes
	{
		public const Int16 OK = 0;
		public const Int16 GenericException = -1;
		public const Int16 LicenseProblem = -2;
		public const Int16 NETException = -3;
		public const Int16 CrossTalkException = -4;
		public const Int16 MallocFail = -5;
		public const Int16 Exec_MethodNotFound = -6;
	}
}
