using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class UIUtils
{
	/// <summary>
	/// The screen point of a UI element's world position: the position itself on an overlay canvas,
	/// otherwise projected through the canvas camera.
	/// </summary>
	public static Vector2 CanvasToScreenPoint(Canvas in_canvas, Vector3 in_worldPosition)
	{
		return RectTransformUtility.WorldToScreenPoint(GetCanvasCamera(in_canvas), in_worldPosition);
	}

	/// <summary>
	/// Projects a world position through in_camera (Camera.main when null) onto the screen and
	/// gives it in the canvas's local space, which is the anchored position of an element anchored
	/// at the canvas pivot.
	/// </summary>
	public static Vector2 WorldToCanvas(this Canvas in_canvas, Vector3 in_worldPosition, Camera in_camera = null)
	{
		if (in_camera == null)
		{
			in_camera = Camera.main;
		}

		return in_canvas.ScreenPointToCanvas(in_camera.WorldToScreenPoint(in_worldPosition));
	}

	/// <summary>
	/// A screen point in the canvas's local space.
	/// </summary>
	public static Vector2 ScreenPointToCanvas(this Canvas in_canvas, Vector3 in_screenPoint)
	{
		Vector2 canvasPoint;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(in_canvas.GetComponent<RectTransform>(), in_screenPoint, GetCanvasCamera(in_canvas), out canvasPoint);
		return canvasPoint;
	}

	/// <summary>
	/// Replaces only the alpha of the graphic's colour.
	/// </summary>
	public static void SetAlpha(this Graphic in_graphic, float in_alpha)
	{
		Color colour = in_graphic.color;
		colour.a = in_alpha;
		in_graphic.color = colour;
	}

	/// <summary>
	/// Tweens the text's alpha to in_endValue over in_duration seconds.
	/// </summary>
	public static Tweener DOFade(TMP_Text in_text, float in_endValue, float in_duration)
	{
		return DOTween.To(() => in_text.alpha, x => in_text.alpha = x, in_endValue, in_duration);
	}

	private static Camera GetCanvasCamera(Canvas in_canvas)
	{
		return in_canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : in_canvas.worldCamera;
	}
}
