/*
 * Computes a table-driven CRC-32 of a string's characters, with the table built once in the static
 * constructor; Util.ParamsHashCode uses it to tell overloads apart.
 */
namespace Torrerix.CrossTalk.Right
{
    public class Crc32
    {
        static private uint[] mTable;

		static Crc32()
		{
			uint poly = 0xEDB88320;
			mTable = new uint[256];
			uint temp = 0;
			for (uint i = 0; i < mTable.Length; ++i)
			{
				temp = i;
				for (int j = 8; j > 0; --j)
				{
					if ((temp & 1) == 1)
					{
						temp = (temp >> 1) ^ poly;
					}
					else
					{
						temp >>= 1;
					}
				}
				mTable[i] = temp;
			}
		}

		static public int Get(string aValue)
		{
			uint crc = 0xFFFFFFFF;
            foreach (char C in aValue)
            {
				// Only the low byte of each char is hashed, so a char above 0xFF gives the same
				// value as its low byte.
				byte index = (byte)(((crc) & 0xff) ^ (byte)(C));
                crc = (crc >> 8) ^ mTable[index];
            }

            return (int)~crc;
        }
    }
}
