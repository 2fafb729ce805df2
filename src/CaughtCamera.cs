/*
 * Moves a camera so that a bounding box fits its view, using a fitting routine chosen by a
 * serialized direction string. Each routine reads the camera's current pitch and rotates the box's
 * corners about the origin into a shared eight-corner buffer. It rebuilds an axis-aligned box from
 * those corners and derives a distance from that box's half-height and a half-width. The camera is
 * then placed at that distance along a tilted axis and raised to the box's center height. Only
 * position changes; the camera's rotation is never written.
 */
using System;
using UnityEngine;
using UniHumanoid;

namespace SELLEREN.VrmCC
{
	public class CaughtCamera : MonoBehaviour
	{
		/// <summary>
		/// Any value not matched in Fit, including the empty default, hits the default branch, so
		/// the camera stays where it is.
		/// </summary>
		[SerializeField] private string directionType = "";

		/// <summary>
		/// Rebuilt by every updateRotatedBounds call; UpdateDistance reads its y extent, so the
		/// rotation step must come first.
		/// </summary>
		private Bounds  _rotatedBounds;
		/// <summary>
		/// Corners relative to the box center, after rotation; BoundsVertices hands out this same
		/// array, which every fit overwrites.
		/// </summary>
		private Vector3[] _boundsVertices = new Vector3[8];
		public  Vector3[] BoundsVertices => _boundsVertices;
		/// <summary>
		/// Written by UpdateDistance and read by the fit method straight after.
		/// </summary>
		private float _distance = 0;


		public void Fit(Bounds bounds, float aspect)
		{
			// "down" and "fieldDamage" both take the front fit.
			switch (directionType)
			{
				case "down":
					FitFront(bounds, aspect);
					break;

				case "up":
					FitBack(bounds, aspect);
					break;
				
				case "left":
					FitLeft(bounds, aspect);
					break;
				
				case "right":
					FitRight(bounds, aspect);
					break;
				
				case "fieldDamage":
					FitFront(bounds, aspect);
					break;
				
				case "sideView":
					FitSideView(bounds, aspect);
					break;
				default:break;
			}
		}
		


		public void FitFront(Bounds bounds, float aspect)
		{
			var cam     = GetComponent<Camera>();
			var camOrig = cam.transform;
			var camRot  = camOrig.rotation.eulerAngles;
			// eulerAngles.x lies in 0..360, so a pitch of -10 reads as 350; negating it still
			// gives the reverse tilt, since Euler angles wrap.
			Vector3 invertedRotation = new Vector3(-camRot.x, 0, 0);
			updateRotatedBounds(bounds, invertedRotation);

			// The corners are symmetric about the origin, so this is the half-width along x after
			// rotation.
			var width = Math.Max(Math.Abs(_rotatedBounds.max.x), Math.Abs(_rotatedBounds.min.x));
			UpdateDistance(width, cam.fieldOfView, aspect);
			Vector3 newPos = new Vector3(0, 0, _distance);
			// Tilts the offset by the pitch; with pitch 0 and distance 2, the camera lands at (0,
			// center.y, 2).
			newPos    =  Quaternion.AngleAxis(camRot.x, Vector3.left) * newPos;
			// Only the box's center height is applied; its x and z are ignored, so the camera is
			// placed around the world origin.
			newPos.y  += bounds.center.y;
			camOrig.position = newPos;
		}
		
