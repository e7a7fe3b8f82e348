/*
 * Slides a bar in and out along one axis inside a masked area. Toggle sets a target offset and
 * activates the object, and Update moves the bar toward that target at a fixed speed. Once a
 * closing slide finishes, the object is deactivated.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// @brief A Class to handle the side popout bars that can move off screen
/// </summary>
[RequireComponent(typeof(Mask))]
public class PopoutBar : MonoBehaviour
{
  public enum Axis
  {
    X,
    Y
  }

  public enum Direction
  {
    POSITIVE,
    NEGATIVE
  }

  [Tooltip("The bar to use as the sliding element")]
  public RectTransform m_bar;

  [Tooltip("The axis to act in")]
  public Axis m_barAxis;

  [Tooltip("The direction to act in")]
  public Direction m_barDirection;

  [Tooltip("The speed for the bar to slide in and out at (canvas pixels per second)")]
  public float m_popoutSpeed = 100f;

  private RectTransform m_maskArea;
  /// <summary>
  /// Sign applied to the open target: +1 for POSITIVE, -1 for NEGATIVE.
  /// </summary>
  private int m_baseDirection = 1;
  private bool m_active;
  private bool m_targetReached = true;
  private float m_target;

  private void Awake()
  {
    m_maskArea = this.GetComponent<RectTransform>();
  }

  private void Start()
  {
    // Initialise it so that it's popped out
    if (m_barAxis == Axis.X)
    {
      m_maskArea.sizeDelta = new Vector2(m_bar.rect.width, 0);
    }
    else
    {
      m_maskArea.sizeDelta = new Vector2(0, m_bar.rect.height);
    }

    if (m_barDirection == Direction.POSITIVE)
    {
      m_baseDirection = 1;
    }
    else
    {
      m_baseDirection = -1;
    }

    // m_active starts false, so the bar stays inactive until the first Toggle.
    gameObject.SetActive(m_active);
  }

  private void Update()
  {
    if(!m_targetReached)
    {
      float current = 0f;
      if(m_barAxis == Axis.X)
      {
        current = m_bar.localPosition.x;
      }
      else
      {
        current = m_bar.localPosition.y;
      }

      int direction = ((m_target - current) > 0) ? 1 : -1;
      // Example: speed 100 and a 0.02 s frame move the bar 2 units, so opening to 200 from 0 takes
      // 100 frames.
      current += m_popoutSpeed * Time.getDeltaTime(Time.Channel.APP) * direction;

      // Overshoot is clamped to the target, which ends the slide.
      if((current >= m_target && direction == 1) || 
          (current <= m_target && direction == -1))
      {
        current = m_target;
        m_targetReached = true;

        if(!m_active)
        {
          gameObject.SetActive(false);
        }
      }

      Vector3 temp = m_bar.localPosition;
      if(m_barAxis == Axis.X)
      {
        temp.x = current;
      }
      else
      {
        temp.y = current;
      }
      m_bar.localPosition = temp;
    }
  }


  /// <summary>
  /// \brief Toggles the popouts active state between the popped out and closed state
  /// </summary>
  public virtual void OnPressed() 
  {
    Toggle();
  }

  protected void Toggle()
  {
    m_active = !m_active;

    float target = (m_barAxis == Axis.X) ? m_bar.rect.width : m_bar.rect.height;
    // Example: a 200-wide bar on X with NEGATIVE direction targets -200 when opening and 0 when
    // closing.
    m_target = (m_active) ? (m_baseDirection) * target : 0;

    string sfx = m_active ? "MenuOn" : "MenuOff";
    AppSingleton<AudioSystem>.GetInstance().Play(sfx);

    m_targetReached = false;

    if (m_active)
    {
      // The object must be active for Update to run. On closing it stays active until Update
      // reaches zero.
      gameObject.SetActive(true);
    }
  }
}
