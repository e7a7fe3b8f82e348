/*
 * Describes what caused a health change: a type, plus either collision data or explosion
 * parameters. Factory methods fill the unused fields with empty or zero values.
 */
using UnityEngine;

public struct HealthAffectorInfo
{
    private HealthAffectorType m_type;
    private SimpleCollisionData m_collisionInfo;
    private Vector3 m_explosionPoint;
    private float m_explosionForceScalar;
    private float m_explosionRadius;
    private float m_explosionDelay;

    /// <summary>
    /// The delay defaults to 0, so only callers that pass one get a non-zero delay.
    /// </summary>
    private HealthAffectorInfo(HealthAffectorType in_type, SimpleCollisionData in_collisionInfo, Vector3 in_explEpicentre, float in_explScalar, float in_explRadius, float in_explosionDelay = 0f)
    {
        m_type = in_type;
        m_collisionInfo = in_collisionInfo;
        m_explosionPoint = in_explEpicentre;
        m_explosionForceScalar = in_explScalar;
        m_explosionRadius = in_explRadius;
        m_explosionDelay = in_explosionDelay;
    }

    public HealthAffectorType Type { get { return m_type; } }
    public SimpleCollisionData CollisionInfo { get { return m_collisionInfo; } }
    public Vector3 ExplosionPoint { get { return m_explosionPoint; } }
    public float ExplosionForceScalar { get { return m_explosionForceScalar; } }
    public float ExplosionRadius { get { return m_explosionRadius; } }
    public float ExplosionDelay { get { return m_explosionDelay; } }

    public static HealthAffectorInfo CreateExplosionInfo(Vector3 in_epicentre, float in_scalar, float in_radius, float in_explosionDelay = 0f)
    {
        // Explosions carry an empty SimpleCollisionData.
        return new HealthAffectorInfo(HealthAffectorType.EXPLOSION, new SimpleCollisionData(), in_epicentre, in_scalar, in_radius, in_explosionDelay);
    }

    public static HealthAffectorInfo CreateCollisionInfo(SimpleCollisionData in_data)
    {
        // Collisions leave the point, force scalar and radius at zero.
        return new HealthAffectorInfo(HealthAffectorType.COLLISION, in_data, Vector3.zero, 0f, 0f);
    }

    /// <summary>
    /// The unsimulated, decay and unknown infos hold only a type. One static instance of each is
    /// built once, and the matching Create method returns it.
    /// </summary>
    private static HealthAffectorInfo s_unsimulatedInfo = new HealthAffectorInfo(HealthAffectorType.UNSIMULATED_COLLISION, new SimpleCollisionData(), Vector3.zero, 0f, 0f);
    public static HealthAffectorInfo CreateUnsimulatedCollisionInfo()
    {
        return s_unsimulatedInfo;
    }

    private static HealthAffectorInfo s_decayInfo = new HealthAffectorInfo(HealthAffectorType.DECAY, new SimpleCollisionData(), Vector3.zero, 0f, 0f);
    public static HealthAffectorInfo CreateDecayInfo()
    {
        return s_decayInfo;
    }

    private static HealthAffectorInfo s_unknownInfo = new HealthAffectorInfo(HealthAffectorType.UNKNOWN, new SimpleCollisionData(), Vector3.zero, 0f, 0f);
    public static HealthAffectorInfo CreateUnknownInfo()
    {
        return s_unknownInfo;
    }
}
