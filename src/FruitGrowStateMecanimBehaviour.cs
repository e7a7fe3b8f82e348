using UnityEngine;

public class FruitGrowStateMecanimBehaviour : StateMachineBehaviour
{
    private const string k_growStateName = "Grow";

    override public void OnStateEnter(Animator in_animator, AnimatorStateInfo in_stateInfo, int in_layerIndex)
    {
        //must happen here as getting an animation event when simulating creates more issues

        FruitViewController viewController = in_animator.GetComponent<FruitViewController>();
        viewController.ShowFruit();
    }
}
