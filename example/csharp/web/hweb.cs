/*
 * An empty class that the static-file copy test builds as hweb.
 */
namespace Acme
{
	public class hweb
	{
	}
}
