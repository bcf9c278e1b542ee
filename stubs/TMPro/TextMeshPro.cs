// A plain stand-in for the TextMeshPro part of the Unity engine, written for these scripts: a
// text component that keeps its text and colour.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;
    }
}
