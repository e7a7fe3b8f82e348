/*
 * Applies the TextMeshPro font asset and material for the chosen font type to this object's text
 * on Start, and hands the font references back to FontLocalisationSystem on destroy.
 */
using System;
using UnityEngine;

[Serializable]
public class UILocalisedFont : MonoBehaviour
{
    [Tooltip("Type of font to display this text using")]
    public FontLocalisationSystem.FontType m_localisedFontType;

    private TMPro.TMP_Text m_textMesh;

    // Use this for initialization
    void Start ()
    {
        m_textMesh = GetComponent<TMPro.TMP_Text>();
        SetFont();
    }
    
    private void OnDestroy()
    {
        ClearFont();
    }

    public void SetFont()
    {
        // Without a TMP_Text on the object nothing is set, and ClearFont then returns nothing
        // either.
        if(m_textMesh != null)
        {
            m_textMesh.font = AppSingleton<FontLocalisationSystem>.GetInstance().GetFontAsset(m_localisedFontType);
            m_textMesh.fontSharedMaterial = AppSingleton<FontLocalisationSystem>.GetInstance().GetMaterial(m_localisedFontType);
        }        
    }

    public void ClearFont()
    {
        // The return is also skipped when GetInstance yields null.
        if ((m_textMesh != null) && (AppSingleton<FontLocalisationSystem>.GetInstance() != null))
        {
            AppSingleton<FontLocalisationSystem>.GetInstance().ReturnTMProFontReferences(m_localisedFontType);
        }
    }
}
