// Stand-in for the maker's licence-key check, which can't be had here. It refuses every key:
// SetLicense always returns null, so Right keeps the Eval edition and its evaluation limit.
namespace Torrerix.Core.Klooch
{
	public static class Klooch
	{
		/// <summary>
		/// Returns the edition name and the expiry day for a valid key, or null. This stand-in
		/// knows no valid key.
		/// </summary>
		public static string[] SetLicense(string aName, int aSerialNumber, string aLicenseKey, string aProduct, int aVersion)
		{
			return null;
		}
	}
}
