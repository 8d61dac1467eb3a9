/// <summary>
/// Names the game's phases; the tunnel stops advancing while the state is Dead, and player damage
/// counts only in Playing.
/// </summary>
public enum GameState {
    Title,
    Options,
    LevelLoad,
    Spawning,
    Playing,
    Dead,
    Paused,
    GameOver
}
