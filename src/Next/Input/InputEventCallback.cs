using UnityEngine;

namespace Next.Input
{
    /// <summary>
    /// Handlers receive the position where the input event happened.
    /// </summary>
    public delegate void InputEventCallback(Vector2 position);
}
