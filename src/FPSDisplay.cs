/*
 * Draws a smoothed frame time and frame rate near the bottom-left through the immediate-mode GUI.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FPSDisplay : MonoBehaviour
{
	float deltaTime = 0.0f;

	void Update()
	{
		// Moving average with factor 0.1, e.g. from 0.02 s a 0.03 s frame gives 0.021 s; unscaled
		// time ignores the time scale.
		deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
	}

	void OnGUI()
	{
		int w = Screen.width, h = Screen.height;

		GUIStyle style = new GUIStyle();

		// The label sits 50 px above the bottom; its height and font size are 2% of screen height,
		// e.g. 1080 gives 21 by integer division.
		Rect rect = new Rect(0, h - 50, w, h * 2 / 100);
		style.alignment = TextAnchor.UpperLeft;
		style.fontSize = h * 2 / 100;
		style.normal.textColor = new Color(0.0f, 0.0f, 0.5f, 1.0f);
		float msec = deltaTime * 1000.0f;
		float fps = 1.0f / deltaTime;
		string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
		GUI.Label(rect, text, style);
	}
}
