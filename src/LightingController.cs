/*
 * SetLightingProfile picks the theme's day or night colour and starts a fade from the colour last
 * applied. Update then advances the fade on unscaled game time and passes each blended colour to
 * ApplyColour, which sets it on the renderers and records it as the start of the next fade.
 */
using System;
using UnityEngine;

/// <summary>
/// Tints the scene's lit renderers with the lighting of the theme in view, by day or by night as
/// ThemeTimeOfDaySystem says, fading from the previous tint.
/// </summary>
public class LightingController : SceneSingleton<LightingController>
{
	[Serializable]
	public class LightingProfile
	{
		public ThemeTypes.Theme m_theme;
		public Color m_dayColour = Color.white;
		public Color m_nightColour = Color.white;
	}

	[Tooltip("Lighting of each theme")]
	public LightingProfile[] m_profiles = new LightingProfile[0];
	[Tooltip("Renderers whose material colour carries the lighting")]
	public Renderer[] m_litRenderers = new Renderer[0];

	private Color m_fromColour = Color.white;
	private Color m_toColour = Color.white;
	private Color m_currentColour = Color.white;
	private float m_fadeDuration;
	private float m_fadeTime;

	public void SetLightingProfile(ThemeTypes.Theme in_theme, float in_fadeDuration)
	{
		// The first profile with the theme wins; an unknown theme leaves the current colour and
		// any running fade as they are.
		LightingProfile profile = Array.Find(m_profiles, in_profile => in_profile.m_theme == in_theme);
		if (profile == null)
		{
			return;
		}

		ThemeTimeOfDaySystem timeOfDaySystem = AppSingleton<ThemeTimeOfDaySystem>.GetInstance();
		// Without a time-of-day system the day colour is used.
		bool night = timeOfDaySystem != null && timeOfDaySystem.GetTimeOfDay() == TimeOfDay.NIGHT;

		m_fromColour = m_currentColour;
		m_toColour = night ? profile.m_nightColour : profile.m_dayColour;
		m_fadeDuration = in_fadeDuration;
		m_fadeTime = 0f;
		// With a zero or negative duration, Update stops at once because the fade time already
		// reaches the duration, so the colour is applied here.
		if (in_fadeDuration <= 0f)
		{
			ApplyColour(m_toColour);
		}
	}

	void Update()
	{
		if (m_fadeTime >= m_fadeDuration)
		{
			return;
		}
		m_fadeTime += Time.getDeltaTime(Time.Channel.GAME_UNSCALED);
		// For example, with a 2 s fade, 0.5 s in gives a quarter of the way to the target; the
		// clamp lands the last step exactly on it.
		ApplyColour(Color.Lerp(m_fromColour, m_toColour, Mathf.Clamp01(m_fadeTime / m_fadeDuration)));
	}

	private void ApplyColour(Color in_colour)
	{
		m_currentColour = in_colour;
		for (int i = 0; i < m_litRenderers.Length; i++)
		{
			if (m_litRenderers[i] != null)
			{
				m_litRenderers[i].material.color = in_colour;
			}
		}
	}
}
