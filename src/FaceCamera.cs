/*
 * Moves this object's camera vertically so it sits fixHeight above the given head bone, leaving x
 * and z unchanged.
 */
using UnityEngine;

namespace SELLEREN.VrmCC
{
    public class FaceCamera : MonoBehaviour
    {
        [SerializeField] private float fixHeight;

        public void TurnToFace(Transform headBone)
        {
            var trans = GetComponent<Camera>().transform;
            var pos = trans.position;
            pos.y = headBone.position.y + fixHeight;
            trans.position = pos;
        }
    }
}
