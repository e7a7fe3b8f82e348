using UnityEngine;
using System;
using System.Reflection;

/// <summary>
/// A helper component that will setup an object for collision stuff, this will clone all colliders on an object
/// and set them to trigger and add a rigidbody to the clone that is kinematic. This will then be used to detect
/// collision events before the object becomes physics simulated and is detected by the standard collision handler
/// this helps solve issues with the laser blocks where black holes and knockbacks don't register before the laser block
/// is destroyed causing the laser block to be left floating around in the scene
/// </summary>
public class UnsimulatedCollisionSetupComponent : RoomBehaviour
{
    /// <summary>
    /// Setup the component at runtime
    /// </summary>
    protected sealed override void OnRoomStart()
    {
        //The game object we need to clone the colliders onto
        GameObject unsimulatedCollisionGameObject = new GameObject("SecondaryCollisionHandler");
        //Set its physics layer
        unsimulatedCollisionGameObject.layer = base.gameObject.layer;
        //Parent the collider holder to the object we want to detect collisions with
        unsimulatedCollisionGameObject.transform.parent = base.transform;
        //Reset its positiont
        unsimulatedCollisionGameObject.transform.localPosition = Vector3.zero;
        unsimulatedCollisionGameObject.transform.localRotation = Quaternion.identity;
        unsimulatedCollisionGameObject.transform.localScale = Vector3.one;
        //Are there any existing triggers on the object to use?
        bool BaseObjectHasTrigger = false;
        //Collider array for storing the objects colliders

        //NOTE we use GetComponentsInChildren instead of GetComponents here, as if there are colliders 
        //on child objects of the one being setup for collision then they will otherwise not be copied over
        Collider[] colliders = base.GetComponentsInChildren<Collider>();

        //Go through all the collider on the object we want to detect collisions in
        for (int colliderCounter = 0; colliderCounter < colliders.Length; colliderCounter++)
        {
            // Only solid colliders are cloned. Existing triggers are left alone and just mark the
            // object as needing its own kinematic body.
            if (!colliders[colliderCounter].isTrigger)
            {
                //Create a copy of the type of collider we are currently handling
                System.Type colliderType = colliders[colliderCounter].GetType();
                //Copy the collider to the new site, returning a reference back to the duplicated collider for setup
                Component newColiderComponent = unsimulatedCollisionGameObject.AddComponent(colliderType);

                //Copy over any settings using reflection as there isn't an Unity version of AddComponent<>() that takes a type
                System.Reflection.FieldInfo[] colliderFields = colliderType.GetFields();

                // Only public fields are copied, because GetFields returns public members only.
                // Settings exposed as properties, such as size or center, are not copied here.
                foreach (FieldInfo colliderField in colliderFields)
                {
                    colliderField.SetValue(newColiderComponent, colliderField.GetValue(colliders[colliderCounter]));
                }

                //Set the new collider to be a trigger so it doesn't hit things, we don't want this hidden collider to push the parent object around, we just want to know about collisions
                ((Collider)newColiderComponent).isTrigger = true;

                //The size of the new hidden collider doesn't need to be as big as the impact colliders, as if objects are colliding fast enough the big collider
                //may skip over the detailed collider and miss a collision
                SphereCollider newSphereCollider = newColiderComponent as SphereCollider;
                CapsuleCollider newCapsuleCollider = newColiderComponent as CapsuleCollider;

                if (newSphereCollider != null)
                {
                    // The clone is shrunk to 98% of the original radius, so a radius of 0.5
                    // becomes 0.49. Box and mesh clones keep their full size.
                    newSphereCollider.radius = newSphereCollider.radius * 0.98f;
                }

                if (newCapsuleCollider != null)
                {
                    newCapsuleCollider.radius = newCapsuleCollider.radius * 0.98f;
                }
            }
            else
            {
                //If any of the colliders are already a trigger, we know that this object wouldn't have tripped the oncollisionevent so by default
                //we want to add a seperate rigidboy that is kinematic anyway, however if the existing trigger has a rigidbody as well we dont need
                //to create the second one for some reason
                BaseObjectHasTrigger = true;
            }
        }

        Rigidbody rigidBody = base.GetComponent<Rigidbody>();

        //Create a rigid body and copy over some details from the root transform - a kinematic rigidbody is required for colliders to trigger events
        if (rigidBody == null || BaseObjectHasTrigger)
        {
            Rigidbody newRigidBody = unsimulatedCollisionGameObject.AddComponent<Rigidbody>();
            //Make the rigidbody kinematic so it can't be affected by collisions
            newRigidBody.isKinematic = true;

            //If there was no previous rigidbody, set this to be the one we look at when checking to see
            //whether this object should still be handled by this collision script
            if (rigidBody == null)
            {
                // The handler watches this body's isKinematic. Because the added body never
                // changes, the object stays unsimulated unless it is travelling.
                rigidBody = newRigidBody;
            }
        }

        //Add the collision handler last, as adding the rigidbody, colliders etc will call indirect collision responses on 
        //the parent game object that causes the unsimulated handler to report eroneous collisions
        UnsimulatedCollisionHandler newCollisionHandler = unsimulatedCollisionGameObject.AddComponent<UnsimulatedCollisionHandler>();
        // Any of these components may be missing. CanTakeDamage returns false when this object's
        // own health parts are null.
        newCollisionHandler.Init(GetComponent<HealthStorage>(), GetComponent<CollisionHealthAffector>(), GetComponent<HealthController>(), rigidBody, GetComponent<AimLineTraveller>());
    }
}
