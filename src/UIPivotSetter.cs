using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(Image))]
//We use this to help set Sprites up
//This requires that this game object have exactly the same local transform as its
//child. This is because Unity applies an offset to the pivot that we cannot get the value for without rendering.
//Moving the child will make a difference to this amount but moving the parent wont (hence why we can just apply
//the offset directly after the pivot is applied).
public class UIPivotSetter : MonoBehaviour
{
    private Image m_image;
    private RectTransform m_rectTransform;
    private bool m_initialised = false;

    private void Awake()
    {
        GetReferences();
    }

    private void GetReferences()
    {
        m_image = GetComponent<Image>();
        m_rectTransform = GetComponent<RectTransform>();
        m_initialised = true;
    }

    private void Start ()
    {
        Refresh();
    }

    /// <summary>
    /// Sets the pivot to the sprite's own pivot, normalised by the sprite rect size.
    /// </summary>
    public void Refresh()
    {
        //In edit mode, we need to hook up references each time Start is called as scripts continue running between play state changes
        if ((m_image == null && Application.isEditor) || !m_initialised)
        {
            GetReferences();
        }

        // The position is saved before the pivot change and restored after, so changing the pivot
        // does not visibly move the object.
        if(m_image != null)
        {
            //record local position before pivot change 
            Vector3 localPos = m_rectTransform.localPosition;

            Vector2 pivot = Vector2.zero;
            Sprite sprite = m_image.sprite;

            // Without a sprite the pivot is left as it is.
            if(sprite == null)
            {
                return;
            }

            // Example: a sprite pivot of (32, 16) in a 64x64 rect gives a pivot of (0.5, 0.25).
            pivot.x = sprite.pivot.x / sprite.rect.width;
            pivot.y = sprite.pivot.y / sprite.rect.height;

            m_rectTransform.pivot = pivot;

            //restore local position now we know the offset 
            m_rectTransform.localPosition = localPos;
        }
    }
}
