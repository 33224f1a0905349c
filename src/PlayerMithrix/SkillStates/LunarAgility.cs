using UnityEngine;

namespace EntityStates.Mithrix
{
	// The utility: a quick shift along the movement input, or the way Mithrix faces when there is none.
	public class LunarAgility : BaseState
	{
		public static float duration = 0.3f;
		public static float speedCoefficient = 6f;
		private Vector3 direction;

		public override void OnEnter()
		{
			base.OnEnter();
			Vector3 moveVector = inputBank.moveVector;
			direction = (moveVector.magnitude > 0f ? moveVector : characterDirection.forward).normalized;
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			characterMotor.rootMotion += direction * (moveSpeedStat * speedCoefficient * Time.fixedDeltaTime);
			if (fixedAge >= duration)
			{
				outer.SetNextStateToMain();
			}
		}
	}
}
