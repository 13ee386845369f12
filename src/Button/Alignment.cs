/*
 * Two alignment choices, right and bottom, fixed at values zero and one.
 */
namespace Button
{
	public enum Alignment
	{
		right = 0,
		bottom = 1,
	}
}
