/*
 * Unity component that draws one NetworkEntity, copying the entity's position, scale and yaw onto
 * a transform through protected helpers. The link is two-way: NetworkEntity.refreshModel sets it,
 * and ClearFromEntity removes it on both sides.
 */
using UnityEngine;

namespace Next.EntityPkg
{
    public class NetworkModel : MonoBehaviour
    {
        public uint uid;

        protected NetworkEntity entity;
        public string modelName;

        public NetworkEntity GetEntity()
        {
            return entity;
        }

        public void SetEntity(NetworkEntity entity)
        {
            this.entity = entity;
        }

        protected void UpdatePostion()
        {
            if (entity != null)
            {
                // Server coordinates go through Game's static mapping; z is kept so depth stays
                // unchanged.
                float x = Game.Game.GetClientX(entity.postion.x);
                float y = Game.Game.GetClientY(entity.postion.y);

                var pos = new Vector3(x, y, transform.position.z);

                transform.localPosition = pos;
            }
        }

        protected void ClearFromEntity()
        {
            if (entity == null)
            {
                return;
            }

            // Clears the entity's reference first and then its own, so neither side points at the
            // other.
            entity.SetModel(null);
            entity = null;
        }

        protected void UpdateSize()
        {
            if (entity != null)
            {
                // x and y both take entity.scale; the z scale is left as it is.
                transform.localScale = new Vector3(entity.scale, entity.scale, transform.localScale.z);
            }
        }

        protected void UpdateRotate(GameObject go)
        {
            if (entity != null)
            {
                // Yaw is applied in degrees about z to the given object, which need not be this
                // component's own.
                go.transform.localEulerAngles = new Vector3(0, 0, entity.yaw);
            }
        }
    }
}
