using Next.Packets;

namespace Next.UI
{
    public delegate void Callback<T>(T data);

    /// <summary>
    /// Receives the local player's tick on every update.
    /// </summary>
    public interface IUI
    {
        void SetPlayerTick(Entity tick);
    }
}
