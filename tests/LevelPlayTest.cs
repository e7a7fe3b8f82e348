using System.Linq;
using UnityEngine;

/// <summary>
/// A level scene for what happens in play after the shot: the player's side as in LevelFlightTests, with a camera
/// controller, and the room pools that explosions and the objective HUD take their effects from.
/// </summary>
public abstract class LevelPlayTest : LevelSceneTest
{
    private static readonly string[] k_scene =
    {
        "MainCamera#MainCamera Camera CameraController", "TimeScaleSystem TimeScaleSystem",
        "GameEventSystem GameEventSystem", "MilenorInitSystem MilenorInitSystem LocalUserSystem ServerTime", "ObjectiveSystem ObjectiveSystem", "AudioSystem AudioSystem", "LevelsListSystem LevelsListSystem",
        "DialogueSystem DialogueSystem", "InputSystem InputSystem", "LevelPoolsManager LevelPoolsManager", "AimingDragIndicator AimingDragIndicator",
        "AimingSystem AimLine AimLineRenderer AimingSystem", " Guide AimLine AimLineRenderer AimLineVisualStyle",
        "SceneStateSystem SceneStateSystem", "LauncherAimingState LauncherAimingState", "LauncherSystem LauncherSystem", "PowerUpSystem PowerUpSystem",
    };

    protected static readonly string[] k_pools = { "Feathers", "TNTExplosionDecalPool", "TNTExplosionParticleEffects", "IceExplosion2DPool", "IceExplosionDecalPool" };

    protected LevelPlayTest()
    {
        BuildLauncherScene(k_scene);
    }

    protected override void Inspect(Component in_component)
    {
        base.Inspect(in_component);
        if (in_component is RoomPoolsManager room)
        {
            room.m_poolsManagerComponent.m_poolInitialisers = Pools(k_pools);
        }
    }

    /// <summary>A block in the room at in_position, with the components and settings of the level's prefabs.</summary>
    protected GameObject Block(string in_line, Vector3 in_position, int in_health = 3)
    {
        GameObject block = Build(new[] { in_line }, m_room.transform);
        block.transform.position = in_position;
        block.layer = (int)LayerConstant.WORLD_GEOMETRY_DESTRUCTIBLE;
        HealthStorage health = block.GetComponent<HealthStorage>();
        if (health != null) health.m_maxHealth = in_health;
        foreach (Explodable explodable in block.GetComponents<Explodable>()) explodable.m_interaction = Tags("Untagged");
        return block;
    }

    /// <summary>Hits an object as the bird's collision does, then lets the room run.</summary>
    protected static void Hit(GameObject in_target, int in_damage)
    {
        GameObject bird = new GameObject("Red");
        bird.tag = "Bird";
        bird.AddComponent<CollisionDamagePayload>().DefaultDamage = in_damage;
        bird.GetComponent<CollisionDamagePayload>().SetDefaultDamagePayload();
        Collider collider = bird.AddComponent<SphereCollider>();
        foreach (IExternalCollisionResponder r in in_target.GetComponents<IExternalCollisionResponder>().ToArray()) r.OnExternalTriggerResponse(collider);
        Object.Destroy(bird);
        EngineLoop.RunFrames(3, 0.02f);
    }
}
