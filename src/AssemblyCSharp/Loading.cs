using UnityEngine;

namespace AssemblyCSharp
{
    /// <summary>
    /// The overlay shown while the skin shop builds its lists.
    /// </summary>
    public class Loading : MonoBehaviour
    {
    }
}
