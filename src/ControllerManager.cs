/*
 * Waits until the level data, the GameData instance and the master canvas's UIController all
 * exist. It then stores that UIController in GameData and adds to this object a game controller
 * component chosen by the level's type.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ControllerManager : MonoBehaviour
{
	public GameObject masterCanvas;

	void Start()
	{
		StartCoroutine(Init());
	}

	public IEnumerator Init()
	{
		// The condition is polled once per frame; if any part never becomes non-null, the
		// coroutine never continues.
		yield return new WaitUntil(() => GameData.SD() != null && masterCanvas.GetComponent<UIController>() != null && GameData.Instance != null);
		GameData.Instance.UIController = masterCanvas.GetComponent<UIController>();

		// Any type other than CollectBalloon and TargetScore falls back to the base
		// GameController.
		switch (GameData.SD().type)
		{
			case LevelType.CollectBalloon:
				GameData.Instance.GameController = gameObject.AddComponent<BalloonGameController>();
				break;

			case LevelType.TargetScore:
				GameData.Instance.GameController = gameObject.AddComponent<TargetScoreGamecontroller>();
				break;

			default:
				GameData.Instance.GameController = gameObject.AddComponent<GameController>();
				break;
		}
	}

	// Update is called once per frame
	void Update()
	{
	}
}
