/*
 * Static helpers that treat an int as a set of 32 bit flags.
 */
namespace utils
{
	public class Bits
	{
		public Bits ()
		{
		}
		
		public static int createBits( params int[] bits )
		{
			int result = 0;
			
			foreach ( int bit in bits ) {
				// Masking with 31 keeps the shift in 0..31, so createBits(0, 3) gives 1 | 8 = 9.
				result |= 1 << (bit & 31);	
			}
			return result;
		}

		/// <summary>
		/// The flags with the bit cleared.
		/// </summary>
		public static int reset( int flags, int bit )
		{
			return flags & ~(1 << bit);
		}

		public static bool isSet( int flags, int bit )
		{
			return (flags & 1 << bit) == 0 ? false : true;
		}
	}
}
