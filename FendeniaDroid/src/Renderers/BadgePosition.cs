/*
 * Names nine badge placements: the four corners, then the center and the midpoints of the four
 * edges.
 */
namespace Fendenia.Droid.Renderers
{
	public enum BadgePosition
	{
		PositionTopRight,
		PositionTopLeft,
		PositionBottomRight,
		PositionBottomLeft,

		PositionCenter,
		PositionTopCenter,
		PositionBottomCenter,
		PositionLeftCenter,
		PositionRightCenter
	}
}
