/*
 * Tag bytes written before every value in the streams CTStreamReader decodes, where End closes a
 * list or a stream. The numbers are not in sequence, and each must match the host's coding of the
 * same type.
 */
using System;

namespace Torrerix.CrossTalk.Right
{
	public static class DataTypes
	{
		public const byte End = 0;
		public const byte UInt8 = 1;
		public const byte Int8 = 8;
		public const byte Int16 = 2;
		public const byte UInt16 = 3;
		public const byte Int32 = 4;
		public const byte UInt32 = 5;
		public const byte Int64 = 6;
		public const byte UInt64 = 7;
		public const byte Single = 100;
		public const byte Double = 101;
		public const byte Decimal = 102;
		public const byte Object = 202;
		public const byte Null = 207;
		public const byte String = 200;
		public const byte Pointer = 201;
		public const byte UPointer = 208;
		public const byte Char = 203;
		public const byte Boolean = 204;
		public const byte ObjectList = 205;
        public const byte NewObject = 206;
    }
}
