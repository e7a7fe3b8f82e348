using UnityEngine;

/// <summary>The host's scene and prefab builders (example/Program.cs), for the tests that load scenes as the start builds them.</summary>
public static partial class Program
{
    /// <summary>Scenes and prefabs are built from the host's tables until LeaveHostScenes.</summary>
    public static void UseHostScenes()
    {
        s_game = typeof(AppSingleton<>).Assembly;
        EngineLoop.SceneBuilder = BuildScene;
        Resources.PrefabProvider = BuildPrefab;
    }

    /// <summary>Forgets the scene's named objects and the prefabs built, which the engine's reset has destroyed.</summary>
    public static void LeaveHostScenes()
    {
        Resources.PrefabProvider = null;
        s_sceneNamed.Clear();
        s_prefabCache.Clear();
        s_prefabHolder = null;
    }
}
