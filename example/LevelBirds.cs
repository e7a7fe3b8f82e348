// The birds beside Red that the played levels' rooms name (LevelBirdsMetadata): the prefabs that the launcher's
// magazine loads by path ("Birds/" + the bird's name) with the parts that each one's rage controller looks up, and
// their inspector settings. Bomb's prefab is with the rages' in LevelPowers.cs.
using System.Collections.Generic;
using UnityEngine;

public static class LevelBirds
{
    /// <summary>A bird's body as Red's prefab holds it (see LevelScene.k_prefabs), before its rage controller.</summary>
    private const string k_body = "#Bird Rigidbody SphereCollider ExhaustedEvent CollisionDamagePayload Animator AnimationSpeedController AimLineVisualStyle VelocityChangedEvent Braking SecondaryLayerObserver WarpDrive RageStorage CollisionRageAffector";
    private const string k_balls = " BirdController Launcherball Cannonball Swingball";

    public static readonly Dictionary<string, string[]> k_prefabs = new Dictionary<string, string[]>
    {
        // Chuck's rage finds its charge effect by name and its trail as a child.
        { "Birds/Chuck", new[] { "Chuck" + k_body + " ChuckRageController" + k_balls, " Bird_mesh MeshRenderer", " ElectricityTrail SpriteTrailEffect", " ChuckRageParticleEffects ParticleSystem",
                                 " WarpMockBird SphereCollider WarpMockBirdTrigger", " Body SkinnedMeshRenderer" } },
        // Terence's rage warps him through his WarpDrive and shows its trail and rubble, children by name.
        { "Birds/Terence", new[] { "Terence" + k_body + " TerenceRageController" + k_balls, " Bird_mesh MeshRenderer", " CrackedTrail SpriteTrailEffect", " Rubble SpriteRenderer SpriteAnimator",
                                   " WarpMockBird SphereCollider WarpMockBirdTrigger", " Body SkinnedMeshRenderer" } },
    };

    /// <summary>The settings that these prefabs give their components in the inspector.</summary>
    public static void Inspect(Component in_component)
    {
        switch (in_component)
        {
            case SpriteTrailEffect trail when trail.name == "ElectricityTrail" || trail.name == "CrackedTrail":
                trail.m_effectPoolName = "Feathers";
                trail.m_effectName = "PoolItem";
                break;
            case SpriteAnimator rubble when rubble.name == "Rubble":
                // The rubble loops while Terence runs in his rage; the rage starts it.
                rubble.m_playAutomatically = false;
                rubble.m_playMode = SpriteAnimator.PlayMode.LOOPING;
                Sprite frame = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
                rubble.m_frames = new[] { frame, frame };
                break;
        }
    }
}
