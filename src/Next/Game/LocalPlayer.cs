using Next.EntityPkg;
using Next.Packets;

namespace Next.Game
{
    /// <summary>
    /// The entity this client steers. Its ticks go to the game's UI, which is how GameBehaviour
    /// sees death end.
    /// </summary>
    public class LocalPlayer
    {
        private NetworkEntity entity;

        public NetworkEntity GetEntity()
        {
            return entity;
        }

        public void SetEntity(NetworkEntity entity)
        {
            this.entity = entity;
        }

        public void SetTargetTick(Entity tick)
        {
            Game.currentGame.SetPlayerTick(tick);
        }
    }
}
