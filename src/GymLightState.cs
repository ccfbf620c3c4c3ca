/*
 * Sets a random "Anim" integer on the animator whenever this state is entered.
 */
using UnityEngine;

public class GymLightState : StateMachineBehaviour
{
  public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
  {
    // Integer Range excludes its maximum, so Anim becomes 1, 2 or 3.
    animator.SetInteger("Anim", Random.Range(1, 4));
  }
}
