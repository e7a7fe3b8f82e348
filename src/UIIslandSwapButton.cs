/*
 * Switches an island-select button between a plain icon and a waving pig with a speech bubble,
 * based on a stored new-playable-island flag. UpdateContents picks the mode. While the pig shows,
 * Update counts game-channel time and every 5 seconds swaps the static pig for an animated one.
 * The animation's end callback sets a flag that the next Update uses to swap back, and each swap
 * first rechecks the stored flag.
 */
using UnityEngine;

public class UIIslandSwapButton : MonoBehaviour
{
    #region inspector
    #endregion

    private const string k_piggieIconSprite = "IconPiggyIsland";
    private const string k_islandSelectIconSprite = "IconBirdIsland";
    private const string k_islandSelectIcon = "IslandSelectIcon";
    private const string k_pigName = "IslandAvailablePig";
    private const string k_pigSpeechBubbleName = "Speechbubble";
    private const string k_pigWavingName = "AnimatedPig";
    private const string k_pigSpeechTextName = "UnlockText";

    private const float k_secondsBetweenPiggyWave = 5f;

    private UISpriteSetter m_buttonIconSetter;
    private GameObject m_staticPig;
    private GameObject m_animatedPig;
    private GameObject m_pigSpeechBubble;
    private SpriteAnimator m_pigSpriteAnimator;

    private float m_piggyWaveTimer;
    private bool m_piggyWaving;
    private bool m_stopWaving = false;

    private void Awake()
    {
        Maybe<UISpriteSetter> setter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_islandSelectIcon);
        m_buttonIconSetter = setter.GetValue();

        // The pig objects are siblings of this button, so they are looked up under its parent.
        Maybe<GameObject> go = GameObjectUtils.FindChildByName(transform.parent.gameObject, k_pigName);
        m_staticPig = go.GetValue();

        go = GameObjectUtils.FindChildByName(transform.parent.gameObject, k_pigWavingName);
        m_animatedPig = go.GetValue();
        m_pigSpriteAnimator = m_animatedPig.GetComponent<SpriteAnimator>();

        go = GameObjectUtils.FindChildByName(transform.parent.gameObject, k_pigSpeechBubbleName);
        m_pigSpeechBubble = go.GetValue();
    }

    void Start()
    {
        UpdateContents();
    }

    public void UpdateContents()
    {
        bool showPiggy = AppSingleton<MiscellaneousStorage>.GetInstance().GetNewPlayableIslandContent();

        if (showPiggy)
        {
            m_buttonIconSetter.gameObject.SetActive(false);
            m_staticPig.SetActive(true);
            m_animatedPig.SetActive(false);
            m_pigSpeechBubble.SetActive(true);
            m_piggyWaving = true;
            // The timer starts at 3 s, so the first wave comes about 2 s after the pig appears.
            m_piggyWaveTimer = Mathf.Max(k_secondsBetweenPiggyWave - 2f, 0f);
        }
        else
        {
            m_staticPig.SetActive(false);
            m_animatedPig.SetActive(false);
            m_pigSpeechBubble.SetActive(false);
            m_buttonIconSetter.gameObject.SetActive(true);
            // On BirdIsland the button shows the piggy-island icon; elsewhere it shows the
            // bird-island icon.
            bool isCurrentIslandBird = AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland() == "BirdIsland";
            string spriteToUse = isCurrentIslandBird ? k_piggieIconSprite : k_islandSelectIconSprite;
            m_buttonIconSetter.SetSprite(spriteToUse);
        }
    }

    void Update()
    {
        if (!m_piggyWaving)
        {
            return;
        }

        // A stop requested by the animation callback is applied here, on the next Update.
        if (m_stopWaving)
        {
            SetPigWaving(false);
            m_stopWaving = false;
        }

        m_piggyWaveTimer += Time.getDeltaTime(Time.Channel.GAME);
        if (m_piggyWaveTimer > k_secondsBetweenPiggyWave)
        {
            // Subtracting keeps the overshoot, so the waves stay on a 5 s rhythm instead of
            // drifting with frame time.
            m_piggyWaveTimer -= k_secondsBetweenPiggyWave;
            SetPigWaving(true);
        }
    }

    private void SetPigWaving(bool in_playing)
    {
        // any chance of new land being removed before we stopped looping?
        bool showPiggy = AppSingleton<MiscellaneousStorage>.GetInstance().GetNewPlayableIslandContent();
        // If the flag was cleared meanwhile, the button falls back to the plain icon.
        if (!showPiggy)
        {
            UpdateContents();
            return;
        }

        m_staticPig.SetActive(!in_playing);
        m_animatedPig.SetActive(in_playing);

        if (in_playing)
        {
            // When the animation finishes, the static pig is shown at once, and m_stopWaving makes
            // the next Update hide the animated pig.
            m_pigSpriteAnimator.Play(0f, 0f, float.MaxValue, () =>
            {
                m_stopWaving = true;
                m_staticPig.SetActive(true);
            });
        }
    }
}
