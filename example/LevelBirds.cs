// The birds beside Red that the played levels' rooms name (LevelBirdsMetadata): the prefabs that the launcher's
// magazine loads by path ("Birds/" + the bird's name) with the parts that each one's rage controller looks up, and
// their inspector settings. Bomb's prefab is with the rages' in LevelPowers.cs. In Level_2 the player taps the first
// of these birds whose full rage is offered before the level's own player shoots it, and shoots its rage.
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

    /// <summary>The player's touches, one a frame: a tap on the bird, a drag down from it.</summary>
    private static readonly Vector2[] k_tap = { new Vector2(960, 540), new Vector2(960, 540) };
    private static readonly Vector2[] k_drag = { new Vector2(960, 540), new Vector2(955, 440), new Vector2(950, 340), new Vector2(950, 340) };

    private static Vector2[] s_touches;
    private static int s_touch = -1;
    private static int s_aiming;
    private static BirdController s_raging;
    private static bool s_tapped, s_reported;

    /// <summary>
    /// Once in Level_2: the first bird other than Red that waits to be aimed with its rage offered is tapped after a
    /// player's reaction time; once the rage is active its rage is dragged and released; the host reports what the
    /// rage did to the bird while it lasts and when it ends.
    /// </summary>
    public static void Play()
    {
        if (s_raging != null)
        {
            Report();
        }
        ISceneState state = SceneStateSystem.GetInstance() != null ? SceneStateSystem.GetInstance().GetCurrentActiveState() : null;
        BirdController bird = LevelPowers.LoadedBird();
        if (s_touch >= 0)
        {
            TouchOnce(bird);
            return;
        }
        if (s_raging != null || bird == null || bird.name == "Red" || UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Level_2"
            || bird.GetCurrentState() != BirdController.State.AIMING || Input.touchCount > 0)
        {
            s_aiming = 0;
            return;
        }
        if (!s_tapped && state is RageAvailableState && ++s_aiming == 10)
        {
            Debug.Log("[host] tapping " + bird.name + " at " + bird.transform.position + ": rage " + bird.GetComponent<RageStorage>().GetRageAsPercentage() + "%");
            s_tapped = true;
            s_touches = k_tap;
            s_touch = 0;
        }
        else if (s_tapped && state is RageActiveState)
        {
            Debug.Log("[host] dragging and releasing " + bird.name + "'s rage");
            s_touches = k_drag;
            s_touch = 0;
        }
    }

    private static void TouchOnce(BirdController in_bird)
    {
        if (s_touch < s_touches.Length)
        {
            TouchPhase phase = s_touch == 0 ? TouchPhase.Began : s_touch == s_touches.Length - 1 ? TouchPhase.Ended : TouchPhase.Moved;
            Input.SetTouches(new Touch { fingerId = 0, phase = phase, position = s_touches[s_touch] });
            s_touch++;
            return;
        }
        Input.SetTouches();
        s_touch = -1;
        if (s_touches == k_drag && in_bird != null)
        {
            s_raging = in_bird;
            Debug.Log("[host] " + in_bird.name + "'s rage launched: raging " + in_bird.IsRaging() + ", rage " + in_bird.GetComponent<RageStorage>().GetRageAsPercentage() + "%, state " + in_bird.GetCurrentState());
        }
    }

    /// <summary>What the rage does to the bird: once while it lasts, once when it has ended.</summary>
    private static void Report()
    {
        string values = s_raging.name + " at " + s_raging.transform.position + ": layer " + (LayerConstant)s_raging.gameObject.layer + ", damage " + s_raging.GetComponent<CollisionDamagePayload>().GetDamagePayload()
                        + ", game time held " + TimeScaleSystem.GetInstance().IsDeferredTimeEnabled() + ", score " + LevelScoreSystem.GetInstance().Score;
        if (!s_reported && s_raging.IsRaging())
        {
            s_reported = true;
            Debug.Log("[host] raging: " + values);
        }
        else if (!s_raging.IsRaging())
        {
            Debug.Log("[host] rage ended: " + values);
            s_raging = null;
        }
    }
}
