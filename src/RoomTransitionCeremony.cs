using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives the door, lock and camera transition points for a room. The room's doors and lock are
/// siblings under this object's parent.
/// </summary>
public class RoomTransitionCeremony : MonoBehaviour
{
    private const string k_doorsLocator = "Arena_Doors";
    private const string k_doorLockGOName = "DoorLock";

    private const string k_unlockAnim = "Unlock";
    private const string k_openingAnimBool = "Opening";
    private const string k_closingAnimBool = "Closing";

	private const string k_transitionTransformPrefix = "Transition";

    public Transform m_cameraTransitionDoorTransform;
    public Transform m_cameraTransitionFinalTransform;
    public List<Transform> m_cameraTransitionTransforms;

    private Animator m_doorAnimator;
    private Animator m_lockAnimator;


    private void Start()
    {
        // Get the doors
        Transform doorsLocator = transform.parent.Find(k_doorsLocator);
        m_doorAnimator = doorsLocator.gameObject.GetComponent<Animator>();
            
        // Get the lock
        m_lockAnimator = GameObjectUtils.FindComponentFromChildObject<Animator>(transform.parent.gameObject, k_doorLockGOName).GetValueOrDefault();

		// Search for the camera transforms. Keep an eye out for more, as there can potentially be an unlimited number.
		m_cameraTransitionTransforms = new List<Transform>();
		int transformNumber = 0;
		Transform lastTransform;

		// We want to exit the loop once transform not found
		do
		{
			string transformName = k_transitionTransformPrefix + transformNumber;
			// Names must run without gaps: if Transition0, Transition1 and Transition3 exist, only
			// the first two are found.
			lastTransform = gameObject.transform.Find(transformName);

			// Only increment and add on success
			if (lastTransform != null)
			{
				m_cameraTransitionTransforms.Add(lastTransform);
				++transformNumber;
			}

		} while (lastTransform != null);

        // Both door bools start false, so the doors stay shut until StartDoorOpeningAnimation sets
        // "Opening".
        StopDoorAnimation();
    }


    /// <summary>
    /// Stops the door animation after it's reset.
    /// </summary>
    public void StopDoorAnimation()
    {
        m_doorAnimator.SetBool(k_openingAnimBool, false);
        m_doorAnimator.SetBool(k_closingAnimBool, false);
    }


    /// <summary>
    /// Starts the opening animation.
    /// </summary>
    public void StartDoorOpeningAnimation()
    {
        m_doorAnimator.SetBool(k_openingAnimBool, true);
    }


    /// <summary>
    /// Starts the closing animation.
    /// </summary>
    public void StartDoorClosingAnimation()
    {
        // "Opening" is not cleared here, so both bools can be true until StopDoorAnimation resets
        // them.
        m_doorAnimator.SetBool(k_closingAnimBool, true);
    }


    /// <summary>
    /// Plays the animation for the lock breaking at the beginning of the
    /// transition ceremony.
    /// </summary>
    public void PlayLockBreakAnim()
    {
        m_lockAnimator.Play(k_unlockAnim);
    }
}
