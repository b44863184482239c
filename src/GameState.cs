/// <summary>
/// States of the drone game, held by GameController.GameplayState.
/// </summary>
public enum GameState
{
	Pre,
	Running,
	Pause,
	Post
}
