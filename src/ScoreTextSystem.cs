using TMPro;
using UnityEngine;

/// <summary>
/// Room system that pops the points of each award up where they were won, in the colour of the
/// bird in play, from the room's score text pool.
/// </summary>
public class ScoreTextSystem : RoomBehaviour, IRoomSystem
{
	private const string k_scoreTextPoolName = "ScoreTextPool";
	private const float k_textDuration = 1.0f;

	private bool m_showScore = true;
	private Color m_birdColour = Color.white;

	/// <summary>
	/// Ceremonies hide the points while they play.
	/// </summary>
	public void SetShowScoreState(bool in_show)
	{
		m_showScore = in_show;
	}

	public void SetActiveBird(BirdTypes.Birds in_bird)
	{
		m_birdColour = BirdTypes.GetColourFromBirdType(in_bird);
	}

	public void ShowScore(int in_points, Vector3 in_position)
	{
		if (!m_showScore)
		{
			return;
		}

		Maybe<RoomPoolsManager> poolsManager = SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<RoomPoolsManager>();
		Maybe<PoolsManagerPool> pool = poolsManager.HasValue() ? poolsManager.GetValue().TryGetPool(k_scoreTextPoolName) : Maybe<PoolsManagerPool>.None();
		if (!pool.HasValue())
		{
			return;
		}

		Maybe<PooledGameObject> pooledText = pool.GetValue().GetPooledObject(k_scoreTextPoolName, in_position, Vector3.zero, Vector3.one);
		if (!pooledText.HasValue())
		{
			return;
		}

		PooledGameObject scoreText = pooledText.GetValue();
		TMP_Text label = scoreText.GetComponentInChildren<TMP_Text>();
		if (label != null)
		{
			label.text = in_points.ToString();
			label.color = m_birdColour;
		}
		StartCoroutine(CoroutineUtils.Schedule(k_textDuration, () => scoreText.ReturnToPool()));
	}
}
