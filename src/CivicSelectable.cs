/*
 * Unity component that stores one string, edited in an Inspector text area of 3 to 8 lines.
 */
using UnityEngine;

namespace Melredor.UnityXR
{
    public sealed class CivicSelectable : MonoBehaviour
    {
        [TextArea(3, 8)]
        public string Metadata;
    }
}
