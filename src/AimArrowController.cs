/*
 * Shows one aim arrow per bird type and hides the rest. Start, or the first Init call, looks up
 * child objects named with the "ArrowRage" prefix plus each bird type's string and caches them by
 * enum index, then hides them all. Init hides every arrow and shows the one for the given bird
 * type. The initialised flag lets either entry point run first without repeating the lookup.
 */
using UnityEngine;

public class AimArrowController : MonoBehaviour
{
    private const string k_arrowGameObjectPrefix = "ArrowRage";

    private bool m_initialised = false;
    private GameObject[] m_birdArrows;

    private void Start()
    {
        if (!m_initialised) {
            FindReferences();
        }
    }

    private void FindReferences() {
        // The array gets one slot fewer than the enum has values. Each index is cast back to the
        // enum, so this assumes the enum values run 0, 1, 2 and so on: with five values, indices 0
        // to 3 get arrows.
        m_birdArrows = new GameObject[(int)System.Enum.GetValues(typeof(BirdTypes.Birds)).Length - 1];

        for(int index = 0; index < m_birdArrows.Length; ++index)
        {
            BirdTypes.Birds type = (BirdTypes.Birds)index;

            Maybe<GameObject> arrow = GameObjectUtils.FindChildByName(this.gameObject, k_arrowGameObjectPrefix + BirdTypes.GetBirdTypeAsString(type));
            m_birdArrows[index] = arrow.GetValue();
        }

        SetAllArrowsInactive();

        m_initialised = true;
    }

    public void SetAllArrowsInactive()
    {
        for(int index = 0; index < m_birdArrows.Length; ++index)
        {
            m_birdArrows[index].SetActive(false);
        }
    }

    public void Init(BirdTypes.Birds in_birdType)
    {
        if (!m_initialised) {
            FindReferences();
        }

        // A bird type whose integer value is at or past the array length makes the indexing below
        // throw IndexOutOfRangeException.
        int index = (int)in_birdType;

        SetAllArrowsInactive();

        m_birdArrows[index].SetActive(true);
    }
}
