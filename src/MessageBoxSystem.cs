/*
 * Shows message boxes one at a time through one UI controller, which is created from a loaded
 * prefab. Each request method queues a command and calls StartNewCommand, which shows the next
 * command only while none is current. When the controller dismisses a box, the current command is
 * cleared, OnMessageBoxShown fires with false, and the next queued command is shown. OnAwake must
 * run before any request, since it creates the controller. The immediate request skips the queue
 * and replaces the current command.
 */
using System.Collections.Generic;
using UnityEngine;

public class MessageBoxSystem : AppSingleton<MessageBoxSystem>
{
	private const string k_prefabName = "MessageBoxUI";

    private UIMessageBoxController m_messageBoxController = null;
    /// <summary>
    /// Fires with true each time a box is shown and with false on each dismissal. The empty
    /// delegate lets Invoke run with no subscribers.
    /// </summary>
    public event System.Action<bool> OnMessageBoxShown = delegate { };

    /// <summary>
    /// Holds pending requests in arrival order. Only one of them is shown at a time.
    /// </summary>
    private Queue<MessageCommand> m_commands = new Queue<MessageCommand>();
    /// <summary>
    /// The command now on screen. None means the controller is free, so StartNewCommand may show
    /// the next one.
    /// </summary>
    private Maybe<MessageCommand> m_currentCommand = Maybe<MessageCommand>.None();

    public override void OnAwake()
	{
		// The instance keeps the prefab's name and is parented under this singleton, with its
		// local transform reset to the parent's origin, no rotation and unit scale.
		GameObject mpprefabReference = AssetBundleLoaderSystem.LoadResource<GameObject>(k_prefabName, ".prefab");
		GameObject mpprefabInstance = Object.Instantiate(mpprefabReference);
		mpprefabInstance.name = mpprefabReference.name;

		mpprefabInstance.transform.SetParent(gameObject.transform);
		mpprefabInstance.transform.localPosition = Vector3.zero;
		mpprefabInstance.transform.localRotation = Quaternion.identity;
		mpprefabInstance.transform.localScale = Vector3.one;

		m_messageBoxController = mpprefabInstance.GetComponent<UIMessageBoxController>();
		// This subscription moves the queue forward. Without it, only the first request would ever
		// be shown.
		m_messageBoxController.OnDismiss += OnDismissMessageBox;
	}

	public override void OnRelease()
	{
		// Removes the handler that OnAwake added.
		m_messageBoxController.OnDismiss -= OnDismissMessageBox;
	}

    public void RequestOneButtonMessageBox(string in_messageText, string in_confirmText, System.Action in_confirmCallback = null, bool in_blurIsVisible = true)
    {
		m_commands.Enqueue(new MessageCommand(in_messageText, in_confirmText, in_confirmCallback, in_blurIsVisible, false, null));

		StartNewCommand();
	}

	/// <summary>
	/// Works like the one-button box but shows the progress bar. in_shownCallback gets the
	/// controller right after the box appears, for example to update its progress.
	/// </summary>
	public void RequestOneButtonProgressBox(string in_messageText, string in_confirmText, System.Action in_confirmCallback, bool in_blurIsVisible, System.Action<UIMessageBoxController> in_shownCallback) {
		m_commands.Enqueue(new MessageCommand(in_messageText, in_confirmText, in_confirmCallback, in_blurIsVisible, true, in_shownCallback));

		StartNewCommand();
	}

	public void RequestTwoButtonsMessageBox(string in_messageText, string in_confirmText, System.Action in_confirmCallback, System.Action in_cancelCallback, bool in_blurIsVisible)
	{
		m_commands.Enqueue(new MessageCommand(in_messageText, in_confirmText, in_confirmCallback, in_cancelCallback, in_blurIsVisible));

		StartNewCommand();
	}

