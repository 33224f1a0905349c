// Stand-in for KinematicCharacterController, the character motor the game builds on: plain, its capsule as numbers.
using UnityEngine;

namespace KinematicCharacterController
{
	public class KinematicCharacterMotor : MonoBehaviour
	{
		public CapsuleCollider Capsule;

		public void SetCapsuleDimensions(float radius, float height, float yOffset)
		{
			Capsule.radius = radius;
			Capsule.height = height;
		}
	}
}
