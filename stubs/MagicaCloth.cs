// A stand-in for MagicaCloth, the cloth simulation on the game's skirts: only the component, by its exact type
// name, and IsValid. It has no simulation; it counts as valid while the skinned mesh beside it has a mesh to move.
using UnityEngine;

namespace MagicaCloth2
{
    public class MagicaCloth : MonoBehaviour
    {
        public bool IsValid()
        {
            var skin = GetComponent<SkinnedMeshRenderer>();
            return skin && skin.sharedMesh && skin.sharedMesh.vertexCount > 0;
        }
    }
}
