/*
 * Serializes values into the given stream as a type tag followed by a payload, written through one
 * BinaryWriter wrapped around that stream. Write picks the tag by runtime type. Enums recurse as
 * their underlying integer, while strings and floating types go through WriteString as
 * length-prefixed UTF-8. A List<object> writes each item recursively and then an End tag, and any
 * other object is registered with ObjectTracker and sent by ID or pointer. Callers close a
 * top-level sequence with WriteEnd, as Execute and HandleException do.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Text;

namespace Torrerix.CrossTalk.Right
{
	/// <summary>
	/// Writes the format that CTStreamReader reads. Objects without a known tag are sent as
	/// references.
	/// </summary>
	public class CTStreamWriter
	{
		protected Stream mStream;
		protected BinaryWriter mBclWriter;

		public CTStreamWriter(Stream aStream)
		{
			mStream = aStream;
			mBclWriter = new BinaryWriter(aStream);
		}

		public void Write(object aValue)
		{
			if (aValue == null)
			{
				// Null has a tag and no payload.
				mBclWriter.Write(DataTypes.Null);
				return;
			}
		
			// This is tested before the numeric cases because a boxed enum does not match "is int"
			// and would otherwise fall through to the object-reference branch.
			if (aValue.GetType().IsEnum == true)
			{
				// An int-backed enum, for example, recurses as a boxed int and is tagged Int32, so
				// the reader gets the number and not the enum type.
				Write(Convert.ChangeType(aValue, Enum.GetUnderlyingType(aValue.GetType())));
				return;
			}

			if (aValue is byte)
			{
				mBclWriter.Write(DataTypes.UInt8);
				mBclWriter.Write((byte)aValue);
				return;
			}
			else if (aValue is sbyte)
			{
				mBclWriter.Write(DataTypes.Int8);
				mBclWriter.Write((sbyte)aValue);
				return;
			}
			else if (aValue is short)
			{
				mBclWriter.Write(DataTypes.Int16);
				mBclWriter.Write((short)aValue);
				return;
			}
			else if (aValue is ushort)
			{
				mBclWriter.Write(DataTypes.UInt16);
				mBclWriter.Write((ushort)aValue);
				return;
			}
			else if (aValue is int)
			{
				mBclWriter.Write(DataTypes.Int32);
				mBclWriter.Write((int)aValue);
				return;
			}
			else if (aValue is uint)
			{
				mBclWriter.Write(DataTypes.UInt32);
				mBclWriter.Write((uint)aValue);
				return;
			}
			else if (aValue is long)
			{
				mBclWriter.Write(DataTypes.Int64);
				mBclWriter.Write((long)aValue);
				return;
			}
			else if (aValue is ulong)
			{
				mBclWriter.Write(DataTypes.UInt64);
				mBclWriter.Write((ulong)aValue);
				return;
			}
			else if (aValue is IntPtr)
			{
				mBclWriter.Write(DataTypes.Pointer);
				// The value is widened to 64 bits so the payload size does not depend on process
				// bitness.
				mBclWriter.Write(((IntPtr)aValue).ToInt64());
				return;
			}
			else if (aValue is UIntPtr)
			{
				mBclWriter.Write(DataTypes.UPointer);
				mBclWriter.Write(((UIntPtr)aValue).ToUInt64());
				return;
			}
			else if (aValue is string)
			{
				mBclWriter.Write(DataTypes.String);
				WriteString((string)aValue);
				return;
			}
			else if (aValue is Single)
			{
				mBclWriter.Write(DataTypes.Single);
                // The text uses the current culture and must round-trip through the reader's
                // Parse.
                WriteString(aValue.ToString());
                return;
			}
			else if (aValue is Double)
			{
				mBclWriter.Write(DataTypes.Double);
				WriteString(aValue.ToString());
                return;
			}
			else if (aValue is Decimal)
			{
				mBclWriter.Write(DataTypes.Decimal);
				WriteString(aValue.ToString());
                return;
			}
			else if (aValue is char)
			{
				mBclWriter.Write(DataTypes.Char);
				// It is written as its 16-bit UTF-16 code unit, because BinaryWriter.Write(char)
				// would use the writer's variable-length encoding.
				mBclWriter.Write((ushort)(char)aValue);
				return;
			}
			else if (aValue is bool)
			{
				mBclWriter.Write(DataTypes.Boolean);
				mBclWriter.Write((bool)aValue);
				return;
			}
			else if (aValue is List<object>)
			{
				mBclWriter.Write(DataTypes.ObjectList);

				// Nested lists recurse, so each level gets its own closing End tag.
				foreach (var lItem in (List<object>)aValue)
				{
					Write(lItem);
				}

				WriteEnd();

				return;
			}
			else
			{
				// A new or unlinked object is sent as NewObject with its ID, and the host is
				// expected to link a pointer through LinkDelphiObject. Once linked, the object is
				// sent as its pointer.
				var lObjRef = ObjectTracker.Add(aValue);

                if (lObjRef.Pointer == 0)
                {
                    mBclWriter.Write(DataTypes.NewObject);
                    mBclWriter.Write(lObjRef.ID);
                }
                else
                {
                    mBclWriter.Write(DataTypes.Object);
                    mBclWriter.Write(lObjRef.Pointer);
                }

				return;
			}
		}

        protected void WriteString(string aValue)
        {
            var lBytes = Encoding.UTF8.GetBytes(aValue);
            // The prefix is a 4-byte byte count, not a character count, so "é" gives 2.
            mBclWriter.Write(lBytes.Length);
            mBclWriter.Write(lBytes);
        }

		public void WriteEnd()
		{
			mBclWriter.Write(DataTypes.End);
		}
	}
}
