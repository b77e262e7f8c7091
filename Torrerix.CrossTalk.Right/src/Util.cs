/*
 * Reflection and support helpers for Right. Lookups resolve a type from an instance, or by name
 * across loaded assemblies, and then find properties, fields or overloads. Overloads are told
 * apart by a CRC-32 of their parameter type names, and integers from the host are turned into enum
 * values before invocation. HandleException turns any failure into a result code and an error
 * stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Torrerix.CrossTalk.Right
{
	public static class Util
	{
		/// <summary>
		/// Writes each exception's type name and message, outermost first, ending with End.
		/// TargetInvocationException wrappers, one for the call to Right and one more for a call it
		/// makes by reflection, are skipped so the host sees the real exception.
		/// </summary>
		public static short HandleException(Exception aEx, out Stream oResultStream)
		{
            // The code is taken before unwrapping, so a CTException thrown inside a reflected call
            // arrives wrapped and yields GenericException.
            short lResultCode = ResultCodes.GenericException;

			if (aEx is CTException)
			{
				lResultCode = ((CTException)aEx).ResultCode;
			}

			while (aEx is TargetInvocationException)
			{
				aEx = aEx.InnerException;
			}

			oResultStream = new MemoryStream();
			var lWriter = new CTStreamWriter(oResultStream);
			while (aEx != null)
			{
				lWriter.Write(aEx.GetType().FullName);
				lWriter.Write(aEx.Message);
				aEx = aEx.InnerException;
			}

			lWriter.WriteEnd();

			return lResultCode;
		}

		public static void CheckArrayBounds(int aSrcStart, int aSrcLength, int aDestStart, int aDestLength, int aRequestedLength)
		{
			if (aRequestedLength > aSrcLength)
			{
				throw new ECTException("Array: Requested length longer than source array length.");
			}

			// E.g. copying 4 items from start 2 of a 5-item source throws, since 2 + 4 > 5.
			if (aSrcStart + aRequestedLength > aSrcLength || aDestStart + aRequestedLength > aDestLength)
			{
				throw new ECTException("Array: Bounds check failure.");
			}
		}

        public static object ConvertToEnum(Type aType, object aValue)
        {
            // Enum.ToObject accepts integral values; any other input for an enum type throws.
            if (aType.IsEnum) return Enum.ToObject(aType, aValue);
            return aValue;
        }

        public static void ConvertToEnums(ParameterInfo[] aParams, List<object> aValues)
        {
            foreach (var lParam in aParams)
            {
                // Values are replaced in place, so aValues needs at least one entry per parameter.
                aValues[lParam.Position] = ConvertToEnum(lParam.ParameterType, aValues[lParam.Position]);
            }
        }

		public static Type FindType(string aTypeName)
		{
			Type lTypeInfo = null;
			foreach (var lAsm in AppDomain.CurrentDomain.GetAssemblies())
			{
				// The lookup ignores case and needs a namespace-qualified name. The first loaded
				// assembly that has the type wins, and null is returned if none does.
				lTypeInfo = lAsm.GetType(aTypeName, false, true);
				if (lTypeInfo != null)
				{
					break;
				}
			}

			return lTypeInfo;
		}

        public static int ParamsHashCode(ParameterInfo[] aParams)
        {
            // Parameter types Int32 and String give the text "Int32:String:" to hash. An empty
            // list returns 0, the same value Crc32.Get gives for an empty string.
            if (aParams.Length == 0) return 0;
            var lSb = new StringBuilder();

            foreach (var lParam in aParams)
            {
                lSb.Append(lParam.ParameterType.Name + ":");
            }

            return Crc32.Get(lSb.ToString());
        }

		public static Type[] GetTypes(List<object> aParams)
		{
			if (aParams == null)
			{
				return new Type[] {};
			}

			var lTypes = new List<Type>();

			foreach (var lParam in aParams)
			{
				// A null argument has no type and throws here.
				lTypes.Add(lParam.GetType());
			}

			return lTypes.ToArray();
		}

        public static Type GetType(object aObj, string aClassName)
        {
            if (aObj == null)
            {
                return FindType(aClassName);
            }

            return aObj.GetType();
        }

		public static PropertyInfo GetPropInfo(object aObj, string aClassName, string aName, List<object> aParams)
		{
            // The empty type array from null aParams finds a non-indexed property.
            var lInfo = GetType(aObj, aClassName).GetProperty(aName, GetTypes(aParams));

			if (lInfo == null)
			{
				throw new ECTException("Property not found: " + aName);
			}

			return lInfo;
		}

		public static FieldInfo GetFieldInfo(object aObj, string aClassName, string aName)
		{
            var lInfo = GetType(aObj, aClassName).GetField(aName);

			if (lInfo == null)
			{
				throw new ECTException("Field not found: " + aName);
			}

			return lInfo;
		}
	}
}
