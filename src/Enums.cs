/// <summary>
/// Shared named values for turn order, game phase, path mode, piece kind, move priority, user and
/// grid step.
/// </summary>
public enum WhosTurn
{
	Start,
	Player1,
	Player2
}

public enum PlayMode
{
	Catmull,
	Linear
}

public enum GameStatus
{
	Setup,
	Player1,
	Player2,
	GameEnds
}

public enum PieceType
{
	Luna,
	Target
}

public enum PriorityMove
{
	Attack,
	Near,
	Far,
	None
}

public enum SwitchUser
{
	FB,
	Tope,
	Juvy,
	Sally
}

public enum MoveType
{
	UP,
	LEFT,
	RIGHT,
	DOWN,
	STAY
}
