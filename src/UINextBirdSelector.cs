/*
 * Sets this object's sprite to the image for the given bird, using the bird enum's integer value
 * as the index into the sprite names.
 */
using UnityEngine;

[RequireComponent(typeof(UISpriteSetter))]
public class UINextBirdSelector : MonoBehaviour {

    private UISpriteSetter m_birdImageSetter;

    [Tooltip("Sprite ID for Red | Chuck | Terence | Bomb")]public string[] k_birdSpriteNames = {"NextBirdRed", "NextBirdChuck", "NextBirdTerence", "NextBirdBomb"};

    void Start () {
        m_birdImageSetter = gameObject.GetComponent<UISpriteSetter>();
    }

    public void SetBird(BirdTypes.Birds in_birdType)
    {
        // The array order must match the enum's integer values, or the wrong sprite is shown.
        m_birdImageSetter.SetSprite(k_birdSpriteNames[(int)in_birdType]);
    }

}
