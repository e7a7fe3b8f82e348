using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds scene objects and prefabs from a table as example/Program.cs does: "Name Component...", children
/// indented one space a level, "Name#Tag" for a tag; each component gets the inspector settings that in_inspect
/// gives it. Prefabs are built once, active, under an inactive holder.
/// </summary>
public static class SceneTree
{
    public static GameObject Build(string[] in_lines, Transform in_parent, Action<Component> in_inspect = null)
    {
        List<Transform> levels = new List<Transform> { in_parent };
        List<GameObject> roots = new List<GameObject>();
        GameObject first = null;
        foreach (string line in in_lines)
        {
            int depth = line.Length - line.TrimStart(' ').Length;
            string[] parts = line.Trim().Split(' ');
            string[] nameTag = parts[0].Split('#');
            GameObject go = new GameObject(nameTag[0], typeof(RectTransform));
            if (nameTag.Length > 1)
            {
                go.tag = nameTag[1];
            }
            go.SetActive(false);
            go.transform.SetParent(levels[depth], false);
            foreach (string typeName in parts.Skip(1))
            {
                go.AddComponent(FindType(typeName));
            }
            foreach (Component component in go.GetComponents<Component>())
            {
                in_inspect?.Invoke(component);
            }
            go.SetActive(depth > 0);
            if (levels.Count <= depth + 1)
            {
                levels.Add(null);
            }
            levels[depth + 1] = go.transform;
            first = first ?? go;
            if (depth == 0)
            {
                roots.Add(go);
            }
        }
        // Roots wake last, with their children in place, as a scene's objects do.
        foreach (GameObject root in roots)
        {
            root.SetActive(true);
        }
        return first;
    }

    /// <summary>Serves Resources.Load's GameObject paths from the given tables until the test ends.</summary>
    public static void ProvidePrefabs(Dictionary<string, string[]> in_prefabs, Action<Component> in_inspect = null)
    {
        GameObject holder = new GameObject("Prefabs");
        holder.SetActive(false);
        // Prefabs are assets: they outlive a scene load.
        UnityEngine.Object.DontDestroyOnLoad(holder);
        Dictionary<string, GameObject> built = new Dictionary<string, GameObject>();
        Resources.PrefabProvider = in_path =>
        {
            if (!built.TryGetValue(in_path, out GameObject prefab) && in_prefabs.TryGetValue(in_path, out string[] tree))
            {
                built[in_path] = prefab = Build(tree, holder.transform, in_inspect);
            }
            return prefab;
        };
    }

    private static Type FindType(string in_name)
    {
        return typeof(AppSingleton<>).Assembly.GetType(in_name)
            ?? typeof(GameObject).Assembly.GetTypes().Concat(typeof(TMPro.TMP_Text).Assembly.GetTypes())
                .First(t => t.Name == in_name && typeof(Component).IsAssignableFrom(t));
    }
}
