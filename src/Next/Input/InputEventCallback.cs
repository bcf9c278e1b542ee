using UnityEngine;

namespace Next.Input
{
    public delegate void InputEventCalllback(Vector2 position);
}
