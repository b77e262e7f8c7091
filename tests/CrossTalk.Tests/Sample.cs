/*
 * Gives the bridge tests one .NET type covering the member kinds they reach: overloads, static
 * methods, ref and out parameters, an enum property, an indexer, a public field, an event with a
 * ref argument, and a Dispose that leaves a visible flag.
 */
using System;
using System.Collections.Generic;

namespace CrossTalk.Tests
{
	public enum SampleKind { None, Big }

	public enum SmallKind : byte { A = 3 }

	public delegate void ChangingHandler(int aValue, ref bool aCancel);

	/// <summary>
	/// A .NET type for the host to create and call through the bridge.
	/// </summary>
	public class Sample : IDisposable
	{
		public int Count;
		public bool Disposed;
		/// <summary>
		/// Backs the indexer, so valid indexes are 0 to 3.
		/// </summary>
		private int[] mCells = new int[4];

		public Sample() { }

		public Sample(int aCount, SampleKind aKind) { Count = aCount; Kind = aKind; }

		public SampleKind Kind { get; set; }

		public int this[int aIndex] { get { return mCells[aIndex]; } set { mCells[aIndex] = value; } }

		public event ChangingHandler Changing;

		public string Add(int aA, int aB) { return "int " + (aA + aB); }

		public string Add(string aA, string aB) { return "string " + aA + aB; }

		public static int Twice(int aValue) { return aValue * 2; }

		/// <summary>
		/// For 7, half is 3, text is "t7" and the result is 1.
		/// </summary>
		public int Split(int aValue, ref int aHalf, out string aText) { aHalf = aValue / 2; aText = "t" + aValue; return aValue % 2; }

		public void Touch() { Count++; }

		public Sample Child() { return new Sample(Count + 1, Kind); }

		/// <summary>
		/// Cell i holds i + 1, so Bytes(4) is 1,2,3,4.
		/// </summary>
		public static byte[] Bytes(int aLength) { var lBytes = new byte[aLength]; for (int i = 0; i < aLength; i++) lBytes[i] = (byte)(i + 1); return lBytes; }

		public static List<object> Echo(List<object> aValues) { return aValues; }

		public static void Fail() { throw new InvalidOperationException("boom"); }

		/// <summary>
		/// Returns whatever the handler left in the ref flag.
		/// </summary>
		public bool Raise(int aValue) { bool lCancel = false; Changing(aValue, ref lCancel); return lCancel; }

		public void Dispose() { Disposed = true; }
	}
}
