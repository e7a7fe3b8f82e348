/*
 * Shows a full-screen overlay image whose sprite depends on which power-up is active. Start finds
 * the overlay Image on a child object, caches it and its GameObject, and hides the overlay.
 * SetOverlayForPowerup rejects non-power-up types, picks the matching sprite field and shows the
 * overlay. DisableOverlay hides it again. Both public methods rely on Start having run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerupOverlayController : SceneSingleton<PowerupOverlayController>
{
    private const string k_overlayName = "PowerupScreenOverlay";

    private Image m_overlayImage;

    private GameObject m_overlayObject;

    public Sprite m_warpOverlaySprite;
    public Sprite m_aimlineOverlaySprite;
    public Sprite m_stickyOverlaySprite;
    public Sprite m_bouncyOverlaySprite;
    public Sprite m_iceWandOverlaySprite;

    void Start()
    {
        // The overlay is the Image on the child object named k_overlayName. GetValue assumes it
        // was found, and both the Image and its GameObject are cached for every later call.
        var imageMaybe = GameObjectUtils.FindComponentFromChildObject<Image>(this.gameObject, k_overlayName);
        m_overlayImage = imageMaybe.GetValue();
        m_overlayObject = m_overlayImage.gameObject;

        var assetsNullCheck = m_warpOverlaySprite == null || m_aimlineOverlaySprite == null || m_stickyOverlaySprite == null || m_bouncyOverlaySprite == null || m_iceWandOverlaySprite == null;

        // The overlay starts hidden until SetOverlayForPowerup is called.
        DisableOverlay();
    }

    public void SetOverlayForPowerup(InventoryItemType in_powerup)
    {
        if(InventoryItemTypeUtils.IsPowerUpType(in_powerup) == false)
        {
            LogUtils.ErrorLog("Can't set screen overlay for non powerup type " + in_powerup);
            return;
        }

        // Each power-up type maps to one sprite field. A power-up type with no case keeps whatever
        // sprite was set last, and the overlay is still shown.
        switch (in_powerup)
        {
            case InventoryItemType.POWERUP_AIMLINE:
                m_overlayImage.sprite = m_aimlineOverlaySprite;
                break;
            case InventoryItemType.POWERUP_BOUNCY:
                m_overlayImage.sprite = m_bouncyOverlaySprite;
                break;
            case InventoryItemType.POWERUP_ICEWAND:
                m_overlayImage.sprite = m_iceWandOverlaySprite;
                break;
            case InventoryItemType.POWERUP_STICKY:
                m_overlayImage.sprite = m_stickyOverlaySprite;
                break;
            case InventoryItemType.POWERUP_WARP:
                m_overlayImage.sprite = m_warpOverlaySprite;
                break;
        }

        m_overlayObject.SetActive(true);
    }

    public void DisableOverlay()
    {
        m_overlayObject.SetActive(false);
    }
}
