using UnityEngine;

namespace SELLEREN.VrmCC
{
    /// <summary>
    /// Debug aid named by VRMRenderer's serialized field; it does nothing at run time.
    /// </summary>
    public class BoundsDebug : MonoBehaviour
    {
    }
}
