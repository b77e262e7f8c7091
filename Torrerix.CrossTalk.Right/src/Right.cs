/*
 * Acts as the call target for the host. Execute decodes a method name and its arguments from a
 * stream, invokes the public static method of Right with that name and writes any non-null result
 * back; a failure becomes a result code plus an error stream. The callable methods create and
 * destroy tracked objects, read and write members by reflection, call methods, wire events and
 * copy byte arrays. An evaluation time limit, checked on each Execute, is lifted by a std or pro
 * licence key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Torrerix.CrossTalk.Right;

namespace Torrerix.CrossTalk.Right
{
	public static class Right
	{
        public enum EditionType
        {
            Eval = 0,
            Std = 1,
            Pro = 2
        }

        internal static readonly int mBD = 2126;
        private static EditionType mEdition = EditionType.Eval;
        private static bool mIsIDE = false;
        private static DateTime mStartTime = DateTime.Now;
        private static TimeSpan mEvalTime = new TimeSpan(0, 2, 0);

        public static int Ping()
        {
            return 42;
        }

        public static void SetUserPath(string aPath)
        {
            Global.UserPath = aPath;
        }

        public static void LoadAssemblyFromGAC(string aAsmName)
        {
            Assembly.Load(aAsmName);
        }

        static Right()
        {
            mIsIDE = System.Diagnostics.Process.GetCurrentProcess().ProcessName.ToLower() == "bds";
            if (mBD == int.MaxValue - 25) { mBD = (int)(System.DateTime.Now - new System.DateTime(2016, 1, 1)).TotalDays; }
        }

        private static void KloochCheck()
        {
            // Calls fail once mEvalTime has passed since class initialization, two minutes by
            // default, unless mIsIDE is set; TimeSpan.MaxValue turns the check off.
            if (mEvalTime < TimeSpan.MaxValue && (DateTime.Now - mStartTime) > mEvalTime && mIsIDE == false)
            {
                throw new ECTException("This is an evaluation version of CrossTalk. The permitted evaluation session time has elapsed.");
            }
        }

        public static Int16 Execute(System.IO.Stream aInStream, out System.IO.Stream oResultStream)
        {
            oResultStream = null;
            try
            {
                KloochCheck();

				var lReader = new CTStreamReader(aInStream);

				// The first value must be a string naming the method; the values after it, up to
				// End, are its arguments.
				string lFuncName = (string)lReader.Read();
                var lParams = lReader.ReadMultiple();

				// Name matching ignores case; two public static methods of Right with the same
				// name make GetMethod throw, which ends in GenericException.
				var lMethodInfo = typeof(Right).GetMethod(lFuncName, BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.IgnoreCase);

				if (lMethodInfo == null)
				{
					throw new CTException(ResultCodes.Exec_MethodNotFound, "Method not found: " + lFuncName);
				}

                // The argument count and types must fit the method's parameters. Exceptions from
                // the method arrive wrapped in TargetInvocationException, which HandleException
                // unwraps.
                var lResult = lMethodInfo.Invoke(null, lParams.ToArray());

                // For a void method or a null result, oResultStream stays null and the code is OK.
                if (lResult != null)
                {
                    oResultStream = new MemoryStream();
                    var lWriter = new CTStreamWriter(oResultStream);
                    lWriter.Write(lResult);
                    lWriter.WriteEnd();
                }
			}
			catch (Exception lEx)
			{
				return Util.HandleException(lEx, out oResultStream);
			}

			return ResultCodes.OK;
		}

        public static void SetEvalDebug(int aSec)
        {
            // Can only shorten the limit; a value larger than the current one is ignored.
            if (aSec < mEvalTime.TotalSeconds)
            {
                mEvalTime = TimeSpan.FromSeconds(aSec);
            }
        }

        public static void SetLicenseKey(string aName, int aSerialNumber, string aLicenseKey)
        {
            var lRet = Torrerix.Core.Klooch.Klooch.SetLicense(aName, aSerialNumber, aLicenseKey, "CrossTalk", 2);

            // A null result from SetLicense leaves the edition and the limit unchanged.
            if (lRet == null)
            {
                return;
            }

            if (int.Parse(lRet[1]) < mBD)
            {
                throw new Exception("License key is expired.");
            }

            var lEdition = lRet[0].ToLower();

            // Any edition text other than std or pro, in any letter case, resets the edition to
            // Eval.
            mEdition = EditionType.Eval;

            if (lEdition == "std") { mEdition = EditionType.Std; }
            else if (lEdition == "pro") { mEdition = EditionType.Pro; }

            if (mEdition != EditionType.Eval) { mEvalTime = TimeSpan.MaxValue; }
        }

        public static void LoadAssembly(string aAsmPathName)
		{
            // A file with the same name in Global.UserPath takes precedence over aAsmPathName;
            // Path.Combine throws if SetUserPath was never called.
            string lPath = Path.Combine(Global.UserPath, Path.GetFileName(aAsmPathName));

            if (File.Exists(lPath))
            {
                aAsmPathName = lPath;
            }

			Assembly.LoadFrom(aAsmPathName);
		}

		public static unsafe void CopyToDelphiArray(object aObj, IntPtr aDelphiArray, int aDelphiArrayLength, int aSrcStart, int aDestStart, int aLength)
		{
			byte[] lSource = aObj as byte[];

			// -1 means the whole source; e.g. copying a 10-byte source to offset 5 of a 12-byte
			// destination fails the bounds check, since 5 + 10 > 12.
			aLength = (aLength == -1 ? lSource.Length : aLength);
			Util.CheckArrayBounds(aSrcStart, lSource.Length, aDestStart, aDelphiArrayLength, aLength);
			byte* lDestPtr = (byte*)aDelphiArray.ToPointer();

			for (int i = 0 ; i < aLength ; i++)
			{
				lDestPtr[aDestStart + i] = lSource[aSrcStart + i];
			}
		}

		public static unsafe void CopyFromDelphiArray(IntPtr aDelphiArray, int aDelphiArrayLength, object aObj, int aSrcStart, int aDestStart, int aLength)
		{
			byte[] lDest = aObj as byte[];

			aLength = (aLength == -1 ? aDelphiArrayLength : aLength);
			Util.CheckArrayBounds(aSrcStart, aDelphiArrayLength, aDestStart, lDest.Length, aLength);
			byte* lSrcPtr = (byte*)aDelphiArray.ToPointer();

			for (int i = 0 ; i < aLength ; i++)
			{
				lDest[aDestStart + i] = lSrcPtr[aSrcStart + i];
			}
		}

        public static object GetPropValue(object aObj, string aClassName, string aName, List<object> aParams)
		{
            var lPropInfo = Util.GetPropInfo(aObj, aClassName, aName, aParams);
			// aParams holds the index arguments of an indexed property; null reads a plain
			// property.
			return lPropInfo.GetValue(aObj, aParams == null ? null : aParams.ToArray());
		}

        public static void SetPropValue(object aObj, string aClassName, string aName, object aValue, List<object> aParams)
		{
            var lPropInfo = Util.GetPropInfo(aObj, aClassName, aName, aParams);
            lPropInfo.SetValue(aObj, Util.ConvertToEnum(lPropInfo.PropertyType, aValue), aParams == null ? null : aParams.ToArray());            
		}

        public static object GetFieldValue(object aObj, string aClassName, string aName)
        {
            var lFieldInfo = Util.GetFieldInfo(aObj, aClassName, aName);
            return lFieldInfo.GetValue(aObj);
        }

        public static void SetFieldValue(object aObj, string aClassName, string aName, object aValue)
        {
            var lFieldInfo = Util.GetFieldInfo(aObj, aClassName, aName);
            lFieldInfo.SetValue(aObj, Util.ConvertToEnum(lFieldInfo.FieldType, aValue));            
        }

        public static void ObjectCreate(UInt64 aPtr, string aTypeName, int aCtorID, List<object> aParams)
        {
            var lType = Util.FindType(aTypeName);
			if (lType == null)
			{
				throw new ECTException("Type not found: " + aTypeName);
			}

            // In the std edition, only types from GAC assemblies may be created, and DataSet
            // subclasses are refused.
            if (mEdition == EditionType.Std)
            {
                if (lType.Assembly.GlobalAssemblyCache == false)
                {
                    throw new ECTException("Pro edition required for non GAC assemblies.");
                }
                if (lType.IsSubclassOf(typeof(System.Data.DataSet)))
                {
                    throw new ECTException("Pro edition required for System.Data.DataSet.");
                }
            }
            
            object lInst = null;

            // Null aParams selects the public parameterless constructor. Otherwise aCtorID must
            // equal Util.ParamsHashCode of the wanted constructor, so an empty list matches ID 0.
            if (aParams == null)
			{
				lInst = Activator.CreateInstance(lType);
			}
			else
			{
                foreach (var lCtor in lType.GetConstructors())
                {
                    var lParams = lCtor.GetParameters();

                    // The ID covers only short type names, so constructors whose parameter types
                    // differ only by namespace share an ID, and the first one listed wins.
                    if (aCtorID == Util.ParamsHashCode(lParams))
                    {
                        Util.ConvertToEnums(lParams, aParams);
                        lInst = lCtor.Invoke(aParams.ToArray());
                        break;
                    }
                }

                if (lInst == null)
                {
                    throw new ECTException("Constructor not found.");
                }
            }
            
			ObjectTracker.Add(lInst, aPtr);
		}

		public static void ObjectDestroy(object aObj)
		{
			// Remove throws for an untracked object, in which case Dispose is never reached.
			ObjectTracker.Remove(aObj);
			var lDisposable = aObj as IDisposable;
			if (lDisposable != null)
			{
				lDisposable.Dispose();
			}
		}

        public static void LinkDelphiObject(UInt64 aID, UInt64 aPtr)
        {
            ObjectTracker.LinkDelphiObject(aID, aPtr);
        }

        public static List<object> MethodCall(object aObj, string aClassName, string aMethodName, int aMethodID, List<object> aParams)
		{
            Type lType;

			if (aObj == null)
			{
                lType = Util.FindType(aClassName);
            }
			else
			{
                lType = aObj.GetType();
			}

            MethodInfo lMethod = null;
            ParameterInfo[] lParams = null;

			if (aParams == null)
			{
                lMethod = lType.GetMethod(aMethodName, new Type[] { });
                lParams = lMethod.GetParameters();
            }
			else
			{
				foreach (var lMI in lType.GetMethods())
				{
                    lParams = lMI.GetParameters();

                    // Method names match case-sensitively here, and the overload is chosen by the
                    // same parameter-type ID that ObjectCreate uses.
                    if (lMI.Name == aMethodName && aMethodID == Util.ParamsHashCode(lParams))
                    {
						lMethod = lMI;
                        Util.ConvertToEnums(lParams, aParams);
                        break;
                    }
                }

                if (lMethod == null)
                {
                    throw new ECTException("Method not found: " + aMethodName);
                }
            }

            var lResult = new List<object>();
			object[] lParamsToPass = aParams == null ? new object[0] : aParams.ToArray();
            // Invoke writes ref and out results back into lParamsToPass, which is why that array,
            // not aParams, is read afterwards.
            var lInvokeResult = lMethod.Invoke(aObj, lParamsToPass);

			// The return value comes first, then each ref or out argument by position; e.g. a
			// static Int32.TryParse call with "42" returns [true, 42].
			if (lMethod.ReturnType != typeof(void))
			{
				lResult.Add(lInvokeResult);
			}

			foreach (var lParam in lParams)
			{
				if (lParam.ParameterType.IsByRef || lParam.IsOut)
				{
					lResult.Add(lParamsToPass[lParam.Position]);
				}
			}

            // The result is null for a void method without ref arguments, so Execute writes no
            // result stream.
            if (lResult.Count <= 0)
			{
				return null;
			}

			return lResult;
		}

		public static void SetEvent(object aObj, string aName, int aID)
		{
            Events.SetEvent(aObj, aName, aID);
		}

		public static void SetEventHandler(IntPtr aPtr)
		{
            Events.SetEventHandler(aPtr);
		}

        public static string GetAsmVersion(string aAsm)
        {
            // The trailing comma stops a prefix match such as System against System.Core. Single
            // throws when no loaded assembly matches or more than one does, and ToString(3) gives
            // major.minor.build.
            return AppDomain.CurrentDomain.GetAssemblies().Single(q => q.FullName.StartsWith(aAsm + ",")).GetName().Version.ToString(3);
        }
    }
}
