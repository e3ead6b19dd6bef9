/*
 * Serializable wrapper that holds an array of UI Text components as one field.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using Helpers;


[Serializable]
public class ArrayText
{

    public Text[] data;
}
