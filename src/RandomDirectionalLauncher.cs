/*
 * Pushes the object's Rigidbody in a random, mostly upward direction when debris is launched.
 */
using UnityEngine;

public class RandomDirectionalLauncher : RoomBehaviour, IDebrisLauncher
{
    private const float k_minRandomXForce = -25f;
    private const float k_maxRandomXForce = 25f;
    private const float k_minRandomYForce = 150f;
    /// <summary>
    /// The minimum and maximum are equal, so the upward component is always 150, while X and Z each
    /// vary between -25 and 25.
    /// </summary>
    private const float k_maxRandomYForce = 150f;
    private const float k_minRandomZForce = -25f;
    private const float k_maxRandomZForce = 25f;

    public void Launch(Vector3 in_explosionPoint, float in_explosionForceScalar, float in_explosionRadius)
    {
        Rigidbody componentRigidBody = GetComponent<Rigidbody>();
        if (componentRigidBody != null)
        {
            Vector3 vecForce = new Vector3(
                                        Random.Range(k_minRandomXForce, k_maxRandomXForce),
                                        Random.Range(k_minRandomYForce, k_maxRandomYForce),
                                        Random.Range(k_minRandomZForce, k_maxRandomZForce));
            // Clearing the velocity first means earlier motion doesn't add to the new push.
            // AddForce uses the default force mode.
            componentRigidBody.velocity = Vector3.zero;
            componentRigidBody.AddForce(vecForce);
        }
    }
}
