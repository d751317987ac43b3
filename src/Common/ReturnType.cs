/*
 * Five return kinds, Go through Search, valued zero to four.
 */
namespace Solritra.Common
{
	public enum ReturnType
    {
        Go = 0,
        Next = 1,
        Done = 2,
        Send = 3,
        Search = 4
    }
}
