// Stand-in for the levels-map plug-in (global namespace): the LevelsMap component over the level
// buttons (MapLevel, one per level, with its number, stars and lock), which raises LevelSelected
// when an unlocked level is clicked while clicks are enabled, and walks the map's character to a
// level and raises LevelReached when it gets there.
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class LevelReachedEventArgs : EventArgs
{
    public int Number { get; private set; }

    public LevelReachedEventArgs(int number) { Number = number; }
}

public class MapLevel : MonoBehaviour
{
    public int Number;
    public int StarsCount;
    public bool IsLocked;

    /// What a click on the level's button does.
    public void Click()
    {
        var map = GetComponentInParent<LevelsMap>();
        if (map != null) map.SelectLevel(Number);
    }
}

public class LevelsMap : MonoBehaviour
{
    public static event EventHandler<LevelReachedEventArgs> LevelSelected;
    public static event EventHandler<LevelReachedEventArgs> LevelReached;

    /// The map's character (optional) that walks to a level; the walk takes WalkDuration seconds.
    public Transform character;
    public float WalkDuration = 1f;

    public bool IsClickEnabled = true;

    static LevelsMap current;
    [NonSerialized] bool ready;

    /// True once the map of the loaded scene has its level buttons in place (after its Start).
    public static bool IsInitComplete() => current != null && current.ready;

    MapLevel[] Levels => GetComponentsInChildren<MapLevel>(true);

    /// The highest level number that is not locked (the first level if all are).
    public int lastUnlockedNumber
    {
        get
        {
            var levels = Levels;
            if (levels.Length == 0) return 1;
            var open = levels.Where(l => !l.IsLocked).ToArray();
            return open.Length > 0 ? open.Max(l => l.Number) : levels.Min(l => l.Number);
        }
    }

    public MapLevel GetLevel(int number) => Levels.FirstOrDefault(l => l.Number == number);

    void Awake() => current = this;

    void Start()
    {
        current = this;
        ready = true;
    }

    void OnDestroy()
    {
        if (current == this) current = null;
    }

    /// A click on level `number`: raises LevelSelected when clicks are enabled and it is unlocked.
    public void SelectLevel(int number)
    {
        var level = GetLevel(number);
        if (!IsClickEnabled || level == null || level.IsLocked) return;
        LevelSelected?.Invoke(this, new LevelReachedEventArgs(number));
    }

    /// Walks the character of the current map to level `number`, then raises LevelReached.
    public static void GoToLevel(int number)
    {
        if (current == null) return;
        var level = current.GetLevel(number);
        if (level == null) return;
        current.StartCoroutine(current.Walk(level));
    }

    IEnumerator Walk(MapLevel level)
    {
        if (character != null) character.DOMove(level.transform.position, WalkDuration).SetEase(Ease.Linear);
        yield return new WaitForSeconds(WalkDuration);
        LevelReached?.Invoke(this, new LevelReachedEventArgs(level.Number));
    }
}
