/*
 * Runs a modal message box. Awake finds the buttons, texts, hideable panel, blur and progress bar
 * by child name and routes the two button clicks here, and Start hides the box. ShowMessagePanel
 * fills in the texts, stores the confirm and cancel callbacks, shows the panel and blur, and
 * subscribes the back key, but only while the panel is hidden. Confirm, cancel or back runs the
 * matching stored callback and then Hide, which clears both callbacks, drops the key subscription
 * and raises OnDismiss.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIMessageBoxController : MonoBehaviour
{
    private const string k_cancelButtonName = "CancelButton";
    private const string k_confirmButtonName = "ConfirmButton";
    private const string k_messageTextName = "MessageText";
    private const string k_hideableObjectName = "NotifyUI";
    private const string k_progressRootName = "LoadingBar";
    private const string k_progressFillName = "Fill";

    private Button m_cancelButton;
    private Button m_confirmButton;
    private TMP_Text m_confirmButtonText;
    private TMP_Text m_messageText;
    private HideableObject m_hideable;
    private BlurImageController m_blurController;
    private GameObject m_progressBarRoot;
    private RectTransform m_progressBarFill;

    /// <summary>
    /// Both start as empty delegates so they can be invoked without a null check, and Hide resets
    /// them to empty so a callback never carries over into the next showing.
    /// </summary>
    private event System.Action OnConfirm = delegate () { };
    private event System.Action OnCancel = delegate () { };
    public event System.Action OnDismiss = delegate () { };

    private void Awake()
    {
        Maybe<Button> cancelButton = GameObjectUtils.FindComponentFromChildObject<Button>(gameObject, k_cancelButtonName);
        m_cancelButton = cancelButton.GetValue();
        // Clears listeners added from script, so a click goes only to OnCancelPressed.
        m_cancelButton.onClick.RemoveAllListeners();
        m_cancelButton.onClick.AddListener(OnCancelPressed);

        Maybe<Button> confirmButton = GameObjectUtils.FindComponentFromChildObject<Button>(gameObject, k_confirmButtonName);
        m_confirmButton = confirmButton.GetValue();
        m_confirmButton.onClick.RemoveAllListeners();
        m_confirmButton.onClick.AddListener(OnConfirmPressed);

        // The confirm label is found under the button itself rather than by a child name, so
        // ShowMessagePanel can relabel it.
        m_confirmButtonText = m_confirmButton.gameObject.GetComponentInChildren<TMP_Text>();

        Maybe<TMP_Text> text = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_messageTextName);
        m_messageText = text.GetValue();

        m_blurController = GetComponent<BlurImageController>();

        Maybe<HideableObject> hideable = GameObjectUtils.FindComponentFromChildObject<HideableObject>(gameObject, k_hideableObjectName);
        m_hideable = hideable.GetValue();

        Maybe<GameObject> progressRoot = GameObjectUtils.FindChildByName(gameObject, k_progressRootName);
        m_progressBarRoot = progressRoot.GetValue();

        Maybe<RectTransform> progressFill = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_progressFillName);
        m_progressBarFill = progressFill.GetValue();

        // An anchorMax of (0, 1) gives the fill no width, which is an empty bar;
        // SetLoadingBarProgress changes only the x value after this.
        Vector2 anchorMax = Vector2.one;
        anchorMax.x = 0f;
        m_progressBarFill.anchorMax = anchorMax;

        m_progressBarRoot.SetActive(false);
    }

    void Start()
    {
        Hide();
    }

    private void Hide()
    {
        m_hideable.Hide();
        m_blurController.ShowBlur(false);
        // Hide also runs from Start, so the input singleton is checked before unsubscribing.
        if (SceneSingleton<InputSystem>.GetInstance() != null)
        {
            SceneSingleton<InputSystem>.GetInstance().KeyboardInputController.Unsubscribe(InputSubscribers.k_UIMessageBox);
        }
        OnCancel = delegate () { };
        OnConfirm = delegate () { };
        // Raised on every Hide, including the first one from Start, even when no message was
        // shown.
        OnDismiss();
    }

    public void ShowMessagePanel(string in_messageText, string in_confirmText, System.Action in_confirmCallback, bool in_hasCancelButton, System.Action in_cancelCallback, bool in_blurIsVisible, bool in_progressBarVisible)
    {
        // A call made while the box is visible is ignored, so the first message, its callbacks and
        // its key subscription stay in place.
        if (!m_hideable.IsObjectVisible())
        {
            m_cancelButton.gameObject.SetActive(in_hasCancelButton);
            if (in_cancelCallback != null)
            {
                OnCancel += in_cancelCallback;
            }
            if (in_confirmCallback != null)
            {
                OnConfirm += in_confirmCallback; ;
            }

            m_confirmButtonText.text = in_confirmText;
            m_messageText.text = in_messageText;

            m_hideable.Show();

            if (in_blurIsVisible)
            {
                m_blurController.ShowBlur(true);
            }
            else
            {
                m_blurController.SetActiveButInvisible();
            }

            m_progressBarRoot.SetActive(in_progressBarVisible);
            // Each showing starts the bar empty, even when it is hidden.
            SetLoadingBarProgress(0f);

            // While the box is open, the back key goes to OnBackButton; Hide removes this
            // subscription.
            SceneSingleton<InputSystem>.GetInstance().KeyboardInputController.Subscribe(InputSubscribers.k_UIMessageBox, OnBackButton);
        }
    }

    public void SetLoadingBarProgress(float in_progress)
    {
        // Out-of-range input is clamped, so 1.5 gives a full-width fill and -0.2 gives an empty
        // one.
        float progress = Mathf.Clamp01(in_progress);
        Vector2 fillAnchorMax = m_progressBarFill.anchorMax;
        fillAnchorMax.x = progress;
        m_progressBarFill.anchorMax = fillAnchorMax;
    }

    public void OnConfirmPressed()
    {
        OnConfirm();
        Hide();
    }

    public void OnCancelPressed()
    {
        OnCancel();
        Hide();
    }

    public void OnBackButton()
    {
        // The back key acts as cancel only when the cancel button is showing. A box that shows
        // only confirm is closed through the confirm callback.
        if (m_cancelButton != null && m_cancelButton.IsActive())
        {
            OnCancelPressed();
        }
        else
        {
            OnConfirmPressed();
        }
    }
}
