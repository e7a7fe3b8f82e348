/*
 * Draws a ribbon that follows this object's transform, rebuilt each frame into a mesh on a
 * separate unparented GameObject. m_points is ordered newest first: the first point is a tip that
 * tracks the transform, the second is the newest fixed point, and older points trail toward the
 * end of the list. OnRoomUpdate advances m_time, drops points past m_lifeTime, commits a new tip
 * when the object has moved or turned enough, then rebuilds every mesh array. OnDisable clears the
 * trail and OnEnable restarts the clock.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class TrailMeshRenderer : RoomBehaviour
{
    private class Point {
        public Vector3 m_position = Vector3.zero;
        public Quaternion m_rotation = Quaternion.identity;

        float m_timeCreated = float.MinValue;

        public Point(Transform in_transform, float in_creationTimestamp) {
            Update(in_transform, in_creationTimestamp);
        }

        public void Update(Transform in_transform, float in_creationTimestamp) {
            m_position = in_transform.position;
            m_rotation = in_transform.rotation;
            m_timeCreated = in_creationTimestamp;
        }

        /// <summary>
        /// Returns float.MaxValue when the timestamp lies ahead of the current time, so such a
        /// point counts as expired.
        /// </summary>
        public float GetTimeAlive(float in_currentTime) {
            float timeAlive = in_currentTime - m_timeCreated;
            return timeAlive < 0.0f ? float.MaxValue : timeAlive;
        }
    }

    [Tooltip("Must be a particle material")]
    public Material m_material;

    GameObject m_trailObject;
    Mesh m_dynamicMesh;
    MeshRenderer m_renderer;
    float m_time;

    [Tooltip("Time channel policy")]
    public Time.Channel m_timeChannel = Time.Channel.GAME;

    [Tooltip("Lifetime of each segment")]
    public float m_lifeTime = 1.0f;

    [Tooltip("The first color is near to the emission point")]
    public Color[] m_colors = { Color.white };

    [Tooltip("The first width is near to the emission point")]
    public float[] m_widths = { 1.0f };

    [Header("Segment creation data")]
    [Tooltip("Min distance between the current position and the last inserted point to evaluate a new insertion")]
    public float m_minVertexDistance = 0.1f;

    [Tooltip("If the distance between the current position and the last inserted point i greater than this a new point is created")]
    public float m_maxVertexDistance = 1.0f;

    [Tooltip("If the angle between the current rotation and the rotation of the last inserted point is grater than this a new point is created")]
    public float m_maxAngle = 2.0f;

    LinkedList<Point> m_points = new LinkedList<Point>();

    protected sealed override void OnRoomAwake(){
        // Left unparented at the origin with identity rotation and unit scale, so vertices
        // computed in world space can be assigned directly.
        m_trailObject = new GameObject(gameObject.name + "_TrailMeshRenderer");
        m_trailObject.transform.parent = null;
        m_trailObject.transform.position = Vector3.zero;
        m_trailObject.transform.rotation = Quaternion.identity;
        m_trailObject.transform.localScale = Vector3.one;

        MeshFilter meshFilter = (MeshFilter) m_trailObject.AddComponent(typeof(MeshFilter));
        m_dynamicMesh = meshFilter.mesh;

        m_renderer = m_trailObject.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
        m_renderer.material = new Material(m_material);
        m_renderer.shadowCastingMode = ShadowCastingMode.Off;

        // Guarantees that index 0 exists for the colour and width lookups in OnRoomUpdate.
        if (m_colors.Length == 0) {
            m_colors = new Color[1]{Color.white};
        }

        if (m_widths.Length == 0){
            m_widths = new float[1] { 1.0f };
        }
    }

    void OnEnable() {
        m_time = 0.0f;
    }

    void OnDisable() {
        m_points.Clear();

        if (m_dynamicMesh != null){
            m_dynamicMesh.Clear();
        }
    }

    protected sealed override void OnObjectDestroy() {
        Destroy(m_trailObject);
        m_dynamicMesh = null;
    }

    protected sealed override void OnRoomUpdate() {
        m_time += Time.getDeltaTime(m_timeChannel);

        LinkedListNode<Point> node = m_points.Last;
        // Walks from the oldest point toward the newest and stops at the first one still alive,
        // relying on ages growing toward the end of the list.
        while (node != null) {
            if (node.Value.GetTimeAlive(m_time) < m_lifeTime)
                break;

            LinkedListNode<Point> last = node;
            node = node.Previous;

            m_points.Remove(last);
        }

        // Two points are needed so that First.Next exists and the mesh has at least one quad;
        // fresh points start at the current pose.
        while (m_points.Count < 2)
            m_points.AddFirst(new Point(transform, m_time));

        bool shouldAddFirst = false;

        Point head = m_points.First.Next.Value;
        float sqrMagnitude = (head.m_position - transform.position).sqrMagnitude;

        // Squared distances avoid a square root. With the defaults, a point is committed only
        // beyond 0.1 units, and then only past 1 unit or a turn over 2 degrees; moving 0.5 units
        // with a 1 degree turn just moves the tip.
        if (sqrMagnitude > m_minVertexDistance * m_minVertexDistance) {
            if (sqrMagnitude > m_maxVertexDistance * m_maxVertexDistance || Quaternion.Angle(transform.rotation, head.m_rotation) > m_maxAngle) {
                shouldAddFirst = true;
            }
        }

        if (shouldAddFirst) {
            m_points.AddFirst(new Point(transform, m_time));
        } else {
            // The tip is restamped with the current time, so its age stays zero.
            m_points.First.Value.Update(transform, m_time);
        }

        float rcpLifetime = 1.0f / m_lifeTime;

        // n points give 2n vertices and n-1 quads of six indices each; 3 points give 6 vertices
        // and 12 indices.
        Vector3[] vtx = new Vector3[m_points.Count * 2];
        Vector2[] uv = new Vector2[m_points.Count * 2];
        int[] tris = new int[(m_points.Count - 1) * 6];
        Color[] clrs = new Color[m_points.Count * 2];

        // Reciprocal of the age span from the tip to the oldest point, used to scale UV x from 0
        // at the tip to 1 at the tail.
        float diffLimit = 1.0f / (m_points.Last.Value.GetTimeAlive(m_time) - m_points.First.Value.GetTimeAlive(m_time));

        int idx = 0;
        Point prev = null;

        node = m_points.First;
        while (node != null) {
            prev = node.Value;

            // Every kept point is younger than m_lifeTime, so alpha stays below 1 and selected + 1
            // stays in range below.
            float alpha = prev.GetTimeAlive(m_time) * rcpLifetime;

            Color clr;
            if (m_colors.Length == 1){
                clr = Color.Lerp(m_colors[0], Color.clear, alpha);
            } else if (m_colors.Length == 2){
                clr = Color.Lerp(m_colors[0], m_colors[1], alpha);
            } else {
                // With three colours and alpha 0.75, ratio is 1.5, selected is 1 and subAlpha is
                // 0.5, giving the midpoint of colours 1 and 2.
                float ratio = alpha * (m_colors.Length - 1);
                int selected = Mathf.FloorToInt(ratio);

                float subAlpha = Mathf.InverseLerp(selected, selected + 1, ratio);
                clr = Color.Lerp(m_colors[selected], m_colors[selected + 1], subAlpha);
            }
            clrs[idx * 2] = clr;
            clrs[idx * 2 + 1] = clr;

            float wdt;
            if (m_widths.Length == 1){
                wdt = m_widths[0];
            } else if (m_widths.Length == 2){
                wdt = Mathf.Lerp(m_widths[0], m_widths[1], alpha);
            } else {
                float ratio = alpha * (m_widths.Length - 1);
                int selected = Mathf.FloorToInt(ratio);

                float subAlpha = Mathf.InverseLerp(selected, selected + 1, ratio);
                wdt = Mathf.Lerp(m_widths[selected], m_widths[selected + 1], subAlpha);
            }

            // The trail object's transform serves as a scratch frame that places two edge vertices
            // half a width above and below the point along its local Y axis.
            m_trailObject.transform.position = prev.m_position;
            m_trailObject.transform.rotation = prev.m_rotation;
            vtx[idx * 2] = m_trailObject.transform.TransformPoint(0.0f, wdt * 0.5f, 0.0f);
            vtx[idx * 2 + 1] = m_trailObject.transform.TransformPoint(0.0f, -wdt * 0.5f, 0.0f);

            float diff = (prev.GetTimeAlive(m_time) - m_points.First.Value.GetTimeAlive(m_time)) * diffLimit;
            uv[idx * 2] = new Vector2(diff, 0.0f);
            uv[idx * 2 + 1] = new Vector2(diff, 1.0f);

            if (idx > 0) {
                // Each quad joins the previous vertex pair to this one; for idx 1 the triangles
                // are 0,1,2 and 3,2,1.
                int triIdx = (idx - 1) * 6;
                int arrIdx = idx * 2;
                tris[triIdx    ] = arrIdx - 2;
                tris[triIdx + 1] = arrIdx - 1;
                tris[triIdx + 2] = arrIdx    ;

                tris[triIdx + 3] = arrIdx + 1;
                tris[triIdx + 4] = arrIdx    ;
                tris[triIdx + 5] = arrIdx - 1;
            }

            node = node.Next;
            idx++;
        }

        // Restored to the identity pose so the world-space vertices render where they were
        // computed.
        m_trailObject.transform.position = Vector3.zero;
        m_trailObject.transform.rotation = Quaternion.identity;
        // Clearing first stops the old triangle indices from referring past a shorter new vertex
        // array.
        m_dynamicMesh.Clear();
        m_dynamicMesh.vertices = vtx;
        m_dynamicMesh.colors = clrs;
        m_dynamicMesh.uv = uv;
        m_dynamicMesh.triangles = tris;
    }
}
