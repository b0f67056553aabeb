/*
 * Animation playback modes, entity facing directions with None last, and the frame kinds: base,
 * mask, shadow and shadow mask.
 */
namespace Melkhior.Iso
{
	public enum AnimationType
	{
		None,
		Repeat,
		PingPong,
		Random,
		Once,
		OnceThenDie,
		RandomRepeat,
		OnceThenSwitch
	}

	public enum EntityDirection
	{
		SouthEast,
		SouthWest,
		NorthWest,
		NorthEast,
		North,
		East,
		South,
		West,
		None
	}

	public enum FrameType
	{
		Base,
		Mask,
		Shadow,
		ShadowMask
	}
}
