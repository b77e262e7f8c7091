// Example host. It does the part of the native program that drives the bridge: it encodes each
// call as CTStreamWriter writes it, runs it through Right.Execute, links the objects that come back
// as NewObject to pointers of its own, and is called back for events through a Cdecl pointer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Torrerix.CrossTalk.Right;

namespace CrossTalkHost
{
	public static class Program
	{
		/// <summary>
		/// The host's handle of a .NET object: the pointer it linked the object to.
		/// </summary>
		public class HostRef
		{
			public readonly UInt64 Pointer;

			public HostRef(UInt64 aPointer)
			{
				Pointer = aPointer;
			}

			public override string ToString()
			{
				return "object 0x" + Pointer.ToString("X");
			}
		}

		private static UInt64 mNextPointer = 0x1000;
		private static object mEnd = new object();
		/// <summary>
		/// Kept here so the callback lives as long as .NET may call it.
		/// </summary>
		private static Delegate mCallback;
		private static Action<UInt64, int, List<object>> mOnEvent;

		public static void Main(string[] aArgs)
		{
			Console.WriteLine("Ping: " + Call("Ping"));

			var lBuilder = Create("System.Text.StringBuilder", Crc32.Get("String:"), new List<object> { "Cross" });
			Console.WriteLine("StringBuilder.Append: " + Show(Call("MethodCall", lBuilder, null, "Append", Crc32.Get("String:"), new List<object> { "Talk" })));
			Console.WriteLine("StringBuilder.ToString: " + Show(Call("MethodCall", lBuilder, null, "ToString", 0, null)));
			Call("SetPropValue", lBuilder, null, "Length", 5, null);
			Console.WriteLine("StringBuilder.Length after setting 5: " + Call("GetPropValue", lBuilder, null, "Length", null));
			Console.WriteLine("Math.Max(3, 9): " + Show(Call("MethodCall", null, "System.Math", "Max", Crc32.Get("Int32:Int32:"), new List<object> { 3, 9 })));
			Console.WriteLine("Math.PI: " + Call("GetFieldValue", null, "System.Math", "PI"));
			var lOverlapped = Create("System.Threading.NativeOverlapped", 0, null);
			Call("SetFieldValue", lOverlapped, null, "OffsetLow", 7);
			Console.WriteLine("NativeOverlapped.OffsetLow after setting 7: " + Call("GetFieldValue", lOverlapped, null, "OffsetLow"));
			Call("ObjectDestroy", lBuilder);

			Call("SetUserPath", AppDomain.CurrentDomain.BaseDirectory);
			Call("LoadAssembly", "CrossTalkWPF.dll");
			Console.WriteLine("CrossTalkWPF version: " + Call("GetAsmVersion", "CrossTalkWPF"));
			SetEventHandler((aObjPtr, aEventID, aEventArgs) => Console.WriteLine("Event " + aEventID + " from object 0x" + aObjPtr.ToString("X") + ": " + Show(aEventArgs)));
			var lThread = Create("CrossTalkWPF.STAThread", 0, null);
			Call("SetEvent", lThread, "Run", 1);
			Call("MethodCall", lThread, null, "Start", Crc32.Get("Boolean:"), new List<object> { false });
			Call("MethodCall", lThread, null, "Join", 0, null);
			Console.WriteLine("STAThread joined");
		}

		public static HostRef Create(string aTypeName, int aCtorID, List<object> aParams)
		{
			var lRef = new HostRef(mNextPointer++);
			Call("ObjectCreate", lRef.Pointer, aTypeName, aCtorID, aParams);
			return lRef;
		}

		/// <summary>
		/// Runs one call through Execute and returns its result, or throws with the exception chain
		/// that came back.
		/// </summary>
		public static object Call(string aName, params object[] aArgs)
		{
			List<object> lValues;
			var lCode = Execute(aName, aArgs, out lValues);

			if (lCode != ResultCodes.OK)
			{
				throw new Exception(aName + " failed with " + lCode + ": " + string.Join(" / ", lValues));
			}

			return lValues == null ? null : lValues[0];
		}

		/// <summary>
		/// Encodes the call, runs it through Execute and reads back what it wrote up to End: the
		/// result, or the exception chain. oValues is null when Execute gave no stream.
		/// </summary>
		public static short Execute(string aName, object[] aArgs, out List<object> oValues)
		{
			var lIn = new MemoryStream();
			var lWriter = new CTStreamWriter(lIn);
			lWriter.Write(aName);

			foreach (var lArg in aArgs)
			{
				var lRef = lArg as HostRef;

				if (lRef == null)
				{
					lWriter.Write(lArg);
				}
				else
				{
					lIn.WriteByte(DataTypes.Object);
					lIn.Write(BitConverter.GetBytes(lRef.Pointer), 0, 8);
				}
			}

			lWriter.WriteEnd();
			lIn.Position = 0;

			Stream lOut;
			var lCode = Right.Execute(lIn, out lOut);
			oValues = null;

			if (lOut != null)
			{
				lOut.Position = 0;
				oValues = ReadList(lOut);
			}

			return lCode;
		}

		/// <summary>
		/// Reads values up to End. NewObject is linked to a new host pointer, and Object comes back
		/// as the host's handle; the reader takes every other tag.
		/// </summary>
		public static List<object> ReadList(Stream aStream)
		{
			var lList = new List<object>();
			object lValue;

			while ((lValue = Read(aStream)) != mEnd)
			{
				lList.Add(lValue);
			}

			return lList;
		}

		private static object Read(Stream aStream)
		{
			var lTag = aStream.ReadByte();
			var lBytes = new byte[8];

			switch (lTag)
			{
				case DataTypes.End: return mEnd;

				case DataTypes.ObjectList: return ReadList(aStream);

				case DataTypes.Object:
					aStream.Read(lBytes, 0, 8);
					return new HostRef(BitConverter.ToUInt64(lBytes, 0));

				case DataTypes.NewObject:
					aStream.Read(lBytes, 0, 8);
					var lRef = new HostRef(mNextPointer++);
					Call("LinkDelphiObject", BitConverter.ToUInt64(lBytes, 0), lRef.Pointer);
					return lRef;
			}

			aStream.Position--;
			return new CTStreamReader(aStream).Read();
		}

		private static string Show(object aValue)
		{
			var lList = aValue as List<object>;

			if (lList != null)
			{
				return "[" + string.Join(", ", lList.Select(Show)) + "]";
			}

			return aValue == null ? "null" : aValue.ToString();
		}

		/// <summary>
		/// Gives Right a pointer to OnEvent, which hands each event's object pointer, ID and decoded
		/// arguments to aOnEvent. The delegate must be of the type that Events casts the pointer back
		/// to.
		/// </summary>
		public static void SetEventHandler(Action<UInt64, int, List<object>> aOnEvent)
		{
			mOnEvent = aOnEvent;
			var lType = typeof(Events).GetNestedType("DelphiCallbackDelegate", BindingFlags.NonPublic);
			mCallback = Delegate.CreateDelegate(lType, typeof(Program).GetMethod("OnEvent", BindingFlags.NonPublic | BindingFlags.Static));
			Call("SetEventHandler", Marshal.GetFunctionPointerForDelegate(mCallback));
		}

		private static void OnEvent(UInt64 aObjPtr, int aEventID, UInt64 aParams, int aParamsSize)
		{
			var lBytes = new byte[aParamsSize];
			Marshal.Copy(new IntPtr((long)aParams), lBytes, 0, aParamsSize);
			mOnEvent(aObjPtr, aEventID, (List<object>)ReadList(new MemoryStream(lBytes))[0]);
		}
	}
}
