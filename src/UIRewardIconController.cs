/*
 * Sets up one reward icon by looking up a sprite key for an inventory item type and showing a
 * count badge with the amount when it is above one. Child references are found lazily, in Start or
 * on the first Init call, whichever comes first, so Init works on a freshly instantiated icon.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIRewardIconController : MonoBehaviour
{
    private const string k_countImageName = "CountImage";
    private const string k_countTextName = "CountText";

    private UISpriteSetter m_iconSetter;

    private TMP_Text m_countText;
    private Image m_countImage;

    private bool m_isInit = false;

    void Start()
    {
        if(!m_isInit) FindReferences();
    }

    private void FindReferences()
    {
        m_iconSetter = gameObject.GetComponent<UISpriteSetter>();

        Maybe<TMP_Text> childText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_countTextName);
        m_countText = childText.GetValue();

        Maybe<Image> childImage = GameObjectUtils.FindComponentFromChildObject<Image>(gameObject, k_countImageName);
        m_countImage = childImage.GetValue();

        m_isInit = true;
    }

    public void Init(InventoryItemType in_itemType, int in_amount)
    {
        // Init can run before Start, so the references may not be found yet.
        if (!m_isInit) FindReferences();

        // The item type's integer value indexes the key table directly, so it must be within the
        // table's bounds.
        string itemSpriteKey = InventoryItemTypeUtils.k_inventorySpriteKeys[(int)in_itemType];
        m_iconSetter.SetSprite(itemSpriteKey);

        // For example, 3 shows the badge with "3", while 1 or 0 hides it.
        if (in_amount > 1)
        {
            m_countImage.gameObject.SetActive(true);
            m_countText.text = in_amount.ToString();
        }
        else
        {
            m_countImage.gameObject.SetActive(false);
        }
    }
}
