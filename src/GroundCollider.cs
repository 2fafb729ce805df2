/*
 * On Start, places the spring-bone sphere colliders in a ten-column grid with 0.2 spacing starting
 * at -1 and sets each radius to 0.2. For example, collider 13 gets offset x -0.4 and z -0.8.
 */
using System;

namespace SELLEREN.VrmCC
{
    public class GroundCollider : UnityEngine.MonoBehaviour
    {
        private void Start()
        {
            var collider = GetComponent<VRM.VRMSpringBoneColliderGroup>();
            
            for (var i=0; i< collider.Colliders.Length; i++)
            {
                collider.Colliders[i].Radius = 0.2f;
                collider.Colliders[i].Offset.x = i%10* 0.2f - 1f;
                collider.Colliders[i].Offset.z = (float)(Math.Floor(i / 10f)* 0.2f) - 1f;
            }
        }
    }
}
