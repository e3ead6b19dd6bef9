/*
 * Asset that holds the level list; levels are numbered from 1 over item.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelDataList : ScriptableObject {

    [HideInInspector]
    public List<LevelUnitData> item;

    void Start () {
		
	}
	
	void Update () {
		
	}
}
