using UnityEngine;

namespace AssemblyCSharp
{
    /// <summary>
    /// The dialog the start screen shows when an item was bought.
    /// </summary>
    public class ObtainItemDialog : MonoBehaviour
    {
    }
}
