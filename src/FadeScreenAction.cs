using UnityEngine;

//
// Used to fade the screen out/in
//
public class FadeScreenAction : MonoBehaviour
{
    Texture2D	m_texture;	
    Color		m_currentColour = Color.clear;
	
	// Black texture as default
    void Awake()
    {
        CreateTexture();
    }

    public void SetColour(Color in_targetColour)
    {
        m_currentColour = in_targetColour;
    }

	// Create texture that is drawn by Unity GUI calls
    private void CreateTexture()
    {
        // A single black pixel is enough; GUI.DrawTexture stretches it and GUI.color tints it, so
        // only alpha matters.
        m_texture = new Texture2D(1, 1);
        m_texture.SetPixels(new[] { Color.black });
        m_texture.Apply();
    }

	// Draw the texture over the whole screen using
	// the current colour as the tint.
    void OnGUI()
    {
        // Clear draws nothing visible and black covers the screen; partial alpha gives the fade.
        GUI.color = m_currentColour;
        GUI.DrawTexture(new Rect(0.0f, 0.0f, (float)Screen.width, (float)Screen.height), m_texture);
    }

    public Color GetColour()
    {
        return m_currentColour;
    }
}
