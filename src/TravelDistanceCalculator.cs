/*
 * Accumulates how far the object's transform moves, adding the straight-line distance between its
 * positions in consecutive frames.
 */
using UnityEngine;

public class TravelDistanceCalculator : MonoBehaviour {
    public bool m_bPrintTravelDistance = true;

    float m_fCalculatedTravelDistance = -1f;
    Vector3 m_vOldPos = Vector3.zero;
	
	void Start () {
        m_fCalculatedTravelDistance = 0.0f;
        m_vOldPos = this.transform.position;
    }

    void OnEnable() {
        // Resets only the total; the last position is kept, so movement made while disabled is
        // counted on the next Update.
        m_fCalculatedTravelDistance = 0.0f;
    }

    void Update () {
        if(this.transform.position != m_vOldPos) {
            m_fCalculatedTravelDistance += Vector3.Distance(this.transform.position, m_vOldPos);
        }
        if(Debug.isDebugBuild && m_bPrintTravelDistance) {           
        }

        m_vOldPos = this.transform.position;

    }
}
