/*
 * Sets b to a plus one and doubles c in place.
 */
namespace Acme
{
	public class pcalca
	{
		public void execute(int a, out int b, ref int c)
		{
			b = a + 1;
			c = c * 2;
		}
	}
}
