/*
 * Forwards .NET events to a native callback. SetEventHandler must run first to store the callback.
 * SetEvent then emits a handler that matches the event's delegate, packs all arguments into an
 * object array and calls NETEventFired with the tracked object's host pointer and the caller's
 * event ID. NETEventFired serializes the arguments and gives the native side a pinned buffer for
 * the length of the call.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace Torrerix.CrossTalk.Right
{
    public class Events
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void DelphiCallbackDelegate(UInt64 aObjPtr, int aEventID, UInt64 aParams, int aParamsSize);
        private static DelphiCallbackDelegate DelphiCallback;

        public static void SetEventHandler(IntPtr aPtr)
        {
            DelphiCallback = (DelphiCallbackDelegate)Marshal.GetDelegateForFunctionPointer(aPtr, typeof(DelphiCallbackDelegate));
        }

		/// <summary>
		/// aObj must already be in ObjectTracker with its pointer set, because the pointer is read
		/// once here and fixed into the emitted code.
		/// </summary>
		public static void SetEvent(object aObj, string aName, int aID)
		{
            EventInfo lEventInfo = aObj.GetType().GetEvent(aName);

            MethodInfo lEventInvoke = lEventInfo.EventHandlerType.GetMethod("Invoke");
            ParameterInfo[] lParams = lEventInvoke.GetParameters();

            DynamicMethod lDynMethod = new DynamicMethod
            (
                "",
                lEventInvoke.ReturnType,
                lParams.Select(q => q.ParameterType).ToArray()
            );

            ILGenerator lILGenerator = lDynMethod.GetILGenerator();
            lILGenerator.Emit(OpCodes.Ldc_I4, lParams.Length);
            lILGenerator.Emit(OpCodes.Newarr, typeof(object));
            var lLocal = lILGenerator.DeclareLocal(typeof(object[]));
            lILGenerator.Emit(OpCodes.Stloc, lLocal);

            foreach (var lParam in lParams)
            {
                lILGenerator.Emit(OpCodes.Ldloc, lLocal);
                lILGenerator.Emit(OpCodes.Ldc_I4, lParam.Position);
                // The dynamic method is static, so an argument's index equals the parameter's
                // position.
                lILGenerator.Emit(OpCodes.Ldarg, lParam.Position);

                // Only ref bool is supported: its value is read through the reference and boxed,
                // so changes made by the host are not written back.
                if (lParam.ParameterType.IsByRef == true)
                {
                    var lType = lParam.ParameterType.GetElementType();

                    if (lType == typeof(bool))
                        lILGenerator.Emit(OpCodes.Ldind_U1);
                    else
                        throw new Exception(lType.Name + " ref event issue. Contact support for newer build.");

                    if (lType.IsValueType == false)
                        throw new Exception("ref objects not supported in events.");

                    lILGenerator.Emit(OpCodes.Box, lType);
                }
                else
                {
                    // Value types are boxed so they fit into the object array; reference types are
                    // stored as they are.
                    if (lParam.ParameterType.IsValueType)
                        lILGenerator.Emit(OpCodes.Box, lParam.ParameterType);
                }

                lILGenerator.Emit(OpCodes.Stelem_Ref);
            }

            // Pushes NETEventFired's three arguments in order: pointer, event ID, argument array.
            lILGenerator.Emit(OpCodes.Ldc_I8, (Int64)ObjectTracker.ByObject(aObj).Pointer);
            lILGenerator.Emit(OpCodes.Ldc_I4, aID);
            lILGenerator.Emit(OpCodes.Ldloc, lLocal);

            MethodInfo lCallback = typeof(Events).GetMethod("NETEventFired", BindingFlags.Public | BindingFlags.Static);
            lILGenerator.Emit(OpCodes.Call, lCallback);

            lILGenerator.Emit(OpCodes.Ret);

            lEventInfo.AddEventHandler(aObj, lDynMethod.CreateDelegate(lEventInfo.EventHandlerType));
		}

        public static void NETEventFired(UInt64 aPtr, int aID, object[] aParams)
        {
            var lMemStream = new MemoryStream();
            var lWriter = new CTStreamWriter(lMemStream);
            lWriter.Write(aParams.ToList());
            lWriter.WriteEnd();

            // The buffer is pinned so its address stays valid during the callback and is freed
            // right after, so the native side must copy the data before returning. The length
            // passed is the stream's Length, because GetBuffer can return a longer array.
            var lHandle = GCHandle.Alloc(lMemStream.GetBuffer(), GCHandleType.Pinned);
            try
            {
                var lStreamPtr = lHandle.AddrOfPinnedObject();
                DelphiCallback(aPtr, aID, (UInt64)lStreamPtr.ToInt64(), (int)lMemStream.Length);
            }
            finally
            {
                lHandle.Free();
            }
        }
    }
}
