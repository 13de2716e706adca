/*
 * Declares an empty public class BaseNames in the Lexic namespace.
 */
namespace Lexic
{
	public class BaseNames
	{
	}
}
