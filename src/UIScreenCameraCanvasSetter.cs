/*
 * On start, switches the required Canvas to screen-space-camera rendering through the scene's main
 * camera.
 */
using UnityEngine;

[RequireComponent(typeof(Canvas))]
public class UIScreenCameraCanvasSetter : MonoBehaviour
{
	private void Start()
	{
		var canvas = this.GetComponent<Canvas>();
		canvas.renderMode = RenderMode.ScreenSpaceCamera;
		canvas.worldCamera = Camera.main;
	}
}
