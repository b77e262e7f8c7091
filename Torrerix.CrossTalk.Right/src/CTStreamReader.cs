/*
 * Decodes values from a stream in which each value is a one-byte DataTypes tag followed by its
 * payload. Read decodes one value. ReadMultiple calls Read repeatedly until an End tag and
 * collects the results. Read calls ReadMultiple in turn for a nested list, so lists can nest.
 * Object references arrive as host pointers and are turned back into tracked instances through
 * ObjectTracker.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Torrerix.CrossTalk.Right
{
	public class CTStreamReader
	{
		protected Stream mStream;
		protected BinaryReader mBclReader;
        /// <summary>
        /// Sentinel returned for an End tag; ReadMultiple compares by reference, so no decoded
        /// value can be mistaken for it.
        /// </summary>
        private static object mEndOfRead = new object();

        public CTStreamReader(Stream aStream)
		{
			mStream = aStream;
			// Passing true leaves aStream open if this BinaryReader is disposed.
			mBclReader = new BinaryReader(aStream, Encoding.UTF8, true);
		}

        public object Read()
        {
            var lType = mBclReader.ReadByte();

            switch (lType)
            {
                case DataTypes.Null: return null;

                case DataTypes.UInt8: return mBclReader.ReadByte();

                case DataTypes.Int8: return mBclReader.ReadSByte();

                case DataTypes.Int16: return mBclReader.ReadInt16();

                case DataTypes.UInt16: return mBclReader.ReadUInt16();

                case DataTypes.Int32: return mBclReader.ReadInt32();

                case DataTypes.UInt32: return mBclReader.ReadUInt32();

                case DataTypes.Int64: return mBclReader.ReadInt64();

                case DataTypes.UInt64: return mBclReader.ReadUInt64();

                // Floating values travel as text and are parsed with the current culture's number
                // format.
                case DataTypes.Single: return Single.Parse(ReadString());

                case DataTypes.Double: return Double.Parse(ReadString());

                case DataTypes.Decimal: return Decimal.Parse(ReadString());
 
                case DataTypes.Char: return (char)mBclReader.ReadUInt16();

                case DataTypes.Boolean: return mBclReader.ReadBoolean();

                case DataTypes.String: return ReadString();
 
                case DataTypes.Pointer: return new IntPtr(mBclReader.ReadInt64());

                case DataTypes.UPointer: return new UIntPtr(mBclReader.ReadUInt64());

                case DataTypes.Object:
                    // A pointer of 0 gives null; a nonzero pointer that no tracked object holds
                    // makes ByPointer throw.
                    var lRef = ObjectTracker.ByPointer(mBclReader.ReadUInt64());

                    if (lRef == null)
                    {
                        return null;
                    }

                    return lRef.Object;

                case DataTypes.ObjectList: return ReadMultiple();

                case DataTypes.End: return mEndOfRead;

                default: throw new Exception("Unrecognized data type in Read()");
            }
        }

        /// <summary>
        /// The length is an Int32 byte count, not a character count; e.g. "Hi" arrives as 02 00 00
        /// 00 48 69.
        /// </summary>
        protected string ReadString()
        {
            int lLen = mBclReader.ReadInt32();
            var lBuf = mBclReader.ReadBytes(lLen);
            return Encoding.UTF8.GetString(lBuf);
        }

        public List<object> ReadMultiple()
        {
            var lRet = new List<object>();

            while (true)
            {
                var lVal = Read();

                if (lVal == mEndOfRead)
                {
                    break;
                }

                lRet.Add(lVal);
            }

            return lRet;
        }
	}
}
