using UnityEngine;

[RequireComponent(typeof(Animator))]
public class BirdIndicatorController : MonoBehaviour // Attach this to NetBird Indicator (the pin the player sees in the maze)
{
  private const string k_birdMarker = "BirdMarker";
  private const string k_attractAnimPrefix = "MapAttract0";
  private const float k_hideCeremonyTime = 1.0f;

  private Animator m_animator;
  private ParticleSystem m_featherParticles;
  private SkinnedMeshRenderer m_meshRenderer; // Renderer for the Netbird

  private float m_timeSinceLastAttract;

  [Range(0, 100), Tooltip("Percentage chance of the first attract anim to play")]
  public int m_attractAnim1Percentage = 10; // Intentionally low percentage so the first attract anim is less common

  [Range(0, 100), Tooltip("Percentage chance of the second attract anim to play")]
  public int m_attractAnim2Percentage = 30;

  [Range(0f, 10f), Tooltip("Minimum time between attract anims")]
  public float m_attractAnimTimer = 5.0f;

  // Use this for initialization
  void Start () 
  {
    m_animator = GetComponent<Animator>();
    
    m_featherParticles = GetComponentInChildren<ParticleSystem>();
    m_meshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();

    name = k_birdMarker;
    
    gameObject.SetActive(false);
  }
  
  // Update is called once per frame
  void Update () 
  {
    m_timeSinceLastAttract += Time.getDeltaTime(Time.Channel.GAME);

    if (m_timeSinceLastAttract >= m_attractAnimTimer)
    {
      // Choose an attract anim by random. If conditions are met (within percentage chance), play attract anim
      int randomNum = Random.Range(0, 100);

      if (randomNum < m_attractAnim1Percentage)
      {
        PlayAttractingAnim(1);
        return;
      }

      // Thresholds are cumulative: with 10 and 30, rolls 0-9 play anim 1, 10-39 play anim 2 and
      // 40-99 play nothing. On a miss the timer stays past the gap, so a new roll happens every
      // frame.
      if (randomNum < m_attractAnim1Percentage + m_attractAnim2Percentage)
      {
        PlayAttractingAnim(2);
        return;
      }
    }
  }

  // Updates the bird indicator to play attract anim
  void PlayAttractingAnim(int in_animNum)
  {
    m_timeSinceLastAttract = 0;

    // Yields "MapAttract01" or "MapAttract02", so the Animator needs states with those names.
    m_animator.Play(string.Format("{0}{1}", k_attractAnimPrefix, in_animNum.ToString()));
  }

  public void StartHideCeremony()
  {
    m_featherParticles.Play();
    // The object stays active so the child feathers can play; it is switched off after
    // k_hideCeremonyTime seconds.
    m_meshRenderer.enabled = false;

    StartCoroutine(
      CoroutineUtils.Schedule(
        k_hideCeremonyTime,
        delegate { Hide(); }));
  }

  void Hide()
  {
    gameObject.SetActive(false);
  }

  public void Show()
  {
    // Undoes the renderer switch-off from StartHideCeremony.
    m_meshRenderer.enabled = true;
    gameObject.SetActive(true);
  }
}
