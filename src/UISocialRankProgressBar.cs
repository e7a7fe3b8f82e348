/*
 * Progress bar that also shows a rank number and an XP caption in two named child TextMeshPro
 * objects, which it finds on awake.
 */
using UnityEngine;
using TMPro;

public class UISocialRankProgressBar : UIProgressBar
{
	private const int k_defaultRank 			= 1;
	private const string k_xpTextName			= "XPText";
	private const string k_rankTextName			= "RankText";

	private TextMeshPro m_xpText 				= null;
	private TextMeshPro m_rankText 				= null;
	private bool m_rankSet 						= false;

	protected override void OnAwake()
	{
		Maybe<TextMeshPro> xpText 	= GameObjectUtils.FindComponentFromChildObject<TextMeshPro>(gameObject, k_xpTextName);
		m_xpText 					= xpText.GetValue();

		Maybe<TextMeshPro> rankText	= GameObjectUtils.FindComponentFromChildObject<TextMeshPro>(gameObject, k_rankTextName);
		m_rankText 					= rankText.GetValue();
	}

	private void Start()
	{
		// The default rank of 1 is applied only when SetRank has not been called before Start, so
		// a rank set early is not overwritten.
		if (!m_rankSet)
		{
			SetRank(k_defaultRank);
		}
	}

	public void SetRank(int in_rank)
	{
		m_rankText.text = in_rank.ToString();
		m_rankSet = true;
	}

	public void SetXPText(string in_text)
	{
		m_xpText.text = in_text;	
	}
}
