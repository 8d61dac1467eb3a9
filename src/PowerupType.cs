/// <summary>
/// Kinds of pickup; Health is the only case PowerupBehaviour acts on.
/// </summary>
public enum PowerupType {
    Health
}
