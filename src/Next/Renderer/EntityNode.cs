using System.Collections.Generic;

namespace Next.Renderer
{
    /// <summary>
    /// A node of the renderer's scene tree: it holds its attachments and its visibility flags.
    /// </summary>
    public class EntityNode
    {
        protected List<EntityNode> attachments = new List<EntityNode>();
        protected bool visible = true;
        protected bool shouldCull;

        public void AddAttachment(EntityNode node)
        {
            attachments.Add(node);
        }

        public void RemoveAttachment(EntityNode node)
        {
            attachments.Remove(node);
        }

        public void SetVisible(bool visible)
        {
            this.visible = visible;
        }

        public void SetShouldCull(bool shouldCull)
        {
            this.shouldCull = shouldCull;
        }
    }
}
