/*
 * Holds one debris object per building type, found by child name in Awake, and shows, hides or
 * locates it by type.
 */
using UnityEngine;

/*
 * This script handles the debris in the Village
 */
public class VillageDebrisController : MonoBehaviour 
{
    const string k_nodeNameSuffix = "_PartyBits_Node";

    GameObject[] m_debris;

    void Awake()
    {
        int typeCount = (int)VillageBuilding.Type.TOTAL;

        m_debris = new GameObject[typeCount];

        for (int i = 0; i < typeCount; ++i)
        {
            // Each type needs a child named by its enum name plus the suffix, e.g.
            // AIMLINE_PartyBits_Node.
            string nodeName = string.Format("{0}{1}", ((VillageBuilding.Type)i).ToString(), k_nodeNameSuffix);
            Transform node = transform.FindChild(nodeName);
            m_debris[i] = node.gameObject;
        }
    }


    public void DeactivateDebris(VillageBuilding.Type in_type)
    {
        m_debris[(int)in_type].SetActive(false);
    }

    public void ActivateDebris(VillageBuilding.Type in_type)
    {
        m_debris[(int)in_type].SetActive(true);
    }

    public Vector3 GetBuildingPosition(VillageBuilding.Type in_type)
    {
        // Indexes at or past the array length, such as TOTAL, give Vector3.zero here; Activate and
        // Deactivate index without this check.
        if ((int)in_type >= m_debris.Length) return Vector3.zero;

        return m_debris[(int)in_type].transform.position;
    }
}
