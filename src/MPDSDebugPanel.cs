/*
 * Draws the last message set through SetMessage in a small box near the bottom-right of the
 * screen, every GUI pass, while the message is non-empty.
 */
using UnityEngine;

public class MPDSDebugPanel : MonoBehaviour
{
    private string m_debugString;

    public void SetMessage(string in_message)
    {
        m_debugString = in_message;
    }

    private void OnGUI()
    {
        if (!string.IsNullOrEmpty(m_debugString))
        {
            float width = Screen.width * 0.1f;
            float height = Screen.height * 0.05f;
            // The box is centred at 90% of the width; y at 95% plus a 5% height makes its bottom
            // touch the screen edge.
            float x = Screen.width * 0.9f - width * 0.5f;
            float y = Screen.height * 0.95f;

            int fontSize = GUI.skin.box.fontSize;
            // GUI.skin is shared by all OnGUI code, so the font size is restored right after
            // drawing.
            GUI.skin.box.fontSize = 15;
            GUI.Box(new Rect(x, y, width, height), m_debugString);
            GUI.skin.box.fontSize = fontSize;
        }
    }
}
