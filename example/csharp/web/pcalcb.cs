/*
 * Returns the fixed text that amain prints last.
 */
namespace Acme
{
	public class pcalcb
	{
		public string execute()
		{
			return "pcalcb";
		}
	}
}
