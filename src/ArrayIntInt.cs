/*
 * Serializable wrapper that holds an array of ArrayInt entries as one field.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using Helpers;


[Serializable]
public class ArrayIntInt
{
    public ArrayInt[] dataUnit;
}
