/*
 * Three anchors: bottom-left corner, top-right corner, or centre.
 */
namespace OMN2.Grids
{
	public enum CornerCentre { BottomLeft, TopRight, Centre }
}
