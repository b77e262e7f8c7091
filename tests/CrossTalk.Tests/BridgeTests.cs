/*
 * Runs the CrossTalk bridge end to end. Each job goes through the host program's Call, Create or
 * Execute helpers, which encode a request, pass it to Right.Execute and decode the reply. The
 * tests then check the .NET side through ObjectTracker and Sample. Instances come back as HostRef
 * handles whose Pointer finds the tracked object again. A failed job yields a result code and a
 * value list: the exception's type name first, then its message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Torrerix.CrossTalk.Right;
using Xunit;
using static CrossTalkHost.Program;

namespace CrossTalk.Tests
{
	/// <summary>
	/// Each job runs through Right.Execute, with the example host's encoding and linking.
	/// </summary>
	public class BridgeTests
	{
		/// <summary>
		/// Sent whenever no instance is given, so static members and constructors are looked up on
		/// Sample.
		/// </summary>
		private static readonly string mSample = typeof(Sample).FullName;

		private static object ObjectOf(HostRef aRef)
		{
			return ObjectTracker.ByPointer(aRef.Pointer).Object;
		}

		/// <summary>
		/// Asserts the exact result code and returns the reply values, where index 1 is the error
		/// message.
		/// </summary>
		private static List<object> Fails(short aCode, string aName, params object[] aArgs)
		{
			List<object> lValues;
			Assert.Equal(aCode, Execute(aName, aArgs, out lValues));
			return lValues;
		}

		/// <summary>
		/// A null object makes a static call on Sample, and a null signature sends 0 and no
		/// argument list, for parameterless methods. Otherwise the signature is the Crc32 of each
		/// type name followed by a colon, so "Int32:Int32:" picks Add(int,int) rather than
		/// Add(string,string).
		/// </summary>
		private static object Method(object aObj, string aName, string aTypes, params object[] aArgs)
		{
			return Call("MethodCall", aObj, aObj == null ? mSample : null, aName, aTypes == null ? 0 : Crc32.Get(aTypes), aTypes == null ? null : new List<object>(aArgs));
		}

		[Fact]
		public void DispatchAnswersPingAndReportsFailures()
		{
			Assert.Equal(42, Call("Ping"));
			// An unknown job name fails at dispatch with Exec_MethodNotFound and a CTException. An
			// exception thrown inside the called method comes back as GenericException with its
			// own type and message.
			Assert.Equal(new List<object> { typeof(CTException).FullName, "Method not found: Nope" }, Fails(ResultCodes.Exec_MethodNotFound, "Nope"));
			Assert.Equal(new List<object> { typeof(InvalidOperationException).FullName, "boom" }, Fails(ResultCodes.GenericException, "MethodCall", null, mSample, "Fail", 0, null));

			Stream lOut;
			// A request stream built by hand, not by the host encoder, must come back as
			// GenericException.
			Assert.Equal(ResultCodes.GenericException, Right.Execute(new MemoryStream(new byte[] { DataTypes.String, 4, 0, 0, 0, 80, 105, 110, 103, 99 }), out lOut));
		}

		[Fact]
		public void EveryTagTravelsBothWays()
		{
			var lLinked = Create(mSample, 0, null);
			var lSent = new List<object> { (byte)1, (sbyte)-2, (short)-3, (ushort)4, -5, 6u, -7L, 8UL, 1.5f, 2.25, 3.75m, 'c', true, "text ü", new IntPtr(-9), new UIntPtr(10), null, new List<object> { 1, new List<object>() }, SmallKind.A, ObjectOf(lLinked) };
			// params wraps lSent as the one argument, so the reply's first item is the echoed
			// list.
			var lBack = (List<object>)((List<object>)Method(null, "Echo", "List`1:", lSent))[0];

			for (int i = 0; i < 18; i++)
			{
				Assert.Equal(lSent[i], lBack[i]);
			}
			// An enum returns as its underlying value, so SmallKind.A comes back as byte 3.
			Assert.Equal((byte)3, lBack[18]);
			// An object that is already linked returns its existing handle.
			Assert.Equal(lLinked.Pointer, ((HostRef)lBack[19]).Pointer);

			var lNew = (HostRef)((List<object>)Method(lLinked, "Child", null))[0];
			Assert.NotEqual(lLinked.Pointer, lNew.Pointer);
			Assert.IsType<Sample>(ObjectOf(lNew));
		}

		[Fact]
		public void ObjectsAreCreatedLinkedAndDestroyed()
		{
			// The constructor is chosen by its signature, and argument 1 converts to
			// SampleKind.Big.
			var lRef = Create(mSample, Crc32.Get("Int32:SampleKind:"), new List<object> { 3, 1 });
			Assert.Equal(SampleKind.Big, ((Sample)ObjectOf(lRef)).Kind);

			var lChild = (HostRef)((List<object>)Method(lRef, "Child", null))[0];
			var lChildObj = (Sample)ObjectOf(lChild);
			// Child copies Kind and adds one to Count, so 3 becomes 4.
			Assert.Equal(4, Call("GetFieldValue", lChild, null, "Count"));

			// Destroying a handle calls Dispose and unlinks the object, so later lookups through
			// that handle fail.
			Call("ObjectDestroy", lChild);
			Assert.True(lChildObj.Disposed);
			Assert.Equal("Unable to locate object instance.", Fails(ResultCodes.GenericException, "GetFieldValue", lChild, null, "Count")[1]);
			Assert.Equal("Type not found: Nowhere.Type", Fails(ResultCodes.GenericException, "ObjectCreate", 1UL, "Nowhere.Type", 0, null)[1]);
			Assert.Equal("Constructor not found.", Fails(ResultCodes.GenericException, "ObjectCreate", 1UL, mSample, 1, new List<object> { 1 })[1]);
		}

		[Fact]
		public void MethodsAreCalledByOverloadWithRefAndOutValues()
		{
			var lRef = Create(mSample, 0, null);

			Assert.Equal(new List<object> { "int 5" }, Method(lRef, "Add", "Int32:Int32:", 2, 3));
			Assert.Equal(new List<object> { "string ab" }, Method(lRef, "Add", "String:String:", "a", "b"));
			Assert.Equal(new List<object> { 14 }, Method(null, "Twice", "Int32:", 7));
			// The list holds the return value, then each ref or out value in order: 7 % 2 = 1, 7 /
			// 2 = 3, "t7".
			Assert.Equal(new List<object> { 1, 3, "t7" }, Method(lRef, "Split", "Int32:Int32&:String&:", 7, 0, null));
			Assert.Null(Method(lRef, "Touch", null));
			Assert.Equal(1, ((Sample)ObjectOf(lRef)).Count);
			// A signature matching no overload fails even though the name exists.
			Assert.Equal("Method not found: Add", Fails(ResultCodes.GenericException, "MethodCall", lRef, null, "Add", 1, new List<object> { 1 })[1]);
		}

		[Fact]
		public void PropertiesAndFieldsAreReadAndWritten()
		{
			var lRef = Create(mSample, 0, null);

			Call("SetPropValue", lRef, null, "Kind", 1, null);
			Assert.Equal(1, Call("GetPropValue", lRef, null, "Kind", null));
			Call("SetPropValue", lRef, null, "Item", 9, new List<object> { 2 });
			Assert.Equal(9, Call("GetPropValue", lRef, null, "Item", new List<object> { 2 }));
			Call("SetFieldValue", lRef, null, "Count", 5);
			Assert.Equal(5, Call("GetFieldValue", lRef, null, "Count"));
			Assert.Equal("Property not found: Size", Fails(ResultCodes.GenericException, "GetPropValue", lRef, null, "Size", null)[1]);
			Assert.Equal("Field not found: Size", Fails(ResultCodes.GenericException, "SetFieldValue", lRef, null, "Size", 1)[1]);
		}

		[Fact]
		public void AssembliesLoadFromTheUserPathAndTheGAC()
		{
			Call("SetUserPath", AppDomain.CurrentDomain.BaseDirectory);
			// The directory given does not exist, yet the load is expected to succeed from the
			// user path set above.
			Call("LoadAssembly", "/nowhere/CrossTalkWPF.dll");
			Assert.Equal("1.0.0", Call("GetAsmVersion", "CrossTalkWPF"));

			Fails(ResultCodes.GenericException, "GetAsmVersion", "System.Runtime.Caching");
			Call("LoadAssemblyFromGAC", "System.Runtime.Caching, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
			Assert.Equal("4.0.0", Call("GetAsmVersion", "System.Runtime.Caching"));
		}

		[Fact]
		public void BytesAreCopiedToAndFromHostMemory()
		{
			var lSource = (HostRef)((List<object>)Method(null, "Bytes", "Int32:", 4))[0];
			var lDest = (HostRef)((List<object>)Method(null, "Bytes", "Int32:", 4))[0];
			var lLong = (HostRef)((List<object>)Method(null, "Bytes", "Int32:", 8))[0];
			var lMemory = Marshal.AllocHGlobal(8);
			try
			{
				// The arguments are array, memory, memory length, source index, destination index
				// and count. A count of -1 copies everything, so memory becomes 1..8.
				Call("CopyToDelphiArray", lLong, lMemory, 8, 0, 0, -1);
				Call("CopyToDelphiArray", lSource, lMemory, 4, 0, 0, -1);
				Marshal.WriteByte(lMemory, 0, 9);
				Call("CopyFromDelphiArray", lMemory, 4, lDest, 0, 0, -1);
				Assert.Equal(new byte[] { 9, 2, 3, 4 }, (byte[])ObjectOf(lDest));
				// Bytes 7 and 8 from lLong index 6 land at memory index 1, giving 9,7,8,4,5,6,7,8.
				// The next copy moves them to lDest index 2.
				Call("CopyToDelphiArray", lLong, lMemory, 4, 6, 1, 2);
				Call("CopyFromDelphiArray", lMemory, 4, lDest, 1, 2, 2);
				Assert.Equal(new byte[] { 9, 2, 7, 8 }, (byte[])ObjectOf(lDest));

				// Bounds are checked against the declared memory length of 4, not the 8 bytes
				// allocated, so index 2 plus 4 bytes overflows.
				Assert.Equal("Array: Requested length longer than source array length.", Fails(ResultCodes.GenericException, "CopyToDelphiArray", lSource, lMemory, 4, 0, 0, 5)[1]);
				Assert.Equal("Array: Bounds check failure.", Fails(ResultCodes.GenericException, "CopyToDelphiArray", lSource, lMemory, 4, 0, 2, -1)[1]);
				Assert.Equal("Array: Bounds check failure.", Fails(ResultCodes.GenericException, "CopyFromDelphiArray", lMemory, 4, lDest, 2, 0, -1)[1]);
				// The refused copies wrote nothing.
				Assert.Equal(new byte[] { 9, 7, 8, 4, 5, 6, 7, 8 }, Enumerable.Range(0, 8).Select(i => Marshal.ReadByte(lMemory, i)));
				Assert.Equal(new byte[] { 9, 2, 7, 8 }, (byte[])ObjectOf(lDest));
			}
			finally
			{
				Marshal.FreeHGlobal(lMemory);
			}
		}

		[Fact]
		public void RefusedKeyKeepsEvalAndTheShortenedLimitRefusesCalls()
		{
			// A fresh AppDomain has its own static Right state, so the refused key and shortened
			// limit stay out of other tests. Results cross back through SetData.
			var lDomain = AppDomain.CreateDomain("eval", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				lDomain.DoCallBack(EvalRun);
				Assert.Equal("Eval", lDomain.GetData("edition"));
				Assert.Equal(ResultCodes.GenericException, lDomain.GetData("code"));
				Assert.Equal("This is an evaluation version of CrossTalk. The permitted evaluation session time has elapsed.", lDomain.GetData("message"));
			}
			finally
			{
				AppDomain.Unload(lDomain);
			}
		}

		private static void EvalRun()
		{
			// Klooch refuses every key, so the private mEdition field stays Eval.
			Call("SetLicenseKey", "Name", 1, "KEY-1234");
			AppDomain.CurrentDomain.SetData("edition", typeof(Right).GetField("mEdition", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null).ToString());
			Call("SetEvalDebug", 0);
			List<object> lValues;
			AppDomain.CurrentDomain.SetData("code", Execute("Ping", new object[0], out lValues));
			AppDomain.CurrentDomain.SetData("message", lValues[1]);
		}
	}

	/// <summary>
	/// One callback for the process, so the event tests run one after the other.
	/// </summary>
	public class EventTests
	{
		private static UInt64 mObjPtr;
		private static int mEventID;
		private static List<object> mArgs;
		private static ApartmentState mApartment;
		private static bool mBackground;
		private static int mThreadID;

		/// <summary>
		/// xUnit builds an instance per test, so the handler is set again before each one.
		/// </summary>
		public EventTests()
		{
			SetEventHandler(OnEvent);
		}

		private static void OnEvent(UInt64 aObjPtr, int aEventID, List<object> aArgs)
		{
			// The fields are set only after this delay, so asserting right after a call proves
			// that the call waited for the handler.
			Thread.Sleep(200);
			mArgs = aArgs;
			mObjPtr = aObjPtr;
			mEventID = aEventID;
			mApartment = Thread.CurrentThread.GetApartmentState();
			mBackground = Thread.CurrentThread.IsBackground;
			mThreadID = Thread.CurrentThread.ManagedThreadId;
		}

		[Fact]
		public void FiringAnEventCallsTheHostBack()
		{
			var lRef = Create(typeof(Sample).FullName, 0, null);
			Call("SetEvent", lRef, "Changing", 7);
			// Raise calls Changing synchronously with cancel false, so the host receives {5,
			// false}.
			Call("MethodCall", lRef, null, "Raise", Crc32.Get("Int32:"), new List<object> { 5 });

			Assert.Equal(lRef.Pointer, mObjPtr);
			Assert.Equal(7, mEventID);
			Assert.Equal(new List<object> { 5, false }, mArgs);
		}

		[Fact]
		public void STAThreadRunsItsHandlersAndJoinWaitsForThem()
		{
			Call("SetUserPath", AppDomain.CurrentDomain.BaseDirectory);
			Call("LoadAssembly", "CrossTalkWPF.dll");
			var lRef = Create("CrossTalkWPF.STAThread", 0, null);
			Call("SetEvent", lRef, "Run", 2);
			// The handler must run on a background STA thread that is not the test thread, with
			// the thread object as the first argument.
			Call("MethodCall", lRef, null, "Start", Crc32.Get("Boolean:"), new List<object> { true });
			Call("MethodCall", lRef, null, "Join", 0, null);

			Assert.Equal(2, mEventID);
			Assert.Equal(lRef.Pointer, ((HostRef)mArgs[0]).Pointer);
			Assert.Equal(ApartmentState.STA, mApartment);
			Assert.True(mBackground);
			Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, mThreadID);
		}
	}
}
