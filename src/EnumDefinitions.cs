/*
 * Input-related enums: how much the control layout is rotated, which gamepad button was pressed,
 * and which logical game action an input maps to.
 */
namespace Melkhior
{
	public enum ControlRotation
	{
		Rotate0,
		Rotate45,
		Rotate90
	}

	public enum GamePadButtonType
	{
		None,
		Start,
		Back,
		Up,
		Down,
		Left,
		Right,
		A,
		B,
		X,
		Y,
		ShoulderLeft,
		ShoulderRight
	}

	public enum InputType
	{
		None,
		Start,
		Back,
		MenuBack,
		Up,
		Down,
		Left,
		Right,
		Fire,
		Collect,
		Spacebar,
		Enter,
		CursorUp,
		CursorDown,
		CursorLeft,
		CursorRight,
		ShoulderLeft,
		ShoulderRight,
	}
}
