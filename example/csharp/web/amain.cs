/*
 * Calls pcalca and pcalcb and prints their results on one line.
 */
namespace Acme
{
	public class amain
	{
		public static void Main()
		{
			int b, c = 2;
			// With a = 1 and c = 2, pcalca sets b to 2 and c to 4.
			new pcalca().execute(1, out b, ref c);
			System.Console.WriteLine("amain: " + b + " " + c + " " + new pcalcb().execute());
		}
	}
}
