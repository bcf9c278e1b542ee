using Next.EntityPkg;
using Next.Packets;

namespace Next.UI
{
    /// <summary>
    /// Creates and discards the views of network entities by model name.
    /// </summary>
    public interface IModelLoader
    {
        NetworkModel LoadModel(string modelName, Entity data);

        void RemoveModel(NetworkModel model);
    }
}
