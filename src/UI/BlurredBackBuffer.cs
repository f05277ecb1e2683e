/*
 * Declares an empty MonoBehaviour component with no members of its own.
 */
using UnityEngine;

namespace UI
{
    internal class BlurredBackBuffer : MonoBehaviour
    {

    }
}