	/// <summary>
	/// Ignores any queue we have and displays the box immediately, may overlap an existing dialog.
	/// Currently only supports two button message boxes.
	/// </summary>
	public void RequestImmediateTwoButtonsMessageBox(string in_messageText, string in_confirmText, System.Action in_confirmCallback, System.Action in_cancelCallback, bool in_blurIsVisible) 
	{
		var command = new MessageCommand(in_messageText, in_confirmText, in_confirmCallback, in_cancelCallback, in_blurIsVisible);
		// Replaces any current command and leaves the queue alone. Queued commands wait until the
		// next dismissal calls StartNewCommand.
		m_currentCommand = Maybe<MessageCommand>.Some(command);
		m_messageBoxController.ShowMessagePanel(command.MessageText, command.ConfirmText, command.ConfirmCallback, command.HasCancelButton, command.CancelCallback, command.BlurIsVisible, command.ProgressBarIsVisible);

		OnMessageBoxShown.Invoke(true);
	}

	public bool IsBoxActive(string in_message)
	{
		// Matches by message text only, so two boxes with the same text count as the same box.
		return m_currentCommand.HasValue() && m_currentCommand.GetValue().MessageText.Equals(in_message);
	}

    private void OnDismissMessageBox()
    {
		m_currentCommand = Maybe<MessageCommand>.None();
		OnMessageBoxShown.Invoke(false);

		// Shows the next queued request, if there is one, straight after the dismissal.
		StartNewCommand();
	}

	private void StartNewCommand()
	{
		// While a box is showing, new commands stay queued. For example, three requests in a row
		// show the first and hold the other two.
		if (!m_currentCommand.HasValue() && m_commands.Count > 0)
		{
			var command = m_commands.Dequeue();
			m_messageBoxController.ShowMessagePanel(command.MessageText, command.ConfirmText, command.ConfirmCallback, command.HasCancelButton, command.CancelCallback, command.BlurIsVisible, command.ProgressBarIsVisible);
			// Set before ShownCallback runs, so IsBoxActive already returns true inside that
			// callback.
			m_currentCommand = Maybe<MessageCommand>.Some(command);
			if (command.ShownCallback != null)
				command.ShownCallback(m_messageBoxController);
			OnMessageBoxShown.Invoke(true);
		}
	}

    /// <summary>
    /// Holds the settings for one request. The first constructor builds one-button boxes with an
    /// optional progress bar; the second builds two-button boxes with a cancel callback.
    /// </summary>
    private class MessageCommand
    {
        public MessageCommand(string in_messageText, string in_confirmText, System.Action in_confirmCallback, bool in_blurIsVisible, bool in_progressBarVisible, System.Action<UIMessageBoxController> in_shownCallback)
        {
            m_messageText = in_messageText;
            m_confirmText = in_confirmText;
            m_confirmCallback = in_confirmCallback;
			m_hasCancelButton = false;
			m_cancelCallback = null;
			m_blurIsVisible = in_blurIsVisible;
			m_progressBarVisible = in_progressBarVisible;
			m_shownCallback = in_shownCallback;
		}

        public MessageCommand(string in_messageText, string in_confirmText, System.Action in_confirmCallback, System.Action in_cancelCallback, bool in_blurIsVisible)
        {
			m_messageText = in_messageText;
			m_confirmText = in_confirmText;
			m_confirmCallback = in_confirmCallback;
			m_cancelCallback = in_cancelCallback;
			m_hasCancelButton = true;
			m_blurIsVisible = in_blurIsVisible;
			m_progressBarVisible = false;
			m_shownCallback = null;
		}

		public string MessageText
        {
            get { return m_messageText; }
        }

        public string ConfirmText
        {
            get { return m_confirmText; }
        }

        public System.Action ConfirmCallback
        {
            get { return m_confirmCallback;  }
        }

		public bool HasCancelButton
		{
			get { return m_hasCancelButton; }
		}

		public System.Action CancelCallback
		{
			get { return m_cancelCallback; }
		}

		public bool BlurIsVisible
		{
			get { return m_blurIsVisible; }
		}

		public bool ProgressBarIsVisible {
			get { return m_progressBarVisible; }
		}

		public System.Action<UIMessageBoxController> ShownCallback {
			get { return m_shownCallback; }
		}

		private string m_messageText = string.Empty;
        private string m_confirmText = string.Empty;
        private System.Action m_confirmCallback = null;
		private System.Action m_cancelCallback = null;
		/// <summary>
		/// Both constructors overwrite these default values.
		/// </summary>
		private bool m_hasCancelButton = true;
		private bool m_blurIsVisible = true;
		private bool m_progressBarVisible;
		private System.Action<UIMessageBoxController> m_shownCallback;
	}
}
