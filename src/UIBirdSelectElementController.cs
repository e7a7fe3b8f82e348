/*
 * Sets up one bird-selection element. Awake finds the bird icons, rank frame, button backing and
 * count badge among the children by name. Init then shows the icon for the given bird type and
 * shows a count badge only above 1. It also shows either a rank frame or a plain button backing
 * based on the bird's current rank, and stores the action that OnClick invokes.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIBirdSelectElementController : MonoBehaviour
{
	private const string k_iconPrefix = "Icon_";
	private const string k_countBackingName = "CountBackground";
	private const string k_countTextName = "CountText";
    private const string k_rankBackingName = "BackingRank";
    private const string k_buttonBackingName = "BackingButton";

	private TMPro.TMP_Text 	m_countText;
	private RectTransform 	m_countBacking;
    private UISpriteSetter m_rankSpriteSetter;
    private GameObject m_buttonBacking;

	/// <summary>
	/// Four slots indexed by the int value of BirdTypes.Birds; slot i is the child named "Icon_"
	/// followed by that bird's type string.
	/// </summary>
	private GameObject[] 	m_birdIcons = new GameObject[4];

    /// <summary>
    /// No-op default, so OnClick before Init does nothing; Init replaces it, with null when no
    /// action is passed, and OnClick checks for that.
    /// </summary>
    private System.Action m_buttonAction = () => { };




	void Awake () 
	{
		FindRefs();
	}

	private void FindRefs()
	{
		for (int i = 0; i < m_birdIcons.Length; ++i)
		{
			string birdObjName = k_iconPrefix + BirdTypes.GetBirdTypeAsString((BirdTypes.Birds)i);
			// A missing child leaves the slot null.
			m_birdIcons[i] = GameObjectUtils.FindChildByName(this.gameObject, birdObjName).GetValueOrDefault(null);
		}

        m_rankSpriteSetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(this.gameObject, k_rankBackingName).GetValueOrDefault(null);
        m_buttonBacking = GameObjectUtils.FindChildByName(this.gameObject, k_buttonBackingName).GetValueOrDefault(null);

        m_countBacking = GameObjectUtils.FindComponentFromChildObject<RectTransform>(this.gameObject, k_countBackingName).GetValueOrDefault(null);
        m_countText = GameObjectUtils.FindComponentFromChildObject<TMPro.TMP_Text>(this.gameObject, k_countTextName).GetValueOrDefault(null);
    }

    public void Init(BirdTypes.Birds in_birdType, int in_count, System.Action in_buttonAction = null)
    {
        SetBirdType(in_birdType);

        // A count of 0 or 1 hides the badge by scaling it to zero and leaves the text unchanged.
        if(in_count <= 1)
        {
            m_countBacking.localScale = Vector3.zero;
        }
        else
        {
            m_countBacking.localScale = Vector3.one;
			m_countText.text = in_count.ToString();
        }

        int rank = AppSingleton<BirdXPSystem>.GetInstance().GetBirdCurrentRank(in_birdType);
        // A rank of 0 or below shows the plain button backing; any higher rank shows that rank's
        // frame sprite instead.
        if(rank <= 0)
        {
            m_buttonBacking.SetActive(true);
            m_rankSpriteSetter.gameObject.SetActive(false);
        }
        else
        {
            m_buttonBacking.SetActive(false);
            m_rankSpriteSetter.gameObject.SetActive(true);
            m_rankSpriteSetter.SetSprite(BirdXpUtils.GetRankFrameSprite(rank));
        }

        m_buttonAction = in_buttonAction;
    }

    public void OnClick()
    {
        if(m_buttonAction != null)
        {
            m_buttonAction();
        }
    }

     private void SetBirdType(BirdTypes.Birds in_bird)
    {
        for (int i = 0; i < m_birdIcons.Length; ++i)
        {
            // Exactly one icon is active; for bird value 2 only slot 2 is on, and a value outside
            // 0 to 3 turns all four off.
            m_birdIcons[i].SetActive((int)in_bird == i);
        }
    }
}
