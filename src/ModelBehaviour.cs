using Next.EntityPkg;

/// <summary>
/// The view of the Dot and Whirlpool models. It maps the entity's position into client space every
/// frame, as PlayerBehaviour does for the player.
/// </summary>
public class ModelBehaviour : NetworkModel
{
    private void Update()
    {
        UpdatePostion();
    }

    void OnDestroy()
    {
        ClearFromEntity();
    }
}