		public void FitBack(Bounds bounds, float aspect)
		{
			var cam     = GetComponent<Camera>();
			var camOrig = cam.transform;
			var camRot  = camOrig.rotation.eulerAngles;
			Vector3 invertedRotation = new Vector3(camRot.x, 0, 0);
			updateRotatedBounds(bounds, invertedRotation);

			var width = Math.Max(Math.Abs(_rotatedBounds.max.x), Math.Abs(_rotatedBounds.min.x));
			UpdateDistance(width, cam.fieldOfView, aspect);
			Vector3 newPos = new Vector3(0, 0, -_distance);
			newPos    =  Quaternion.AngleAxis(camRot.x, Vector3.right) * newPos;
			newPos.y  += bounds.center.y;
			camOrig.position = newPos;
		}
		
		
		public void FitLeft(Bounds bounds, float aspect)
		{
			var cam     = GetComponent<Camera>();
			var camOrig = cam.transform;
			var camRot  = camOrig.rotation.eulerAngles;
			Vector3 invertedRotation = new Vector3(0,0,-camRot.x);
			updateRotatedBounds(bounds, invertedRotation);

			// The side fits treat depth along z as the width that has to fit.
			var width = Math.Max(Math.Abs(_rotatedBounds.max.z), Math.Abs(_rotatedBounds.min.z));
			UpdateDistance(width, cam.fieldOfView, aspect);
			Vector3 newPos = new Vector3(-_distance, 0, 0);
			newPos    =  Quaternion.AngleAxis(camRot.x, Vector3.back) * newPos;
			newPos.y  += bounds.center.y;
			camOrig.position = newPos;
		}

		
		public void FitRight(Bounds bounds, float aspect)
		{
			var cam     = GetComponent<Camera>();
			var camOrig = cam.transform;
			var camRot  = camOrig.rotation.eulerAngles;
			Vector3 invertedRotation = new Vector3(0,0,camRot.x);
			updateRotatedBounds(bounds, invertedRotation);

			var width = Math.Max(Math.Abs(_rotatedBounds.max.z), Math.Abs(_rotatedBounds.min.z));
			UpdateDistance(width, cam.fieldOfView, aspect);
			Vector3 newPos = new Vector3(_distance, 0, 0);
			newPos    =  Quaternion.AngleAxis(camRot.x, Vector3.forward) * newPos;
			newPos.y  += bounds.center.y;
			camOrig.position = newPos;
		}
		
		
		public void FitSideView(Bounds bounds, float aspect)
		{
			var cam     = GetComponent<Camera>();
			var camOrig = cam.transform;
			var camRot  = camOrig.rotation;
			var camRotEuler = camRot.eulerAngles;
			// Adds a fixed 25 degree yaw to the measuring rotation, unlike the other fits.
			Vector3 invertedRotation = new Vector3(0,25, -camRotEuler.x);
			updateRotatedBounds(bounds, invertedRotation);

			var width = Math.Max(Math.Abs(_rotatedBounds.max.z), Math.Abs(_rotatedBounds.min.z));
			UpdateDistance(width, cam.fieldOfView, aspect);
			Vector3 newPos = new Vector3(0, 0, -_distance);
			// Uses the camera's full rotation, so the camera moves back along its own facing
			// direction by the distance.
			newPos    =  camRot * newPos;
			newPos.y  += bounds.center.y;
			camOrig.position = newPos;
			
		}

		void updateRotatedBounds(Bounds bounds, Vector3 invertedRotation)
		{
			// Corners 0 to 3 form the top face (+y) and 4 to 7 the bottom face; the center is left
			// out, so every corner sits around the origin.
			_boundsVertices[0].x = bounds.extents.x;
			_boundsVertices[0].y = bounds.extents.y;
			_boundsVertices[0].z = bounds.extents.z;
			_boundsVertices[1].x = bounds.extents.x;
			_boundsVertices[1].y = bounds.extents.y;
			_boundsVertices[1].z = -bounds.extents.z;
			_boundsVertices[2].x = -bounds.extents.x;
			_boundsVertices[2].y = bounds.extents.y;
			_boundsVertices[2].z = -bounds.extents.z;
			_boundsVertices[3].x = -bounds.extents.x;
			_boundsVertices[3].y = bounds.extents.y;
			_boundsVertices[3].z = bounds.extents.z;
			_boundsVertices[4].x = bounds.extents.x;
			_boundsVertices[4].y = -bounds.extents.y;
			_boundsVertices[4].z = bounds.extents.z;
			_boundsVertices[5].x = bounds.extents.x;
			_boundsVertices[5].y = -bounds.extents.y;
			_boundsVertices[5].z = -bounds.extents.z;
			_boundsVertices[6].x = -bounds.extents.x;
			_boundsVertices[6].y = -bounds.extents.y;
			_boundsVertices[6].z = -bounds.extents.z;
			_boundsVertices[7].x = -bounds.extents.x;
			_boundsVertices[7].y = -bounds.extents.y;
			_boundsVertices[7].z = bounds.extents.z;
			
			Matrix4x4 matrix = new Matrix4x4();
			// Rotation only, with no translation or scale, so MultiplyPoint3x4 just turns each
			// corner.
			matrix.SetTRS(Vector3.zero, Quaternion.Euler( invertedRotation ), Vector3.one);
			for (int i = 0; i < _boundsVertices.Length; i++)
			{
				_boundsVertices[i] = matrix.MultiplyPoint3x4( _boundsVertices[i]);
			}

			_rotatedBounds = new Bounds();
			// Extreme seeds let the first corner set both min and max; float.MinValue is the most
			// negative float.
			var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			for (int i = 0; i < _boundsVertices.Length; i++)
			{
				min = Vector3.Min(min, _boundsVertices[i]);
				max = Vector3.Max(max, _boundsVertices[i]);
			}
			_rotatedBounds.SetMinMax(min, max);
		}

		
		/// <summary>
		/// Fits whichever of height or width is larger relative to the aspect ratio. With a 60
		/// degree fov, height 1, aspect 1.5 and width 1.2, 1.5 exceeds 1.2, so distance is 1 /
		/// tan(30°), about 1.73. The fov is vertical, so a width that decides is divided by the
		/// aspect first. Zero extents give a distance of zero.
		/// </summary>
		void UpdateDistance(float width, float fov, float aspect)
		{
			var height = _rotatedBounds.extents.y;
			var axis   = height * aspect > width ? height : width / aspect; 
			// Extents are half sizes, so half the field of view is used.
			_distance = axis / Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad);
		}
	}
}
