/*
 * Doubles from 2 while below number: 5 gives 8, 8 gives 8, and 0 gives 2.
 */
namespace Dalrovo.Infrastructure.Extensions
{
	public static class IntExtensions
	{
		public static int NearestLargerPowerOf2(this int number)
		{
			int result = 2;

			while (result < number)
			{
				result *= 2;
			}

			return result;
		}
	}
}
