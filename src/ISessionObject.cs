/// <summary>
/// An object of the world that is put back as it was when the player respawns.
/// </summary>
public interface ISessionObject
{
    bool Restore();
}
