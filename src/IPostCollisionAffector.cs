/*
 * Lets components take a post-collision velocity and return an adjusted one.
 */
using UnityEngine;

public interface IPostCollisionAffector 
{
	Vector3 ApplyEffect (Vector3 in_velocity);

}
