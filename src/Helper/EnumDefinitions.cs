/*
 * Helper enums that pick a text font, the architectural style of a room and the colour theme it is
 * drawn in.
 */
namespace Melkhior.Helper
{
	public enum Font
	{
		Main,
		Diag,
		Tas,
		Score
	}

	public enum RoomStyle
	{
		None,
		Castle,
		CastleHex,
		CastleFirst,
		CastleFirstHex,
		CastleAttic,
		CastleAtticHex,
		Caves,
		StairsDownLeft,
		StairsDownRight,
		Exit,
		Basement,
		BasementHex
	}

	public enum RoomTheme
	{
		Blank,
		Blue,
		Red,
		Magenta,
		Green,
		Cyan,
		Yellow,
		White
	}
}
