/*
 * Shows a pulsing footprint under the object while its RageStorage reports that rage is available.
 * Start spawns the footprint container prefab as a child, finds the footprint object inside it,
 * hides it, applies the offset and mesh, records the base scale through Initialise, and subscribes
 * to the rage events that toggle visibility. Update scales the footprint every frame in a
 * repeating shrink cycle. Hiding only deactivates the child, so this component's Update keeps
 * running.
 */
using UnityEngine;

[RequireComponent(typeof(RageStorage))]
public class FootprintRage : MonoBehaviour
{
    private const float k_footprintScaleIncrease = 1.2f;
    private const float k_footprintBounceDuration = 0.75f;
    private const string k_footprintContainerPrefab = "CollisionFootprints/FootprintRageContainer";
    private const string k_footprintChildName = "FootprintRage";

    [Tooltip("Positional offset from parent origin of ground pulsing footprint")]
    public Vector3 m_footprintOffset = Vector3.zero;
    [Tooltip("The mesh for footprint to display on aimline touch")]
    public Mesh m_footprintMesh;

    private static readonly Color k_colourPriority = new Color32(255, 255, 255, 255);

    private Vector3 m_initialScale;
    private GameObject m_footprintChild;
    private float m_bounceTime;

    void Start()
    {
        var footprintContainerResource = Resources.Load<GameObject>(k_footprintContainerPrefab);

        var container = Instantiate(footprintContainerResource);
        container.transform.SetParent(this.transform);
        container.transform.localRotation = Quaternion.identity;
        container.transform.localScale = Vector3.one;
        container.transform.localPosition = Vector3.zero;

        // The container prefab must contain a direct child with this name, because the next line
        // dereferences the result.
        var footprintChild = container.transform.FindChild(k_footprintChildName);
        m_footprintChild = footprintChild.gameObject;

        SetVisible(false);

        m_footprintChild.transform.localPosition = m_footprintOffset;

        var meshFilter = m_footprintChild.GetComponent<MeshFilter>();
        meshFilter.mesh = m_footprintMesh;

        // Runs after the mesh and offset are set but before any Update, so the recorded base scale
        // is the prefab's scale before any pulse.
        Initialise();

        var rageStorage = GetComponent<RageStorage>();
        
        rageStorage.OnRageAvailable += in_rageSource =>
            {
                SetVisible(true);
            };

        rageStorage.OnRageUnavailable += () =>
            {
                SetVisible(false);
            };
    }

    public void Initialise()
    {
        m_initialScale = m_footprintChild.transform.localScale;

        var meshRenderer = m_footprintChild.GetComponent<MeshRenderer>();
        // Renderer.material gives this renderer its own material instance, so the colour change
        // does not reach other objects that share the material asset.
        Material m = meshRenderer.material;
        m.color = k_colourPriority;

        var c = m.color;
        c.a = 1.0f;
        m.color = c;
    }

    void Update()
    {
        var dt = Time.getDeltaTime(Time.Channel.GAME_UNSCALED);
        m_bounceTime += dt;

        // Each cycle must range from 0-1 as this is used for a quarter cycle of sin.
        // I.e. sin(f(x))
        while(m_bounceTime > k_footprintBounceDuration)
        {
            // Subtracting, rather than resetting to zero, keeps the leftover time so the cycle
            // phase stays even after a long frame.
            m_bounceTime -= k_footprintBounceDuration;
        }

        var bounce = m_bounceTime / k_footprintBounceDuration;

        // The offset falls from 1 to 0 over each cycle: bounce 0 gives 1, bounce 0.5 gives about
        // 0.29, and bounce 1 gives 0. Multiplied by 1.2, each cycle starts 1.2 larger than the
        // base on every axis, eases back down to the base, then jumps up again.
        var footprintSquareScale = 1.0f - Mathf.Sin(bounce * (Mathf.PI / 2));
        m_footprintChild.transform.localScale = m_initialScale + (Vector3.one * (footprintSquareScale * k_footprintScaleIncrease));
    }

    public void SetVisible(bool in_visible)
    {
        if (m_footprintChild)
        {
            m_footprintChild.SetActive(in_visible);
        }

        if(in_visible)
        {
            // Restarting the cycle makes a newly shown footprint begin at its largest size.
            m_bounceTime = 0;
        }
    }
}
