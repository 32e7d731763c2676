namespace Fendenia.Api.Input
{
	/// <summary>
	/// Shape sent in ApiSymbolsInput.shapeId; UNKNOWN means no shape chosen yet.
	/// </summary>
	public enum ApiSymbolsShapeType {
		SHAPE_ID_UNKNOWN = 0,
		SHAPE_ID_UNDEFINED = 1,
		SHAPE_ID_TRIANGLE = 2,
		SHAPE_ID_SQUARE = 3,
		SHAPE_ID_HEXAGON = 4,
		SHAPE_ID_CIRCLE = 5,
	}
}
