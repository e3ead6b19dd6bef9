/*
 * Runs a Unity grid puzzle board. Blocks live in _blockDic and tiles in _tileDic, both keyed by
 * "column,row" strings, and Start builds them from the selected level. Each frame the player can
 * drag a block and release it to fall. FixedUpdate lands falling blocks in cells, and a flood fill
 * then clears groups of three or more same-type animals. The CurrentPlayerMoveNum setter counts
 * moves and drives drop-downs and running out of moves, while each removal drives pile-ups,
 * drop-down triggers and praise. Boosters, effect blocks and the level-end sequence share
 * gamePlayState and _effectCount, and most of them wait for a calm board before acting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using DG.Tweening;
using UnityEngine.Analytics.Experimental;

/// <summary>
/// Subclasses can override the virtual hooks: Start, the update methods, the touch handlers,
/// RightForClean, BlockIsCalmDown, DoWorkAfterCalmDown, BlockPileUp, DoGameCompletedCheck and
/// SuckHoldCollectWork. The last two do nothing here.
/// </summary>
public class GameController : MonoBehaviour {

  public GameObject _blockPrefabs;
  public GameObject _blockTilePrefabs;
  public GameObject _blockEffectIconPrefabs;
  protected BlockScript _currentMovingBlock;
  protected BlockPos _currentMovingBlockPos;
  /// <summary>
  /// Set by BlockMoveWork to the block whose drag last cost a move. While a block is still this
  /// one, dragging it again costs no move.
  /// </summary>
  public BlockScript _lastMovingBlock;
  /// <summary>
  /// Start fills this with four objects found by name, in the order bottom, left, right, top, and
  /// then moves them to frame the board.
  /// </summary>
  public GameObject[] _boxColliders;

  /// <summary>
  /// Blocks on the board, keyed by getBlockPosStr, for example "3,0" for column 3, row 0. Each key
  /// holds one block, and the match search, falling, landing and calm-down checks all read this
  /// map.
  /// </summary>
  public Dictionary<string, BlockScript> _blockDic;
  /// <summary>
  /// One tile for every cell of the level grid, including cells flagged IsNoneTile. A key that is
  /// missing here lies outside the grid.
  /// </summary>
  protected Dictionary<string, BlockTile> _tileDic;
  public GameObject _effectLayer;
  /// <summary>
  /// Holds the newest calm-down polling coroutine started for a pile-up, so that TriggerBlockPileUp
  /// can stop the older one.
  /// </summary>
  Coroutine _pileUpCoroutine;
  /// <summary>
  /// Number of block effects still playing. BlockEffectWork raises it and ReduceEffectCount lowers
  /// it after a delay. Both calm-down checks need it to be zero or less.
  /// </summary>
  protected int _effectCount = 0;
  /// <summary>
  /// True while a block is being dragged, which stops BlockTouchDownWork from picking another one.
  /// BlockMoveWork clears it.
  /// </summary>
  protected bool _isControllBlock = false;
  /// <summary>
  /// A pile-up runs only while animalNum is below this value. It is rolled again after every
  /// pile-up round.
  /// </summary>
  protected int currentPileUpTriggerNum = -1;
  private int _currentPlayerMoveNum = 50;

  /// <summary>
  /// Counts down on each spent move, and a random drop-down starts when it reaches zero.
  /// </summary>
  private int _currentDropDownTime;
  /// <summary>
  /// Threshold compared with animalNum by BlockDropDownTrigerWork. It is rolled once in Start.
  /// </summary>
  private int _currentDropDownTriggerNum;

  Coroutine happyTimeWorkCoroutine;
  Coroutine happyTimeDelayWorkCoroutine;
  Coroutine showLevelCompleteEffectCoroutine;
  public float cleanTime = 1f;
  /// <summary>
  /// Keys of the level's random rate table, each in "blockType:iceType" form. GetBlockRandomType
  /// draws from a copy of this list.
  /// </summary>
  List<string> randomBlockTypeList;
  /// <summary>
  /// Latched by the move setter the first time the count drops by exactly one. It gates the
  /// one-time life charge and the use of level boosters.
  /// </summary>
  public bool isMadeFirstMove = false;
  /// <summary>
  /// Running count of animal blocks. It rises whenever a block is created with an animal type and
  /// falls in RemoveBlockFromStage. Pile-up and drop-down triggers compare it with their
  /// thresholds.
  /// </summary>
  protected int animalNum = 0;
  /// <summary>
  /// Filled once with every column index when the level lists no drop positions, and then reused as
  /// the column pool for random drop-downs.
  /// </summary>
  List<int> randomColList = new List<int>();

  int _currentPlayerScore;
  /// <summary>
  /// Score that fills the star slider, set in Start to levelMoveNum times starFactor.
  /// </summary>
  int _threeStarNum;

  protected GameData _gd;

  /// <summary>
  /// First animal picked with the switch booster, kept until the second pick or a cancel.
  /// </summary>
  BlockScript blockWaitingForSwitch = null;
  /// <summary>
  /// Created inside a delayed callback of the unicorn booster. The missile callbacks read its
  /// position, so they are scheduled later than that callback.
  /// </summary>
  GameObject unicornChargeEffect = null;
  /// <summary>
  /// Selection markers for the switch booster. They are destroyed when the swap runs or the
  /// selection is cancelled.
  /// </summary>
  List<GameObject> switchSelectEffectList = new List<GameObject>();

  private int oldMoveNum;
  private int praiseCnt = 0;
  /// <summary>
  /// Set while a praise text is showing, so that a second one is not shown over it.
  /// </summary>
  private bool isShowPraiseTx = false;
  /// <summary>
  /// Keeps more than one pile-up from being scheduled. It is cleared when a pile-up ends or
  /// declines to run.
  /// </summary>
  protected bool isTrigerPile = false;

  /// <summary>
  /// Lock that keeps drop-downs from piling onto each other. Both the countdown drop-down and
  /// BlockDropDownTrigerWork set it, and RemoveBlockFromStage checks it.
  /// </summary>
  private bool isTriggerDropDown = false;
  private Coroutine praiseCntCorotine;
  private int currentPraiseNum;

  protected int CurrentPlayerMoveNum {
    get { return _currentPlayerMoveNum; }
    set {
      // The first move is detected only by a drop of exactly one, for example 20 to 19. At that
      // point one life is taken and each level booster that was checked and is in stock loses one
      // unit.
      if (isMadeFirstMove == false) {
        if (_currentPlayerMoveNum - 1 == value) {
          isMadeFirstMove = true;
          Helper.GD().LifeNum -= 1;
          CheckLevelBoosterAndUse(BoosterType.BoosterType_CatBomb);
          CheckLevelBoosterAndUse(BoosterType.BoosterType_RainbowBomb);
          CheckLevelBoosterAndUse(BoosterType.BoosterType_CrossBomb);
        }
      }

      // The value before the change is kept so that the drop-down countdown below reacts only to
      // decreases, not to moves that are added back.
      int originalMoveNum = _currentPlayerMoveNum;
      // Negative values are clamped to zero, so a decrement at zero leaves zero.
      if (value < 0) {
        _currentPlayerMoveNum = 0;
      } else {
        _currentPlayerMoveNum = value;
      }

      // Reaching zero checks a score target first. SwitchToGameCompleteState defers its work until
      // the board is calm, so the out-of-moves path still runs here. Its PendingLevelFailed state
      // is one of the states the completion path accepts.
      if (_currentPlayerMoveNum <= 0) { //Trigger Happy Time
        if (GameData.SD().type == LevelType.TargetScore && CurrentPlayerScore >= GameData.SD().targetScore) {
          SwitchToGameCompleteState();
        }
        if (Helper.GD().gamePlayState == GamePlayState.GamePlayNormal) {
          OutOfMovePanel();
        }
      }
      // The move label is refreshed on every set, including the first one from Start.
      GameData.Instance.UIController.moveTxt.text = _currentPlayerMoveNum.ToString();



      // Drop-down countdown. When the counter is zero or below and no drop-down is locked, one
      // starts after a random delay of 0 to 1 second and the counter is re-rolled. For example, a
      // roll of 3 becomes 2 after this move's decrement, then 1, then 0, so the next drop-down
      // comes on the third move after this one.
      if (GameData.SD().isDropDownBlock && originalMoveNum > _currentPlayerMoveNum) {
        if (_currentDropDownTime <= 0 && !isTriggerDropDown) {
          isTriggerDropDown = true;
          // The lock is cleared in the callback handed to Helper.DW, so two quick moves cannot
          // start two drop-downs.
          Helper.DW(0.35f, () => {
            isTriggerDropDown = false;
          });
          StartCoroutine(BlockDropDownDelay(UnityEngine.Random.Range(0f, 1f)));
          _currentDropDownTime = GetDropDownTime();
        }
        _currentDropDownTime -= 1;
      }
    }
  }

  /// <summary>
  /// Uses up one unit of a booster only when it is both in stock and checked for this level. The
  /// matching booster block was already placed on the board in Start.
  /// </summary>
  private void CheckLevelBoosterAndUse(BoosterType bType) {
    var num = Helper.GD().GetBoosterNumByType(bType);
    var check = Helper.GD().GetBoosterIsCheckByType(bType);
    if (num > 0 && check) {
      Helper.GD().SetBoosterNumByType(bType, num - 1);
    }
  }

  /// <summary>
  /// Puts the game into PendingLevelFailed and waits for a calm board, so that points from the last
  /// move can still reach the target. The failure is confirmed only if the state has not changed by
  /// the time the inner callback runs. HappyTimeWork, for example, replaces it with InHappyTime.
  /// </summary>
  private void OutOfMovePanel() {
    Helper.GD().gamePlayState = GamePlayState.PendingLevelFailed;
    System.Action tpAct1 = new System.Action(() => {
      // The last move's points are in once the board is calm, so a score target they reach wins.
      if (GameData.SD().type == LevelType.TargetScore && CurrentPlayerScore >= GameData.SD().targetScore) {
        SwitchToGameCompleteState();
      }
      System.Action tpAct2 = new System.Action(() => {
        // Any state other than PendingLevelFailed here means a completion path took over, and then
        // no failure is shown.
        if (Helper.GD().gamePlayState == GamePlayState.PendingLevelFailed) {
          Helper.GD().gamePlayState = GamePlayState.LevelFailed;
          GameData.Instance.UIController.ShowOutOfMovePanel();
          AnalyticsEvent.LevelFail(Helper.GD().SelectedLevelNum);
        }
      });
      Helper.DW(1.2f, tpAct2);
    });
    // There is nothing to cancel for this wait, so the handle of each polling coroutine is
    // dropped.
    System.Action<Coroutine> setCoroutine = (Coroutine co) => {
    };
    StartCoroutine(DoWorkAfterCalmDown(tpAct1, setCoroutine, 0f));
  }
  /// <summary>
  /// Setting the score updates the label and tweens the star slider over 0.5 s towards score
  /// divided by _threeStarNum. For example, 600 points against 1200 moves the slider to 0.5.
  /// </summary>
  public virtual int CurrentPlayerScore {
    get { return _currentPlayerScore; }
    set {
      _currentPlayerScore = value;
      GameData.Instance.UIController.scoreTxt.text = _currentPlayerScore.ToString();

      float resScore = ((float)_currentPlayerScore) / ((float)_threeStarNum);
      DOTween.To(x => GameData.Instance.UIController.starSlider.value = x, GameData.Instance.UIController.starSlider.value, resScore, 0.5f);
    }
  }

  virtual protected void Start() {
    _gd = GameData.Instance;
    _blockPrefabs = GameData.Instance._blockPrefabs;
    _blockTilePrefabs = GameData.Instance._blockTilePrefabs;
    // The keys are cached once, and GetBlockRandomType copies this list on every call.
    randomBlockTypeList = Helper.SD().randomRateDic.dictionary.Keys.ToList();

    // The four walls must exist in the scene under these names, because later code reads their
    // transforms and BoxCollider2D components.
    _boxColliders = new GameObject[4];
    _boxColliders[0] = GameObject.Find("BottomBox");
    _boxColliders[1] = GameObject.Find("LeftBox");
    _boxColliders[2] = GameObject.Find("RightBox");
    _boxColliders[3] = GameObject.Find("TopBox");
    _blockEffectIconPrefabs = GameData.Instance._blockEffectIconPrefabs;
    _effectLayer = Helper.UC().effectLayer;

    _blockDic = new Dictionary<string, BlockScript>();
    LevelUnitData selectedLvData = GameData.Instance.SelectedLvData;
    // The board is built only when the level has square data. Without it, only the move callback
    // below is registered.
    if (selectedLvData != null && selectedLvData.squareBlockList.Count() > 0) {
      // Fixed blocks are placed in the first pass and random ones in the second. This lets
      // GetBlockRandomType see every fixed block and every random block placed so far when it
      // avoids ready-made groups.
      InitBlock(selectedLvData, false);
      InitBlock(selectedLvData, true);
      // Tiles are created after the blocks. The random-type checks during InitBlock read only
      // _blockDic, so they do not need tiles.
      _tileDic = new Dictionary<string, BlockTile>();
      // squareBlockList is indexed first by column and then by row. Rows run from top to bottom
      // and columns from left to right.
      for (int row = selectedLvData.maxRowAndColumn.row - 1; row >= 0; row--) {
        for (int column = 0; column < selectedLvData.maxRowAndColumn.column; column++) {
          SquareBlock sb = selectedLvData.squareBlockList[column].listItem[row];
          GameObject blockTileObj = Instantiate(_blockTilePrefabs, transform);
          BlockTile blockTile = blockTileObj.GetComponent<BlockTile>();
          blockTile.IsNoneTile = sb.isNoneTile;
          blockTile.transform.localPosition = getBlockRealPosByPos(column, row);
          blockTile.Pos = new BlockPos(column, row);
          _tileDic.Add(getBlockPosStr(column, row), blockTile);
        }
      }
      // The board is centred just below the middle of the viewport. Half the board size is
      // subtracted, so the transform sits at the grid's bottom-left corner, and every cell's local
      // position is measured from that corner. For example, 8 columns of width 1 move the corner 4
      // units left of centre.
      Vector2 lbCorner = Camera.main.ViewportToWorldPoint(new Vector2(0.5f, 0.49f));
      lbCorner = new Vector2(lbCorner.x - (selectedLvData.maxRowAndColumn.column * GameData.blockSize.width / 2), lbCorner.y - (selectedLvData.maxRowAndColumn.row * GameData.blockSize.height / 2));
      transform.position = new Vector2(lbCorner.x, lbCorner.y);


      // The bottom wall takes the top wall's x before the top wall moves, and only its y is set to
      // the board's bottom edge.
      _boxColliders[0].transform.position = new Vector2(_boxColliders[3].transform.position.x, transform.position.y);
      _boxColliders[1].transform.position = new Vector2(transform.position.x, _boxColliders[1].transform.position.y);
      // The right wall sits at the left edge plus the board width, and the top wall sits at the
      // bottom edge plus the board height.
      _boxColliders[2].transform.position = new Vector2((transform.position.x + (selectedLvData.maxRowAndColumn.column * GameData.blockSize.width)), _boxColliders[2].transform.position.y);
      _boxColliders[3].transform.position = new Vector2(_boxColliders[3].transform.position.x, (transform.position.y + (selectedLvData.maxRowAndColumn.row * GameData.blockSize.height)));

      // Both side walls are stretched to the board height while keeping their own width.
      Vector2 sz = new Vector2(_boxColliders[1].GetComponent<BoxCollider2D>().size.x, (selectedLvData.maxRowAndColumn.row * GameData.blockSize.height));
      _boxColliders[1].GetComponent<BoxCollider2D>().size = sz;
      _boxColliders[2].GetComponent<BoxCollider2D>().size = sz;

      // A first match pass after 0.5 s clears any group that the level layout already contains.
      StartCoroutine(BlockCleaningWorkDelay(null, 0.5f));
      if (GameData.SD().isDropDownBlock) {
        _currentDropDownTime = GetDropDownTime();
        _currentDropDownTriggerNum = GetDropDownTriggerNum();
      }
      // Assigned through the property so the move label updates. isMadeFirstMove is still false at
      // this point.
      CurrentPlayerMoveNum = GameData.SD().levelMoveNum; //Move Number Set
      oldMoveNum = CurrentPlayerMoveNum;
      // For example, 20 moves with a starFactor of 60 give a full slider at 1200 points.
      _threeStarNum = GameData.SD().levelMoveNum * GameData.SD().starFactor;
      // UnityEngine.Random.Range with int arguments excludes its upper bound, so x = 3 and y = 6
      // yield 3, 4 or 5. The drop-down rolls add 1 to include y.
      currentPileUpTriggerNum = UnityEngine.Random.Range(GameData.SD().pileUpTriggerNum.x, GameData.SD().pileUpTriggerNum.y);
      // Booster blocks are only placed here. Their stock is charged on the first move in
      // CheckLevelBoosterAndUse.
      CheckAndCreateBoosterBlock(BoosterType.BoosterType_CatBomb);
      CheckAndCreateBoosterBlock(BoosterType.BoosterType_RainbowBomb);
      CheckAndCreateBoosterBlock(BoosterType.BoosterType_CrossBomb);

      Helper.GD().CacheBlockOutlineEffects();
    }

    // Lets code outside this class add moves, which go through the same setter as any other change
    // to the move count.
    Helper.GD().addCurrentMoveCommand = AddCurrentMoveAction;
  }
  private void AddCurrentMoveAction(int addMoveNum) {
    CurrentPlayerMoveNum += addMoveNum;
  }

  /// <summary>
  /// Turns one plain random animal into a booster block, with ice4, ice5 or ice6 matching the cat,
  /// rainbow or cross bomb. Nothing happens when no such animal exists.
  /// </summary>
  private void CheckAndCreateBoosterBlock(BoosterType bType) {
    var num = Helper.GD().GetBoosterNumByType(bType);
    var check = Helper.GD().GetBoosterIsCheckByType(bType);
    if (num > 0 && check) {
      // Returns null on a board with no ice-free random animal, and in that case no booster block
      // is placed.
      var block = GetBoosterNeedBlock();
      if (block != null) {
        block.boosterType = bType;
        block.Type = BlockType.boosterBlock;
        IceType iceType = IceType.none;
        switch (bType) {
          case BoosterType.BoosterType_CatBomb:
            iceType = IceType.ice4;
            break;
          case BoosterType.BoosterType_RainbowBomb:
            iceType = IceType.ice5;
            break;
          case BoosterType.BoosterType_CrossBomb:
            iceType = IceType.ice6;
            break;
        }
        block.BlockIceType = iceType;

        // Two animations are handed to Helper.DW with 0.3 and 1.3 as their first arguments.
        Helper.DW(0.3f, () => {
          block.BoosterChangeAnim();
        });

        Helper.DW(1.3f, () => {
          block.ItemMoveAnim();
        });

      }
    }
  }

  /// <summary>
  /// Samples the blocks in random order without replacement, so each block is looked at once at
  /// most. It returns the first block that is both isRandomBlock and an animal, or null when none
  /// is found.
  /// </summary>
  private BlockScript GetBoosterNeedBlock() {
    BlockScript resBlock = null;
    var bList = _blockDic.Values.ToList();
    while (resBlock == null && bList.Count > 0) {
      int i = UnityEngine.Random.Range(0, bList.Count);
      var block = bList[i];
      if (block.isRandomBlock && isAnimal(block.Type)) {
        resBlock = block;
      }
      bList.RemoveAt(i);
    }
    return resBlock;
  }

  private int GetDropDownTriggerNum() {
    LevelUnitData lv = GameData.Instance.SelectedLvData;
    // The upper bound is raised by one so both ends can occur. For example, a range of 2 to 4
    // yields 2, 3 or 4.
    return UnityEngine.Random.Range(lv.dropDownTrigger.x, lv.dropDownTrigger.y + 1);
  }
  private int GetDropDownTime() {
    LevelUnitData lv = GameData.Instance.SelectedLvData;
    return UnityEngine.Random.Range(lv.dropDownTime.x, lv.dropDownTime.y + 1);
  }

  /// <summary>
  /// Called twice from Start. With isAddRandomBlock false it creates only fixed blocks, and with
  /// true only random ones. Empty squares are skipped in both passes.
  /// </summary>
  private void InitBlock(LevelUnitData selectedLvData, bool isAddRandomBlock) {
    for (int row = selectedLvData.maxRowAndColumn.row - 1; row >= 0; row--) {
      for (int column = 0; column < selectedLvData.maxRowAndColumn.column; column++) {
        SquareBlock sb = selectedLvData.squareBlockList[column].listItem[row];
        if (sb.blockData.type != BlockType.empty) {
          if (sb.blockData.type == BlockType.random && isAddRandomBlock) {
            BlockScript block = CreateBlock(sb);
            // Chooses a type that avoids forming a group of three with the blocks already placed.
            GetBlockRandomType(block);
            // Type is assigned back through its own setter after GetBlockRandomType set it with
            // SetBlockTypeWithoutChangeColor.
            block.Type = block.Type;
            // Ice written in the level data replaces any ice that came from the random key.
            if (sb.blockData.iceType != IceType.none) {
              block.BlockIceType = sb.blockData.iceType;
            }
            // Only random blocks left without ice are flagged, and GetBoosterNeedBlock picks
            // booster spots only among flagged blocks.
            if (block.BlockIceType == IceType.none) {
              block.isRandomBlock = true;
            }

            if (isAnimal(block.Type)) {
              animalNum += 1;
            }
          } else if (sb.blockData.type != BlockType.random && !isAddRandomBlock) {
            // Fixed blocks take their whole BlockData from the level rather than a random type.
            BlockScript block = CreateBlock(sb);
            block.BlockData = sb.blockData;
            if (isAnimal(block.Type)) {
              animalNum += 1;
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Pairs with the increment in BlockEffectWork, so the effect keeps the board from counting as
  /// calm for this long.
  /// </summary>
  IEnumerator ReduceEffectCount(float delay) {
    yield return new WaitForSeconds(delay);
    _effectCount--;
  }
  /// <summary>
  /// Returns the started coroutine so a caller can stop it before the action runs.
  /// </summary>
  public Coroutine DoActionWithDelay(float delay, Action act) {
    return StartCoroutine(ActionWithDelay(delay, act));
  }
  public IEnumerator ActionWithDelay(float delay, Action act) {
    yield return new WaitForSeconds(delay);
    act();
  }

  /// <summary>
  /// Tries the rate-table keys in random order without repeating one. The first key that leaves the
  /// block's same-type group at two or fewer is kept. When the list runs out, the last key tried
  /// stays, even if it forms a group. With isForPileUpCheck, blocks that are moving in a pile-up
  /// also count as neighbours.
  /// </summary>
  protected void GetBlockRandomType(BlockScript block, bool isForPileUpCheck = false) {
    List<String> tempList = new List<string>(randomBlockTypeList);
    while (true) {
      int rndindex = UnityEngine.Random.Range(0, tempList.Count());

      // Keys have the form "blockType:iceType". For example, "3:0" gives type 3 with ice 0.
      int[] blockTypeAndice = GetChoiseBlockTypeByKeyStr(tempList[rndindex]);
      block.State = BlockState.Normal;
      block.SetBlockTypeWithoutChangeColor((BlockType)blockTypeAndice[0]);
      // Ice from the key is written only while the block has none, so ice that came from the level
      // is never replaced.
      if (block.BlockIceType == IceType.none) {
        block.BlockIceType = (IceType)blockTypeAndice[1];
      }
      tempList.RemoveAt(rndindex);
      // The last key is taken without a group check, so the loop always ends even on a board where
      // every type would form a group.
      if (tempList.Count() == 0) { //This is to ensure no lock due to even not be able to make 3 in a row
        Debug.Log("error break");
        break;
      }
      // The group includes the block itself, so a count of 2 means it touches just one block of
      // the same type.
      if (GetBlockNeedCleanList(block, isForPileUpCheck).Count() <= 2) {
        break;
      }
    }
  }
  /// <summary>
  /// Places a new block under this transform at the centre of cell sb.pos and copies the ice type
  /// from sb. The type is left for the caller to set.
  /// </summary>
  public BlockScript CreateBlock(SquareBlock sb) {
    GameObject blockObj = Instantiate(_blockPrefabs, transform);
    BlockScript bs = blockObj.GetComponent<BlockScript>();
    BlockScript originBs = _blockPrefabs.GetComponent<BlockScript>();
    bs.Pos = sb.pos;
    bs.transform.parent = this.transform;
    bs.transform.localPosition = getBlockRealPosByPos(sb.pos.column, sb.pos.row);
    bs.BlockIceType = sb.blockData.iceType;
    return bs;
  }

  /// <summary>
  /// Waits, then runs one drop-down. A drop-down that starts outside normal play does nothing.
  /// </summary>
  protected IEnumerator BlockDropDownDelay(float delay, bool isTrigger = false) {
    yield return new WaitForSeconds(delay);
    BlockDropDown(isTrigger);
  }
  /// <summary>
  /// Spawns falling blocks above columns that have room. In trigger mode it tries one column per
  /// board column, in list order. Otherwise it uses a random count from dropDownNum and random
  /// columns. A configured position list caps the count and supplies the columns. A column needs
  /// more than maxLeftOver free cells to get a block.
  /// </summary>
  private void BlockDropDown(bool isTrigger, int maxLeftOver = 1) {
    // Does nothing during pile-ups, boosters, happy time or a pending failure.
    if (GameData.Instance.gamePlayState == GamePlayState.GamePlayNormal) {
      int time = 0;
      if (isTrigger) {
        time = Helper.SD().maxRowAndColumn.column;
      } else {
        time = UnityEngine.Random.Range(GameData.SD().dropDownNum.x, GameData.SD().dropDownNum.y + 1);
      }
      // When the level lists drop positions, their number caps how many blocks can drop in one
      // call.
      int dropDownPosListLen = Helper.SD().dropDownPosList.Count();
      if (dropDownPosListLen > 0) {
        time = Mathf.Min(dropDownPosListLen, time);
      }
      List<SquareBlock> addSq = new List<SquareBlock>();
      // With no configured positions, every column is a candidate. The list is built only once and
      // then copied for each call.
      if (dropDownPosListLen <= 0 && randomColList.Count() <= 0) {
        for (int j = 0; j < GameData.SD().maxRowAndColumn.column; j++) {
          randomColList.Add(j);
        }
      }
      List<int> tempList = new List<int>();
      if (dropDownPosListLen > 0) {
        tempList = new List<int>(Helper.SD().dropDownPosList);
      } else {
        tempList = new List<int>(randomColList);
      }
      int i = 0;
      // i counts finished attempts. Retries below use continue without raising i, so another
      // column gets a chance while columns remain.
      while (i < time) {
        // In random mode the loop also ends once every candidate column has been tried.
        if (!isTrigger && tempList.Count() <= 0) {
          break;
        }
        int index = 0;
        if (!isTrigger) {
          int rndIndex = UnityEngine.Random.Range(0, tempList.Count());
          index = tempList[rndIndex];
          tempList.RemoveAt(rndIndex);
        } else {
          // Trigger mode walks the columns in order, taking each from the front of the list.
          index = tempList[0];
          tempList.RemoveAt(0);
        }

        int incTime = 0;
        int blockRow = -1;
        bool isNewPosHadSet = false;
        // Scans from one row above the grid downward. The spawn row is set at the first empty
        // tiled cell that has no tile above it, and is one row above that cell. incTime then
        // counts the free cells below it until a block or a missing tile ends the run. For
        // example, with rows 9 and 8 free and row 7 filled, blockRow is 10 and incTime is 2.
        for (int row = GameData.SD().maxRowAndColumn.row; row >= 0; row--) {
          if (IsTileHadAt(index, row) && GetBlockInDictionary(index, row, _blockDic) == null) {
            if (!isNewPosHadSet && !IsTileHadAt(index, row + 1)) {
              blockRow = row + 1;
              isNewPosHadSet = true;
            }
            if (isNewPosHadSet) {
              incTime += 1;
            }
          } else {
            if (isNewPosHadSet) {
              break;
            }
          }
        }
        if (isNewPosHadSet) {
          BlockPos newPos = new BlockPos(index, blockRow);
          bool isPosAdded = false;
          // Skips a spawn cell already used in this call, as happens when the position list
          // repeats a column, as long as other columns remain to be tried.
          foreach (var sb in addSq) {
            if (sb.pos.IsEqualPos(newPos) && tempList.Count() > 0) {
              isPosAdded = true;
              break;
            }
          }
          if (isPosAdded) {
            continue;
          }
          // With maxLeftOver at 1, at least two free cells are needed, so a column with one gap is
          // left alone.
          if (incTime > maxLeftOver) {
            SquareBlock addSquare = new SquareBlock(-1, -1);
            addSquare.pos = newPos;
            addSquare.blockData.type = BlockType.random;
            addSquare.blockData.iceType = IceType.none;
            // The drop rate table may choose a fixed type and ice. If no range is hit, the square
            // stays random and gets a match-avoiding type below.
            RateWork(addSquare, GameData.SD().dropRateDic.dictionary);
            BlockScript block = CreateBlock(addSquare);
            if (addSquare.blockData.type == BlockType.random) {
              GetBlockRandomType(block, true);
              block.Type = block.Type;
              block.BlockIceType = block.BlockIceType;
            } else {
              block.BlockData = addSquare.blockData;
            }
            if (isAnimal(block.Type)) {
              animalNum += 1;
            }
            // New blocks start falling with the fixed gravity speed. BlockCollisionWork lands them
            // once they are inside the column's tiles.
            block.State = BlockState.Falling;
            block.GetComponent<Rigidbody2D>().velocity = new Vector2(0f, GameData.GRAVITY);
            addSq.Add(addSquare);
          } else { //Retry
            // No room in this column. In random mode the attempt is not counted and the loop tries
            // another column.
            if (tempList.Count() > 0 && !isTrigger) {
              continue;
            }
          }
        } else { //if No space left, try step 1 again
          if (tempList.Count() > 0 && !isTrigger) {
            continue;
          }
        }
        // Reached on a spawn and on a failed attempt that cannot retry, so trigger mode makes
        // exactly one attempt per column.
        i++;
      }
    }
  }
  /// <summary>
  /// Roulette pick over percentages. It draws an integer from 0 to 99 and walks the keys, adding up
  /// their weights, and takes the key whose range from count to count plus value holds the draw.
  /// Both ends are inclusive, so a draw on a boundary matches two keys and the later key in the
  /// enumeration wins. For example, with weights 30 and 70, a draw of 45 picks the second key. If
  /// no range holds the draw, sb is left unchanged.
  /// </summary>
  protected static void RateWork(SquareBlock sb, Dictionary<string, float> dic) {
    int random = UnityEngine.Random.Range(0, 100);
    float count = 0f;
    foreach (string key in dic.Keys) {
      float value = dic[key];
      if ((random <= count + value) && (random >= count)) {
        int[] blockTypeAndice = GetChoiseBlockTypeByKeyStr(key);
        int blockType = blockTypeAndice[0];
        int blockIceType = blockTypeAndice[1];
        sb.blockData.type = (BlockType)blockType;
        sb.blockData.iceType = (IceType)blockIceType;
      }
      count += value;
    }
  }
  /// <summary>
  /// Builds the "blockType:iceType" key that GetChoiseBlockTypeByKeyStr reads back. For example,
  /// (3, 1) gives "3:1".
  /// </summary>
  public static string GetChoiseBlockTypeKeyByType(int blockType, int iceType) {
    return blockType + ":" + iceType;
  }
  /// <summary>
  /// Parses each part of the key as an integer, so "3:1" gives [3, 1]. Element 0 is the block type
  /// and element 1 is the ice type.
  /// </summary>
  public static int[] GetChoiseBlockTypeByKeyStr(string key) {
    return Array.ConvertAll(key.Split(':'), Convert.ToInt32);
  }
  /// <summary>
  /// Composites overlay over img one pixel at a time with standard alpha "over" blending and
  /// returns a new ARGB32 texture without mipmaps. Both textures must be readable, and overlay
  /// needs at least as many pixels as img.
  /// </summary>
  public static Texture2D MergeTextures(Texture2D img, Texture2D overlay) {
    Color[] imgColors = img.GetPixels();
    Color[] overlayColors = overlay.GetPixels();
    for (int i = 0; i < imgColors.Length; i++) {
      // Each channel is overlay times its alpha plus img times what remains. For example, overlay
      // red 1 at alpha 0.25 over img red 0.2 gives 0.25 + 0.15 = 0.4.
      float r = (overlayColors[i].r * overlayColors[i].a) + (imgColors[i].r * (1 - overlayColors[i].a));
      float g = (overlayColors[i].g * overlayColors[i].a) + (imgColors[i].g * (1 - overlayColors[i].a));
      float b = (overlayColors[i].b * overlayColors[i].a) + (imgColors[i].b * (1 - overlayColors[i].a));
      float a = overlayColors[i].a + (imgColors[i].a * (1 - overlayColors[i].a));

      imgColors[i] = new Color(r, g, b, a);
    }

    Texture2D result = new Texture2D(img.width, img.height, TextureFormat.ARGB32, false);
    result.SetPixels(imgColors);
    result.Apply();

    return result;
  }
  /// <summary>
  /// Returns one above the highest tiled row in the column, or -1 if the column has no tile. For
  /// example, with tiles up to row 6 it returns 7. Landing only happens below this row.
  /// </summary>
  protected int GetCeilRowOfColumn(int col) {
    int res = -1;
    for (int index = GameData.SD().maxRowAndColumn.row - 1; index >= 0; index--) {
      if (IsTileHadAt(col, index)) {
        res = index + 1;
        break;
      }
    }
    return res;
  }
  /// <summary>
  /// The falling check runs before touch handling each frame, so stacks start dropping before the
  /// player can grab a block that has lost its support.
  /// </summary>
  virtual protected void Update() {
    BlockFallingWork();
    BlockTouchWork();
    BlockTeleportWork();
    BoosterTouchWork();
  }
  /// <summary>
  /// Landing and snapping run in the physics step, where the velocity set on falling blocks is
  /// applied.
  /// </summary>
  virtual protected void FixedUpdate() {
    BlockCollisionWork();
  }
  virtual protected void LateUpdate() {

  }

  /// <summary>
  /// While a booster is being used and a command is set, a click hands the hit block to that
  /// command. It hands over animals, IsIceBubble and IsClound blocks. A click that hits nothing
  /// hands over null, and hitting any other collider does nothing.
  /// </summary>
  private void BoosterTouchWork() {
    if (Input.GetMouseButtonDown(0) && GameData.Instance.gamePlayState == GamePlayState.UsingBooster && Helper.GD().currentUsingBoosterCommand != null) {
      Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
      // Uses a single ray, unlike the wider circle cast used to pick blocks for dragging.
      RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction);

      if (hit.collider != null) {
        if (hit.collider.gameObject.tag == "Block") {
          BlockScript hitBlock = hit.collider.gameObject.GetComponent<BlockScript>();
          if (hitBlock) {
            if (isAnimal(hitBlock.Type) || Helper.IsIceBubble(hitBlock.Type) || Helper.IsClound(hitBlock.Type)) {
              Helper.GD().currentUsingBoosterCommand(hitBlock, new Vector2());
            }
          }
        }
      } else {
        Helper.GD().currentUsingBoosterCommand(null, new Vector2());
      }
    }
  }

  /// <summary>
  /// Plays one booster on the board. Each booster sets PlayingBoosterEffect while it runs, returns
  /// to GamePlayNormal and then calls currentUsingBoosterCompletedCommand if one is set. The switch
  /// booster's first tap does not set PlayingBoosterEffect.
  /// </summary>
  public void BoosterEffect(BoosterType bType, BlockScript targetBlock, Vector2 targetPos) {
    // Marks the target so the area effects in RemoveEffectBlock skip it and it is not cleaned
    // twice.
    if (targetBlock != null) {
      targetBlock.isHitByEffect = true;
    }
    switch (bType) {
      case BoosterType.BoosterType_Hammer:
        if (targetBlock != null) {
          // The hammer clean waits until the animator's layer 0 reaches a state named "Completed",
          // and then cleans the block and restores normal play.
          GameObject hammerAnim = Instantiate(Helper.UC().hammerAniPrefabs, _effectLayer.transform);
          hammerAnim.transform.position = targetBlock.transform.position;
          Animator hammerAnimAni = hammerAnim.transform.Find("HammerAnime").GetComponent<Animator>();
          Helper.GD().gamePlayState = GamePlayState.PlayingBoosterEffect;
          StartCoroutine(WaitForAnimComplete("Completed", hammerAnimAni, () => {
            CleanABlock(targetBlock);
            Destroy(hammerAnim);
            Helper.GD().audioSourcePlayer.PlayWithName("BoosterHammer");
            GameObject hammerExplore = Helper.UC().GetBoosterHammerExploreEffect();
            hammerExplore.transform.position = targetBlock.transform.position;
            Helper.GD().gamePlayState = GamePlayState.GamePlayNormal;
            if (Helper.GD().currentUsingBoosterCompletedCommand != null) {
              Helper.GD().currentUsingBoosterCompletedCommand();
            }
          }));
        }
        break;
      case BoosterType.BoosterType_Switch:
        if (targetBlock != null && isAnimal(targetBlock.Type) && targetBlock.State == BlockState.Normal) {
          // The switch booster takes two taps. The first animal tapped is remembered and marked. A
          // different second animal starts the swap after 1.5 seconds. Tapping the same block
          // again, or tapping something that is not a resting animal, clears the selection.
          if (blockWaitingForSwitch == null) {
            blockWaitingForSwitch = targetBlock;
            GameObject switchSelect = Helper.UC().GetBoosterSwitchSelectEffect();
            switchSelect.transform.position = blockWaitingForSwitch.transform.position;
            switchSelectEffectList.Add(switchSelect);
          } else if (targetBlock != blockWaitingForSwitch) {
            GameObject switchSelect = Helper.UC().GetBoosterSwitchSelectEffect();
            switchSelect.transform.position = targetBlock.transform.position;
            switchSelectEffectList.Add(switchSelect);
            // Locks normal input from the second pick until the swap callback restores
            // GamePlayNormal.
            Helper.GD().gamePlayState = GamePlayState.PlayingBoosterEffect;
            Helper.DW(1.5f, () => {
              //Swith the two block
              List<GameObject> swithEffectList = new List<GameObject>();
              for (int i = 0; i < 2; i++) {
                swithEffectList.Add(Helper.UC().GetBoosterSwitchEffect());
              }
              swithEffectList[0].transform.position = targetBlock.transform.position;
              swithEffectList[1].transform.position = blockWaitingForSwitch.transform.position;

              // The two blocks swap local positions, and ForceUpdateBlockPos is called on each of
              // them.
              Vector3 selectedPos = targetBlock.transform.localPosition;
              targetBlock.transform.localPosition = blockWaitingForSwitch.transform.localPosition;
              targetBlock.ForceUpdateBlockPos();
              blockWaitingForSwitch.transform.localPosition = selectedPos;
              blockWaitingForSwitch.ForceUpdateBlockPos();

              Helper.GD().gamePlayState = GamePlayState.GamePlayNormal;
              if (Helper.GD().currentUsingBoosterCompletedCommand != null) {
                Helper.GD().currentUsingBoosterCompletedCommand();
              }
              foreach (GameObject go in switchSelectEffectList) {
                Destroy(go);
              }
              // The swapped pair is checked for new groups through a separate Helper.DW callback.
              List<BlockScript> blocList = new List<BlockScript>();
              blocList.Add(blockWaitingForSwitch);
              blocList.Add(targetBlock);
              Helper.DW(0.1f, () => {
                BlockCleaningWork(blocList);
              });
              blockWaitingForSwitch = null;
              Helper.GD().audioSourcePlayer.PlayWithName("BoosterSwitch");

            });

          } else {
            blockWaitingForSwitch = null;
            foreach (GameObject go in switchSelectEffectList) {
              Destroy(go);
            }
          }
        } else {
          // A tap on anything that is not a resting animal cancels a pending first pick.
          blockWaitingForSwitch = null;
          foreach (GameObject go in switchSelectEffectList) {
            Destroy(go);
          }
        }

        break;
      case BoosterType.BoosterType_Unicorn:
        // The unicorn picks up to three blocks, turns each into ice4 one after another, and then
        // cleans them all together.
        Helper.GD().gamePlayState = GamePlayState.PlayingBoosterEffect;
        Vector2 myPos = new Vector2(-1.81f, 0.85f);
        GameObject unicornEffect = Helper.UC().GetBoosterUnicornEffect();
        Helper.GD().audioSourcePlayer.PlayWithName("Unicorn");
        // The charge effect is created in the callback handed to Helper.DW with 0.6. The missile
        // callbacks, which use values from 0.8 upward, read its position.
        Helper.DW(0.6f, () => {
          unicornChargeEffect = Instantiate(Helper.UC().unicornChargeEffect, unicornEffect.transform);
          unicornChargeEffect.transform.localPosition = new Vector2(-2.36f, 0.83f);
        });
        // Picks up to three distinct Normal animals without ice or with block ice. A picked block
        // stays in blockList, but the Contains check rejects it on the next draw. The loop ends
        // when three blocks are found or a pass finds none.
        List<BlockScript> blockList = _blockDic.Values.ToList();
        bool isOk = false;
        int cnt = 0;
        List<BlockScript> needCleanBlockList = new List<BlockScript>();
        do {
          isOk = false;
          while (blockList.Count() > 0) {
            int index = UnityEngine.Random.Range(0, blockList.Count());
            BlockScript block = blockList[index];
            if (isAnimal(block.Type) && block.State == BlockState.Normal) {
              if (block.BlockIceType == IceType.none || Helper.IsBlockIce(block.BlockIceType)) {
                if (!needCleanBlockList.Contains(block)) {
                  needCleanBlockList.Add(block);
                  isOk = true;
                  cnt++;
                  break;
                }
              }
            }
            blockList.Remove(block);
          }
        } while (cnt < 3 && isOk);
        // The first argument to Helper.DW goes 0.8, 2.0 and 3.2 for the three missiles. Each
        // missile's inner callback, at 0.35, sets ice4.
        float waitTime = 0.8f;
        foreach (BlockScript block in needCleanBlockList) {
          Helper.DW(waitTime, () => {
            GameObject missile = Helper.UC().GetBoosterUnicornMissileEffect();
            missile.transform.position = unicornChargeEffect.transform.position;
            missile.transform.DOMove(block.transform.position, 0.3f);
            Helper.GD().audioSourcePlayer.PlayWithName("UnicornFire");
            Helper.DW(0.35f, () => {
              Destroy(missile);
              block.BlockIceType = IceType.ice4;
            });
          });
          waitTime += 1.2f;
        }
        // The final clean uses 4.5, which is later than the last missile value of 3.2 plus 0.35.
        Helper.DW(4.5f, () => {
          foreach (BlockScript block in needCleanBlockList) {
            // A picked block that a match cleared meanwhile is gone already.
            if (block != null) {
              CleanABlock(block);
            }
          }
          Helper.DW(0.5f, () => {
            Destroy(unicornEffect);
          });
          Helper.GD().gamePlayState = GamePlayState.GamePlayNormal;
          if (Helper.GD().currentUsingBoosterCompletedCommand != null) {
            Helper.GD().currentUsingBoosterCompletedCommand();
          }
        });
        break;
      // Pulls up to 20 blocks into a portal. These are Normal animals, IsIceBubble or IsClound
      // blocks without ice or with block ice. Each picked block gets a suck coroutine with a delay
      // that grows by a shrinking step, and all picked blocks are removed together at the end.
      case BoosterType.BoosterType_BlueCandy:
        List<BlockScript> suckCandidates = _blockDic.Values.ToList();
        int suckKillMax = 20;
        List<BlockScript> needSuckBlockList = new List<BlockScript>();
        int candidatesLeft = suckCandidates.Count();
        GameObject boosterPortalEffect = Helper.UC().GetBoosterPortalEffect();
        boosterPortalEffect.transform.DOScale(2f, 0.6f);
        // The fade and pitch tweens run only when the sound player returned a source.
        AudioSource holeSound = Helper.GD().audioSourcePlayer.PlayWithName("BlockHole");
        if (holeSound != null) {
          holeSound.DOFade(0.6f, 1.5f);
          holeSound.DOPitch(2, 1.5f);
        }
        float suckWaitTime = 0.4f;
        float suckWaitFactor = 0.35f;
        float suckBaseTime = 0f;
        Helper.GD().gamePlayState = GamePlayState.PlayingBoosterEffect;
        do {
          isOk = false;
          // A picked block is not removed from the list. Its InDisappear state rejects it on a
          // later draw, and only rejected blocks are removed and reduce candidatesLeft.
          while (candidatesLeft > 0) {
            int index = UnityEngine.Random.Range(0, suckCandidates.Count());
            BlockScript block = suckCandidates[index];

            if (isAnimal(block.Type) || Helper.IsIceBubble(block.Type) || Helper.IsClound(block.Type)) {
              if (block.State == BlockState.Normal && !needSuckBlockList.Contains(block)) {
                if (Helper.IsBlockIce(block.BlockIceType) || block.BlockIceType == IceType.none) {
                  needSuckBlockList.Add(block);
                  isOk = true;
                  suckKillMax--;
                  // The step shrinks by 0.017 per pick, so the delays are 0.733, 1.049, 1.348 and
                  // so on. After 20 picks the last delay is 0.4 + 7 − 3.57 = 3.83 s.
                  suckWaitFactor -= 0.017f;
                  suckWaitTime += suckWaitFactor;
                  // Marked at once so that a later draw, or any other code checking for Normal,
                  // leaves the block alone while it waits.
                  block.State = BlockState.InDisappear;
                  StartCoroutine(BoosterEffectSuckABlock(block, boosterPortalEffect.transform.position, suckWaitTime));
                  // suckBaseTime ends as the largest delay, which times the closing step below.
                  if (suckWaitTime > suckBaseTime) {
                    suckBaseTime = suckWaitTime;
                  }
                  break;
                }
              }
            }
            suckCandidates.Remove(block);
            candidatesLeft--;
          }
        } while (suckKillMax > 0 && isOk);
        Helper.DW(suckBaseTime + 1f, () => {
          boosterPortalEffect.transform.DOScale(0f, 0.6f);
          if (holeSound != null) {
            holeSound.DOFade(0f, 0.6f);
            holeSound.DOPitch(0f, 0.6f);
          }
          Helper.DW(0.6f, () => {
            Helper.GD().audioSourcePlayer.StopWithName("BlockHole");
            Destroy(boosterPortalEffect.gameObject);
          });
          // Removed straight from the stage without a CleanController. Each block's 50 points were
          // added in BoosterEffectSuckABlock.
          foreach (BlockScript block in needSuckBlockList) {
            RemoveBlockFromStage(block);
          }
          Helper.GD().gamePlayState = GamePlayState.GamePlayNormal;
          if (Helper.GD().currentUsingBoosterCompletedCommand != null) {
            Helper.GD().currentUsingBoosterCompletedCommand();
          }
          DoGameCompletedCheck();
        });
        break;
    }
  }

  /// <summary>
  /// Hook for subclasses, called after the portal booster finishes. It does nothing here.
  /// </summary>
  virtual protected void DoGameCompletedCheck() {

  }

  /// <summary>
  /// After its delay, detaches the block's sprite animator and lifts the sprite and any active ice
  /// into the "Popup" layer above the board. It adds 50 points and flies the sprite into the portal
  /// while it spins and shrinks, then calls SuckHoldCollectWork with the block's type and ice.
  /// </summary>
  public IEnumerator BoosterEffectSuckABlock(BlockScript blockUnit, Vector3 target, float delay) {
    yield return new WaitForSeconds(delay);
    SpriteRenderer spSp = blockUnit._sprite.GetComponent<SpriteRenderer>();
    GameObject blockSp = blockUnit._sprite.gameObject;
    Destroy(blockSp.GetComponent<Animator>());
    Vector3 from = blockSp.transform.position;
    spSp.sortingLayerName = "Popup";
    spSp.sortingOrder = 3;
    spSp.maskInteraction = SpriteMaskInteraction.None;
    if (blockUnit.iceSprite.gameObject.activeSelf) {
      SpriteRenderer iceSp = blockUnit.iceSprite.GetComponent<SpriteRenderer>();
      iceSp.sortingLayerName = "Popup";
      iceSp.sortingOrder = 4;
      iceSp.maskInteraction = SpriteMaskInteraction.None;
    }
    // dis is half the straight distance. Speed is dis divided by 0.7 and time is dis divided by
    // speed, so every flight with a non-zero distance lasts 0.7 s.
    float dis = ((Vector2)(target - from)).magnitude / 2;
    GameData.Instance.UIController.ShowScoreLabelAt(blockSp.transform.position, 50, blockUnit.Type, true, "Booster");
    Helper.GC().CurrentPlayerScore += 50;
    float speed = dis / 0.7f;
    float time = dis / speed;
    AnimationCurve curveX = AnimationCurve.EaseInOut(0f, from.x, time, target.x);
    AnimationCurve curveY = AnimationCurve.EaseInOut(0f, from.y, time, target.y);
    // Rotation reaches a random whole angle from 90 to 359 degrees at 80% of the flight. Scale
    // goes 1.2 at 30%, 1 at 80% and 0 at the end.
    AnimationCurve rotationCurve = new AnimationCurve(new UnityEngine.Keyframe(0f, 0), new UnityEngine.Keyframe(time * 0.8f, UnityEngine.Random.Range(90, 360)));
    AnimationCurve curveScale = new AnimationCurve(new UnityEngine.Keyframe(time * 0.3f, 1.2f), new UnityEngine.Keyframe(time * 0.8f, 1), new UnityEngine.Keyframe(time, 0f));
    float startTime = Time.time;
    float distCovered = 0;
    Vector3 heading = from - target;
    float distance = heading.magnitude;
    Vector3 direction = heading / distance;

    // A middle key at 70% bends the path off the direct line, rotating it by dis times a random
    // whole number from 7 to 12 degrees.
    Vector3 direction1 = Quaternion.AngleAxis(dis * UnityEngine.Random.Range(7, 13), new Vector3(0, 0, 1)) * direction;
    Vector3 newHeading = direction1 * distance / 2;
    Vector3 newOffset = newHeading + target;
    curveX.AddKey(time * 0.7f, newOffset.x);
    curveY.AddKey(time * 0.7f, newOffset.y);

    Helper.GD().audioSourcePlayer.PlayWithName("BlockHoleSuck");
    while (distCovered < time) {
      // Despite its name, distCovered is the elapsed time in seconds, used to sample the curves.
      float distan = (Time.time - startTime) - distCovered;
      distCovered += distan;
      blockSp.transform.position = new Vector3(curveX.Evaluate(distCovered), curveY.Evaluate(distCovered), 0);
      blockSp.transform.localScale = new Vector3(curveScale.Evaluate(distCovered), curveScale.Evaluate(distCovered));
      blockSp.transform.eulerAngles = new Vector3(0f, 0f, rotationCurve.Evaluate(distCovered));
      yield return new WaitForEndOfFrame();
    }
    SuckHoldCollectWork(blockUnit.Type, blockUnit.BlockIceType);
  }
  /// <summary>
  /// Hook for subclasses that collect sucked blocks. It does nothing here.
  /// </summary>
  virtual protected void SuckHoldCollectWork(BlockType bType, IceType blockIceType) {
  }
  public IEnumerator WaitForAnimComplete(string name, Animator anim, Action act) {
    // Polls each frame until the current state on layer 0 has the given name, then runs the
    // action.
    yield return new WaitUntil(() => { return anim.GetCurrentAnimatorStateInfo(0).IsName(name); });
    act();
  }
  /// <summary>
  /// Only type1 to type7 count as animals.
  /// </summary>
  public bool isAnimal(BlockType bType) {
    bool isRes = false;
    if (bType == BlockType.type1 || bType == BlockType.type2 || bType == BlockType.type3 || bType == BlockType.type4
         || bType == BlockType.type5 || bType == BlockType.type6 || bType == BlockType.type7) {
      isRes = true;
    }
    return isRes;
  }
  /// <summary>
  /// Breadth-first flood fill over orthogonal neighbours of the same type. Work starts on a copy of
  /// _blockDic, and a key is removed from the copy once its block is taken, so each block joins the
  /// result once. The result includes the starting block. For example, an L of three same-type
  /// cells returns 3.
  /// </summary>
  private List<BlockScript> GetBlockNeedCleanList(BlockScript block, bool isForPileUpCheck = false) {
    Dictionary<string, BlockScript> tempBlockDic = new Dictionary<string, BlockScript>(_blockDic);
    List<BlockScript> resList = new List<BlockScript>();
    resList.Add(block);
    // Removing the start key first keeps it from being added again as its own neighbour's
    // neighbour.
    tempBlockDic.Remove(getBlockPosStr(block.Pos.column, block.Pos.row));
    for (int index = 0; index < resList.Count(); index++) {
      BlockScript removeBlock = resList[index];
      List<BlockScript> newList = GetSameTypeBlockFromSurronding(removeBlock, tempBlockDic, isForPileUpCheck);
      if (newList.Count() > 0) {
        resList.AddRange(newList);
      }
    }
    return resList;
  }
  /// <summary>
  /// Looks for groups of more than two and starts clearing them, scanning either the given blocks
  /// or the whole board. All members of a group are set to Cleaning and share one CleanController.
  /// Nothing runs during happy time, level complete, pile-up or level failed.
  /// </summary>
  public void BlockCleaningWork(List<BlockScript> blockListValue = null) {
    if (Helper.GD().gamePlayState == GamePlayState.InHappyTime || Helper.GD().gamePlayState == GamePlayState.LevelComplete
      || Helper.GD().gamePlayState == GamePlayState.PileUpBlock || Helper.GD().gamePlayState == GamePlayState.LevelFailed) {
      return;
    }
    List<BlockScript> blockList;
    if (blockListValue == null) {
      blockList = _blockDic.Values.ToList();
    } else {
      blockList = blockListValue;
    }
    for (int index = 0; index < blockList.Count(); index++) {
      BlockScript block = blockList[index];

      // RightForClean also accepts blocks already in Cleaning, so a group found through them still
      // counts in full.
      if (RightForClean(block)) { //only this type can clean
        List<BlockScript> removeBlockList = GetBlockNeedCleanList(block);
        if (removeBlockList.Count() > 2) {

          // A group is marked only if at least one member is still Normal. Once a group is marked,
          // all its members are Cleaning, so finding the same group again from another listed
          // block changes nothing.
          bool isTrigerAnim = false;
          foreach (BlockScript b in removeBlockList) {
            if (b.State == BlockState.Normal) {
              isTrigerAnim = true;
              break;
            }
          }
          CleanController cr = new CleanController();

          for (int rmIndex = removeBlockList.Count() - 1; rmIndex >= 0; rmIndex--) {
            BlockScript removeBlock = removeBlockList[rmIndex];
            if (isTrigerAnim) {
              removeBlock.CleanAnim();
              removeBlock._cleanControler = cr;
              removeBlock.State = BlockState.Cleaning;
              cr.AddNeedCleanBlock(removeBlock);
            }
          }
          cr.StartClean(this);
        }
      }
    }
  }
  /// <summary>
  /// True only for a cell inside the grid whose tile is not a none tile. Cells off the board count
  /// as having no tile.
  /// </summary>
  public bool IsTileHadAt(int col, int row) {
    bool isHad = false;
    String key = getBlockPosStr(col, row);
    if (_tileDic.ContainsKey(key)) {
      isHad = !_tileDic[key].IsNoneTile;
    }
    return isHad;
  }
  public IEnumerator BlockCleaningWorkDelay(List<BlockScript> blockListValue = null, float delayTime = 0) {
    yield return new WaitForSeconds(delayTime);
    BlockCleaningWork(blockListValue);
  }
  /// <summary>
  /// Collects the four orthogonal neighbours that are cleanable and share the block's type.
  /// CheckBlockAndAddToList also removes each one from blockDic, which marks it as visited.
  /// </summary>
  private List<BlockScript> GetSameTypeBlockFromSurronding(BlockScript block, Dictionary<string, BlockScript> blockDic, bool isForPileUpCheck = false) {
    BlockPos blockPos = block.Pos;
    List<BlockScript> rtList = new List<BlockScript>();
    BlockScript upBlock = GetBlockInDictionary(blockPos.column, blockPos.row + 1, blockDic);
    BlockScript downBlock = GetBlockInDictionary(blockPos.column, blockPos.row - 1, blockDic);
    BlockScript leftBlock = GetBlockInDictionary(blockPos.column - 1, blockPos.row, blockDic);
    BlockScript rightBlock = GetBlockInDictionary(blockPos.column + 1, blockPos.row, blockDic);

    CheckBlockAndAddToList(upBlock, rtList, block.Type, blockDic, isForPileUpCheck);
    CheckBlockAndAddToList(downBlock, rtList, block.Type, blockDic, isForPileUpCheck);
    CheckBlockAndAddToList(leftBlock, rtList, block.Type, blockDic, isForPileUpCheck);
    CheckBlockAndAddToList(rightBlock, rtList, block.Type, blockDic, isForPileUpCheck);
    return rtList;
  }
  private void CheckBlockAndAddToList(BlockScript block, List<BlockScript> bList, BlockType type, Dictionary<string, BlockScript> blockDic, bool isForPileUpCheck = false) {
    // RightForClean returns false for null, so an edge or empty neighbour is skipped.
    if (RightForClean(block, isForPileUpCheck) && block.Type == type) {
      bList.Add(block);
      string key = getBlockPosStr(block.Pos.column, block.Pos.row);
      if (blockDic.ContainsKey(key)) {
        blockDic.Remove(key);
      }
    }
  }

  /// <summary>
  /// Only animals can be cleaned, and only while Normal or Cleaning. InPileUpMoving also counts
  /// during pile-up checks, because &amp;&amp; binds tighter than || and pairs that state with
  /// isForPileUpCheck.
  /// </summary>
  protected virtual bool RightForClean(BlockScript block, bool isForPileUpCheck = false) {
    return block != null && Helper.IsAnimal(block.Type)
      && (block.State == BlockState.Normal || block.State == BlockState.Cleaning || block.State == BlockState.InPileUpMoving && isForPileUpCheck);
  }

  /// <summary>
  /// Presence is tested in blockDic, but the block is read from _blockDic under the same key. A
  /// partial copy can therefore act as the set of keys still allowed.
  /// </summary>
  protected BlockScript GetBlockInDictionary(int column, int row, Dictionary<string, BlockScript> blockDic) {
    string key = getBlockPosStr(column, row);
    return blockDic.ContainsKey(key) ? _blockDic[key] : null;
  }

  /// <summary>
  /// IsClound blocks never teleport.
  /// </summary>
  protected virtual bool IsRightForTeleport(BlockType bType) {
    return !Helper.IsClound(bType);
  }

  /// <summary>
  /// When the pointer is more than 1.5 block widths away from the dragged block, finds the free
  /// tiled cell closest to the pointer. The block's own cell is also a candidate. If that cell
  /// differs from the block's present cell, a scan runs along the block's row and column, and the
  /// block jumps to the cell only if the scan finds another block and no missing tile.
  /// </summary>
  private void BlockTeleportWork() {
    if (_currentMovingBlock && IsRightForTeleport(_currentMovingBlock.Type)) {
      float dist = Vector2.Distance(_currentMovingBlock.transform.position, Camera.main.ScreenToWorldPoint(Input.mousePosition));
      if (dist > GameData.blockSize.width * 1.5) {
        List<BlockPos> emptyBlockPosList = new List<BlockPos>();
        BlockPos selfBlockPos = new BlockPos(_currentMovingBlock.Pos.column, _currentMovingBlock.Pos.row);
        // The block's recorded cell is a candidate, so it wins when it is closest and no jump
        // happens.
        emptyBlockPosList.Add(selfBlockPos);
        for (int i = 0; i < GameData.SD().maxRowAndColumn.column; i++) {
          for (int j = 0; j < GameData.SD().maxRowAndColumn.row; j++) {
            String key = getBlockPosStr(i, j);
            if (!_blockDic.ContainsKey(key) && !CheckTileNone(key)) {
              BlockPos bs = new BlockPos(i, j);
              emptyBlockPosList.Add(bs);
            }
          }
        }
        // The pointer is converted into the board's local space so it can be compared with cell
        // centres.
        Vector2 mouseCovertedPos = transform.InverseTransformPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition));
        emptyBlockPosList.Sort((BlockPos block1, BlockPos block2) => {
          Vector2 pos1 = getBlockRealPosByPos(block1.column, block1.row);
          Vector2 pos2 = getBlockRealPosByPos(block2.column, block2.row);
          return Vector2.Distance(pos1, mouseCovertedPos).CompareTo(Vector2.Distance(pos2, mouseCovertedPos));
        });
        BlockPos desPos = emptyBlockPosList[0];
        // The current cell comes from the block's physical position, which can differ from its
        // recorded Pos while it is being dragged.
        BlockPos movingPos = getBlockPosByRealPos(_currentMovingBlock.transform.localPosition.x, _currentMovingBlock.transform.localPosition.y);
        if (!desPos.IsEqualPos(movingPos)) {

          int minCol = Mathf.Min(movingPos.column, desPos.column);
          int maxCol = Mathf.Max(movingPos.column, desPos.column);
          int minRow = Mathf.Min(movingPos.row, desPos.row);
          int maxRow = Mathf.Max(movingPos.row, desPos.row);
          string selfKey = getBlockPosStr(movingPos.column, movingPos.row);
          bool isTileMissing = false;
          bool isKeyHad = false;
          // Scans the half-open range from min to max along the current row or column. isTileMissing
          // is set if any cell on the range lacks a tile, and isKeyHad is set if another block
          // sits on the range.
          Action<int, int, bool> func = (int min, int max, bool isCol) => {
            for (int index = min; index < max; index++) {
              String key = "";
              if (isCol) {
                key = getBlockPosStr(index, movingPos.row);
                if (!isTileMissing) {
                  isTileMissing = !IsTileHadAt(index, movingPos.row);
                }
              } else {
                key = getBlockPosStr(movingPos.column, index);
                if (!isTileMissing) {
                  isTileMissing = !IsTileHadAt(movingPos.column, index);
                }
              }
              if (!isKeyHad) {
                isKeyHad = (key != selfKey) && (_blockDic.ContainsKey(key));
              }
            }
          };
          // Both ranges are half-open. Columns are scanned on the block's own row and rows on the
          // block's own column, so the destination cell itself is never checked.
          func(minCol, maxCol, true);
          func(minRow, maxRow, false);
          if (isKeyHad && !isTileMissing) {
            _currentMovingBlock.transform.localPosition = getBlockRealPosByPos(desPos.column, desPos.row);
          }
        }
      }
    }
  }
  /// <summary>
  /// Handles release before a new press and then follows the pointer, all in the same frame.
  /// </summary>
  private void BlockTouchWork() {
    BlockTouchUpWork();
    BlockTouchDownWork();
    BlockTouchMovingWork();
  }
  /// <summary>
  /// Shows a hand sprite at the pointer on press, scaled to 0.8. It follows the dragged block or
  /// the pointer, and is reset to full scale on release.
  /// </summary>
  private void MoveHandWork() {
    if (Input.GetMouseButtonDown(0)) {
      Helper.UC().moveHand.gameObject.SetActive(true);
      Vector2 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
      Helper.UC().moveHand.transform.position = mousePos;
      Helper.UC().moveHand.gameObject.transform.DOScale(new Vector2(0.8f, 0.8f), 0.1f);
    }
    if (_currentMovingBlock != null) {
      Helper.UC().moveHand.transform.position = _currentMovingBlock.transform.position;
    } else if (Helper.UC().moveHand.activeSelf) {
      Vector2 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
      Helper.UC().moveHand.transform.position = mousePos;
    }
    if (Input.GetMouseButtonUp(0)) {
      Helper.UC().moveHand.gameObject.transform.localScale = new Vector2(1f, 1f);
    }
  }
  /// <summary>
  /// On release, a dragged block that is not IsClound becomes kinematic and starts falling at the
  /// gravity speed, and BlockCollisionWork lands it. An IsClound block has nothing to fall, so it
  /// turns Normal at once and its move is counted here.
  /// </summary>
  virtual protected void BlockTouchUpWork() {
    if (Input.GetMouseButtonUp(0)) {
      if (_currentMovingBlock && _currentMovingBlock.State == BlockState.Touched) {
        _currentMovingBlock.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        if (!Helper.IsClound(_currentMovingBlock.Type)) {
          _currentMovingBlock.GetComponent<Rigidbody2D>().velocity = new Vector2(0f, GameData.GRAVITY);
          _currentMovingBlock.State = BlockState.Falling;
        } else {
          _currentMovingBlock.State = BlockState.Normal;
          BlockMoveWork(_currentMovingBlock);
        }
        //We don't do DoWork here, we do that when the down moving block is touching sth

        _currentMovingBlock.Pos = getBlockPosByRealPos(_currentMovingBlock.transform.localPosition.x, _currentMovingBlock.transform.localPosition.y);
        if (Helper.IsClound(_currentMovingBlock.Type)) {
          Vector2 ceilValue = getBlockRealPosByPos(_currentMovingBlock.Pos.column, _currentMovingBlock.Pos.row);
          _currentMovingBlock.transform.DOLocalMove(ceilValue, 0.2f);
        } else {
          // Only the x value is snapped to the column centre, and the block falls from its current
          // height.
          _currentMovingBlock.transform.localPosition = new Vector2(getBlockRealPosByPos(_currentMovingBlock.Pos.column, 0).x, _currentMovingBlock.transform.localPosition.y);
        }
        // Clearing this ends the per-frame pointer following and teleport checks for the block.
        _currentMovingBlock = null;
      }
    }
  }
  /// <summary>
  /// Picks the block nearest the pointer within a 0.7-unit circle cast, during normal play only. A
  /// booster block fires its effect and goes away. Otherwise the nearest block that can be dragged
  /// is taken and given a dynamic body. Blocks that cannot be dragged are passed over in favour of
  /// the next nearest.
  /// </summary>
  virtual protected void BlockTouchDownWork() {
    if (Input.GetMouseButtonDown(0) && GameData.Instance.gamePlayState == GamePlayState.GamePlayNormal) {
      if (!_isControllBlock) {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit2D[] hits = Physics2D.CircleCastAll(ray.origin, 0.7f, ray.direction, Mathf.Infinity);
        if (hits.Length > 0) {
          List<RaycastHit2D> hitList = hits.ToList();
          // Hits are sorted by the distance from each collider's object to the ray origin, so the
          // closest block wins.
          hitList.Sort((RaycastHit2D v1, RaycastHit2D v2) => {
            Vector2 v1pos = v1.collider.gameObject.transform.position;
            Vector2 v2pos = v2.collider.gameObject.transform.position;
            return Vector2.Distance(v1pos, new Vector2(ray.origin.x, ray.origin.y))
              .CompareTo(Vector2.Distance(v2pos, new Vector2(ray.origin.x, ray.origin.y)));
          });
          for (int i = 0; i < hitList.Count(); i++) {
            RaycastHit2D hit = hitList[i];
            if (hit.collider.gameObject.tag == "Block") {
              BlockScript hitBlock = hit.collider.gameObject.GetComponent<BlockScript>();
              if (hitBlock != null) {
                if (hitBlock.Type == BlockType.boosterBlock) {
                  // The cat bomb, like any other booster type, falls back to Boom.
                  BlockEffect bEffect = BlockEffect.Boom;
                  switch (hitBlock.boosterType) {
                    case BoosterType.BoosterType_RainbowBomb:
                      bEffect = BlockEffect.Star;
                      break;
                    case BoosterType.BoosterType_CrossBomb:
                      bEffect = BlockEffect.Cross;
                      break;
                  }
                  BlockEffectWork(hitBlock, bEffect);
                  // Hidden and set to InDisappear at once so area effects skip it. It is removed
                  // from the stage in a later Helper.DW callback.
                  hitBlock.gameObject.SetActive(false);
                  hitBlock.State = BlockState.InDisappear;
                  Helper.DW(0.4f, () => {
                    RemoveBlockFromStage(hitBlock);
                  });
                  break;
                }
                if (IsBlockRightForTouchDown(hitBlock)) {
                  Helper.GD().audioSourcePlayer.PlayWithName("Touch");
                  _currentMovingBlock = hitBlock;
                  // The start cell is kept so BlockMoveWork can tell whether the drag changed the
                  // block's cell and so cost a move.
                  _currentMovingBlockPos = _currentMovingBlock.Pos;
                  _isControllBlock = true;
                  _currentMovingBlock.IsBeingControl = true;
                  hitBlock.State = BlockState.Touched;
                  hitBlock.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Dynamic;
                  break;
                }
              }
            }
          }
        }
      }
    }
  }
  /// <summary>
  /// A block can be dragged only if it is Normal or a stopped balloon, is not frozen, is an
  /// animal, cloud or balloon, and has at least one open side.
  /// </summary>
  virtual protected bool IsBlockRightForTouchDown(BlockScript hitBlock) {
    return (hitBlock.State == BlockState.Normal || hitBlock.State == BlockState.BalloonStop) && !Helper.IsBlockIce(hitBlock.BlockIceType) 
      && (Helper.IsAnimal(hitBlock.Type) || hitBlock.Type == BlockType.cloud || Helper.IsBalloon(hitBlock.Type)) && !CheckBlockIsBeingSurronded(hitBlock.Pos);
  }
  private void BlockTouchMovingWork() {
    if (_currentMovingBlock) {
      Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
      Rigidbody2D rg = _currentMovingBlock.GetComponent<Rigidbody2D>();
      // The drag moves the body with MovePosition every frame from Update.
      rg.MovePosition(new Vector2(mousePos.x, mousePos.y));
    }
  }
  /// <summary>
  /// For each Falling block, first lifts it in 0.2-unit steps while another block holds the cell
  /// its position falls in. It stops after 2000 steps. It then lands the block if it rests on a
  /// settled block, has no tile below, or is physically in row 0, provided its recorded row is
  /// below the column's ceiling.
  /// </summary>
  public void BlockCollisionWork() {
    List<BlockScript> blockList = _blockDic.Values.ToList();
    foreach (BlockScript block in blockList) {
      if (block.State == BlockState.Falling) {
        //Fixy original pos
        int i = 0;
        // Velocity is set to zero during the nudging and restored afterwards, so the push-up is
        // not undone mid-step.
        Vector2 velocityValue = block.GetComponent<Rigidbody2D>().velocity;
        block.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        while (true) {
          i++;
          if (i > 2000) {
            break;
          }
          BlockPos curPos = getBlockPosByRealPos(block.transform.localPosition.x, block.transform.localPosition.y);
          string curKey = getBlockPosStr(curPos.column, curPos.row);
          // The cell index truncates toward zero, so only positions a full block height below the
          // board give a negative row. Such a block is put back at row 0 of its column.
          if (curPos.row >= 0) {
            if (_blockDic.ContainsKey(curKey)) {
              BlockScript curBlock = _blockDic[curKey];
              if (curBlock != block) {
                block.transform.localPosition = new Vector2(block.transform.localPosition.x, block.transform.localPosition.y + 0.2f);
              } else {
                break;
              }
            } else {
              break;
            }
          } else {
            block.transform.localPosition = getBlockRealPosByPos(block.Pos.column, 0);
          }
        }
        block.GetComponent<Rigidbody2D>().velocity = velocityValue;

        BlockPos desPos;
        desPos = new BlockPos();
        desPos.column = block.Pos.column;
        desPos.row = block.Pos.row - 1;
        string desKey = getBlockPosStr(desPos.column, desPos.row);
        bool isOtherBlockExist = _blockDic.ContainsKey(desKey);
        bool isNoTileBelow = !IsTileHadAt(desPos.column, desPos.row);
        // A block below that is still Falling or a BalloonFloat does not count as support.
        bool isOnSettledBlock = isOtherBlockExist && (_blockDic[desKey].State != BlockState.Falling && _blockDic[desKey].State != BlockState.BalloonFloat);
        BlockPos currentCellPos = getBlockPosByRealPos(block.transform.localPosition.x, block.transform.localPosition.y);
        // A recorded row of 0 gives a row of -1 below it, which has no tile, so blocks on the
        // bottom row always meet this test.
        if (isOnSettledBlock || isNoTileBelow || currentCellPos.row == 0) {

          desPos = block.Pos;
          // A block spawned above the top tile keeps falling until its recorded row is inside the
          // column's tiles.
          bool isBelowCeil = desPos.row < GetCeilRowOfColumn(block.Pos.column);
          if (isBelowCeil) {
            block.Pos = currentCellPos;
            BlockFallDownWork(block);
          }
        }
      }
    }
  }
  /// <summary>
  /// Landing order: count the move if the block was dragged, stop it, make it Normal, play the
  /// landing animation, then check its group.
  /// </summary>
  private void BlockFallDownWork(BlockScript block) {
    BlockMoveWork(block);
    block.StopBlock();
    block.State = BlockState.Normal;
    block.DropDownAnim();
    List<BlockScript> toDoList = new List<BlockScript>();
    toDoList.Add(block);
    BlockCleaningWork(toDoList);
  }
  /// <summary>
  /// Starts falling stacks. Any Normal block other than an IsClound block with a free cell below
  /// that is not a none tile sets itself and each Normal block other than an IsClound block
  /// directly above it to Falling. The upward scan stops at the first gap, non-Normal block or
  /// IsClound block.
  /// </summary>
  public void BlockFallingWork(List<BlockScript> blockList = null) {
    if (blockList == null) {
      blockList = _blockDic.Values.ToList();
    }
    foreach (BlockScript block in blockList) {
      if (block.State == BlockState.Normal && !Helper.IsClound(block.Type)) {
        BlockPos desPos;
        desPos = new BlockPos();
        desPos.column = block.Pos.column;
        desPos.row = block.Pos.row - 1;
        string desKey = getBlockPosStr(desPos.column, desPos.row);
        bool isCellBelowFree = !_blockDic.ContainsKey(desKey);
        // A key missing from _tileDic counts as not a none tile. The row check below still keeps
        // blocks on row 0 from falling.
        bool isNoneTileBelow = _tileDic.ContainsKey(desKey) && _tileDic[desKey].IsNoneTile;

        if (isCellBelowFree && !isNoneTileBelow) {
          desPos = block.Pos;
          if (desPos.row > 0) {
            // The upward scan is bounded by GameData.maxColumnAndRow rather than the level's own
            // size.
            for (int index = block.Pos.row; index < GameData.maxColumnAndRow.row; index++) {
              String key = getBlockPosStr(block.Pos.column, index);
              if (_blockDic.ContainsKey(key) && _blockDic[key].State == BlockState.Normal) {
                BlockScript blockTemp = _blockDic[key];
                if (blockTemp.State == BlockState.Normal && !Helper.IsClound(blockTemp.Type)) {
                  BlockScript b = _blockDic[key];
                  b.State = BlockState.Falling;
                  b.GetComponent<Rigidbody2D>().velocity = new Vector2(0f, GameData.GRAVITY);
                } else {
                  break;
                }
              } else {
                break;
              }
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Moves a block to a new key only when that key is free. It looks up and removes the block's old
  /// key by a linear search of the values, and returns whether the move happened.
  /// </summary>
  public bool UpdateBlockDicKey(BlockScript block, BlockPos newPos) {
    bool isUpdated = false;
    String desKey = getBlockPosStr(newPos.column, newPos.row);
    if (!_blockDic.ContainsKey(desKey)) {
      if (_blockDic.ContainsValue(block)) {
        KeyValuePair<string, BlockScript> pair = _blockDic.First(kvp => kvp.Value == block);
        _blockDic.Remove(pair.Key);
      }
      _blockDic.Add(desKey, block);
      isUpdated = true;
    }
    return isUpdated;
  }
  /// <summary>
  /// Overwrites whatever block holds the key, without searching for the block's previous key.
  /// </summary>
  public void ForceUpdateBlockDicKey(BlockScript block, BlockPos newPos) {
    String desKey = getBlockPosStr(newPos.column, newPos.row);
    if (_blockDic.ContainsKey(desKey)) {
      _blockDic.Remove(desKey);
    }
    _blockDic.Add(desKey, block);
  }
  public static String getBlockPosStr(int column, int row) {
    String key = column.ToString() + "," + row.ToString();
    return key;
  }
  /// <summary>
  /// Returns the centre of a cell in board-local space. For example, with a block width of 1,
  /// column 2 gives x = 2.5.
  /// </summary>
  public static Vector2 getBlockRealPosByPos(int column, int row) {
    return new Vector2(column * GameData.blockSize.width + GameData.blockSize.width / 2, row * GameData.blockSize.height + GameData.blockSize.height / 2);
  }
  /// <summary>
  /// The reverse of getBlockRealPosByPos, with truncation toward zero. For example, x = 2.7 gives
  /// column 2, and y = −0.3 gives row 0, not −1.
  /// </summary>
  public static BlockPos getBlockPosByRealPos(float x, float y) {
    int row = (int)(y / GameData.blockSize.height);
    int column = (int)(x / GameData.blockSize.width);
    return new BlockPos() { row = row, column = column };
  }
  /// <summary>
  /// A cell counts as surrounded when every side is closed by a block, a none tile or the board
  /// edge, and surrounded blocks cannot be dragged. The top side has no edge rule, so a block on
  /// the top row with open space above it stays free.
  /// </summary>
  public bool CheckBlockIsBeingSurronded(BlockPos pos) {
    bool isBeingSurronded = false;
    String keyTop = getBlockPosStr(pos.column, pos.row + 1);
    String keyDown = getBlockPosStr(pos.column, pos.row - 1);
    String keyLeft = getBlockPosStr(pos.column - 1, pos.row);
    String keyRight = getBlockPosStr(pos.column + 1, pos.row);

    bool isTop = _blockDic.ContainsKey(keyTop) || CheckTileNone(keyTop);
    bool isDown = _blockDic.ContainsKey(keyDown) || CheckTileNone(keyDown) || pos.row == 0;
    bool isLeft = _blockDic.ContainsKey(keyLeft) || CheckTileNone(keyLeft) || pos.column == 0;
    bool isRight = _blockDic.ContainsKey(keyRight) || CheckTileNone(keyRight) || pos.column == GameData.Instance.SelectedLvData.maxRowAndColumn.column - 1;
    if (isTop && isDown && isLeft && isRight) {
      isBeingSurronded = true;
    }
    return isBeingSurronded;
  }
  /// <summary>
  /// Only an existing tile flagged none counts. Cells off the board return false.
  /// </summary>
  private bool CheckTileNone(String key) {
    bool isNoneTile = false;
    if (_tileDic.ContainsKey(key)) {
      isNoneTile = _tileDic[key].IsNoneTile;
    }
    return isNoneTile;
  }
  /// <summary>
  /// Takes a block off the board and destroys it. Afterwards it may schedule a pile-up, may start a
  /// drop-down trigger, and feeds the praise counter.
  /// </summary>
  public void RemoveBlockFromStage(BlockScript block) {
    if (isAnimal(block.Type)) {
      // animalNum never goes below zero here.
      if (animalNum > 0) {
        animalNum -= 1;
      }
    }
    // The key is removed before the object is destroyed, so later lookups do not find the
    // destroyed block.
    RemoveBlockFromDic(block, _blockDic);
    block.gameObject.SetActive(false);
    Destroy(block.gameObject);

    //Check Pile Up
    if (!isTrigerPile && Helper.SD().isPileUpBlock) {
      // Set at once so that the other removals of this clear do not schedule more pile-ups.
      // Helper.DE receives the condition of normal play on a calm board, and TriggerBlockPileUp as
      // the action.
      isTrigerPile = true;
      Helper.DE(delegate {
        return _gd.gamePlayState == GamePlayState.GamePlayNormal && isGameCalmDown();
      }, () => {
        TriggerBlockPileUp();
      });
    }

    //Check Drop Down Trigger
    if (Helper.SD().isDropDownBlock && Helper.SD().isDropDownTrigger && !isTriggerDropDown) {
      // Each removal can start a trigger check unless one is locked, and the check itself tests
      // the animal count.
      StartCoroutine(BlockDropDownTrigerWork());
    }

    PraiseWork();
  }

  /// <summary>
  /// Every removal during normal play or pile-up raises praiseCnt and restarts a 0.8 s timer. When
  /// removals stop for 0.8 s, ResetPraiseCnt turns the count into a praise text. Each removal stops
  /// the running timer even when it is not counted.
  /// </summary>
  private void PraiseWork() {
    if (praiseCntCorotine != null) {
      StopCoroutine(praiseCntCorotine);
    }
    if (RightForPraise()) {
      praiseCnt += 1;
      praiseCntCorotine = StartCoroutine(ResetPraiseCnt(0.8f));
    }
  }

  private void ShowPraiseTxWork(string praiseStr, Action playAudioAct) {
    // An empty string means the count was too low, so nothing is shown or played.
    if (!string.Equals(praiseStr, string.Empty)) {
      Helper.UC().ShowPraiseTxt(praiseStr);
      playAudioAct();
      isShowPraiseTx = true;
      Helper.DW(0.5f, () => {
        isShowPraiseTx = false;
      });
    }
  }

  private bool RightForPraise() {
    return Helper.GD().gamePlayState == GamePlayState.GamePlayNormal || Helper.GD().gamePlayState == GamePlayState.GamePlayNormal
      || Helper.GD().gamePlayState == GamePlayState.PileUpBlock;
  }

  /// <summary>
  /// Maps the burst size to praise: 10 to 18 gives "Bravo", 19 to 26 "Amazing!", and 27 or more
  /// "Awesome!!". Fewer than 10 gives nothing.
  /// </summary>
  IEnumerator ResetPraiseCnt(float delayTime) {
    yield return new WaitForSeconds(delayTime);
    string praiseStr = string.Empty;
    Action playAudioAct = null;
    if (praiseCnt >= 10 && praiseCnt <= 18) {
      praiseStr = "Bravo";
      playAudioAct = () => {
        Helper.GD().audioSourcePlayer.PlayWithName("Bravo");
      };
    } else if (praiseCnt > 18 && praiseCnt <= 26) {
      praiseStr = "Amazing!";
      playAudioAct = () => {
        Helper.GD().audioSourcePlayer.PlayWithName("Amazing");
      };
    } else if (praiseCnt > 26) {
      praiseStr = "Awesome!!";
      playAudioAct = () => {
        Helper.GD().audioSourcePlayer.PlayWithName("Awesome");
      };
    }
    if (!isShowPraiseTx && RightForPraise()) {
      ShowPraiseTxWork(praiseStr, playAudioAct);
    }
    // The count is reset even when the praise was skipped because another one was showing.
    praiseCnt = 0;
    currentPraiseNum = 0;
  }

  /// <summary>
  /// Runs only when fewer animals remain than the trigger threshold. It fills the board with two
  /// full drop-downs 0.2 s apart, re-rolls the countdown and holds the lock until 0.35 s after the
  /// second one.
  /// </summary>
  IEnumerator BlockDropDownTrigerWork() {
    if (_currentDropDownTriggerNum > animalNum) {
      BlockDropDown(true);
      _currentDropDownTime = GetDropDownTime();
      isTriggerDropDown = true;

      yield return new WaitForSeconds(0.2f);
      BlockDropDown(true);
      yield return new WaitForSeconds(0.35f);
      isTriggerDropDown = false;
    }
  }
  /// <summary>
  /// this != null uses Unity's overloaded check, so a component that was destroyed meanwhile does
  /// nothing. After 0.5 s it polls for a calm board and then starts BlockPileUp. setCoroutine keeps
  /// only the newest polling coroutine and stops the one stored before it.
  /// </summary>
  protected void TriggerBlockPileUp() {
    if (this != null && _gd.gamePlayState == GamePlayState.GamePlayNormal) {
      Action action = delegate {
        StartCoroutine(BlockPileUp(0f));
      };
      Action<Coroutine> setCoroutine = delegate (Coroutine co) {
        if (_pileUpCoroutine != null) {
          StopCoroutine(_pileUpCoroutine);
        }
        _pileUpCoroutine = co;
      };
      setCoroutine(StartCoroutine(DoWorkAfterCalmDown(action, setCoroutine, 0.5f)));
    }
  }
  /// <summary>
  /// Marks each neighbouring IsIceBubble or IsClound block, or block with ice7, as Cleaning and
  /// returns them, if it is Normal or Falling. Marked blocks are not returned by a second call.
  /// </summary>
  public List<BlockScript> GetNeedRemoveSurroundObstacle(BlockPos pos) {
    List<BlockScript> obstacleList = new List<BlockScript>();
    CheckAndGetObstacle(pos.column, pos.row + 1, ref obstacleList);
    CheckAndGetObstacle(pos.column, pos.row - 1, ref obstacleList);
    CheckAndGetObstacle(pos.column - 1, pos.row, ref obstacleList);
    CheckAndGetObstacle(pos.column + 1, pos.row, ref obstacleList);
    return obstacleList;
  }
  /// <summary>
  /// Cleans neighbouring IsIceBubble and IsClound blocks directly, each with its own
  /// CleanController.
  /// </summary>
  public void RemoveSurroundRockAtPos(BlockPos pos) {
    CheckRockAndDestory(pos.column, pos.row + 1);
    CheckRockAndDestory(pos.column, pos.row - 1);
    CheckRockAndDestory(pos.column - 1, pos.row);
    CheckRockAndDestory(pos.column + 1, pos.row);
  }

  private void CheckAndGetObstacle(int column, int row, ref List<BlockScript> obstacleList) {
    BlockScript neighbour = GetBlockInDictionary(column, row, _blockDic);
    if (neighbour) {
      if (Helper.IsIceBubble(neighbour.Type) || Helper.IsClound(neighbour.Type) || neighbour.BlockIceType == IceType.ice7) {
        if (neighbour.State == BlockState.Normal || neighbour.State == BlockState.Falling) {
          neighbour.State = BlockState.Cleaning;
          obstacleList.Add(neighbour);
        }
      }
    }
  }
  private void CheckRockAndDestory(int column, int row) {
    BlockScript neighbour = GetBlockInDictionary(column, row, _blockDic);
    if (neighbour) {
      if (Helper.IsIceBubble(neighbour.Type) || Helper.IsClound(neighbour.Type)) {
        if (neighbour.State == BlockState.Normal || neighbour.State == BlockState.Falling) {
          CleanABlock(neighbour);
        }
      }
    }
  }
  /// <summary>
  /// Cleans a single block on its own CleanController, setting it to Cleaning and stopping it
  /// first.
  /// </summary>
  private void CleanABlock(BlockScript block) {
    CleanController cc = new CleanController();
    block.State = BlockState.Cleaning;
    block.StopBlock();
    cc.AddNeedCleanBlock(block);
    block._cleanControler = cc;
    cc.StartClean(this, true);
  }
  /// <summary>
  /// Like CleanABlock, but all the given blocks share one CleanController and one StartClean call.
  /// </summary>
  public void CleanBlocks(List<BlockScript> blocks) {
    CleanController cc = new CleanController();
    foreach (var block in blocks) {
      block.State = BlockState.Cleaning;
      block.StopBlock();
      cc.AddNeedCleanBlock(block);
      block._cleanControler = cc;

    }
    cc.StartClean(this, true);
  }

  /// <summary>
  /// Finds the key by a linear search of the values, so a block that is not in the map is ignored.
  /// </summary>
  protected void RemoveBlockFromDic(BlockScript block, Dictionary<string, BlockScript> dic) {
    if (dic.ContainsValue(block)) {
      KeyValuePair<string, BlockScript> pair = dic.First(kvp => kvp.Value == block);
      dic.Remove(pair.Key);
    }
  }


  /// <summary>
  /// After the delay, runs act only when no effect is active and every block is Normal. Otherwise
  /// it starts a new attempt 0.5 s later and hands that coroutine to setCoroutine, so the caller
  /// can keep or stop the latest one. This is stricter than isGameCalmDown, which accepts cloud
  /// blocks in any state.
  /// </summary>
  virtual protected IEnumerator DoWorkAfterCalmDown(Action act, Action<Coroutine> setCoroutine, float delay = 0) {
    yield return new WaitForSeconds(delay);
    Action tpWork = () => {
      bool isDone = false;
      if (_effectCount <= 0) {
        bool res = false;
        foreach (var item in _blockDic.Values) {
          if (item.State != BlockState.Normal) {
            res = true;
            break;
          }
        }
        if (!res) {
          isDone = true;
          act();
        }
      }

      if (!isDone) {
        setCoroutine(StartCoroutine(DoWorkAfterCalmDown(act, setCoroutine, 0.5f)));
      }
    };
    tpWork();
  }

  /// <summary>
  /// The board is calm when no effect is running and every block passes BlockIsCalmDown. An empty
  /// board with no effects counts as calm.
  /// </summary>
  public bool isGameCalmDown() {
    bool res = false;
    if (_effectCount <= 0) {
      bool tpMark = false;
      foreach (var item in _blockDic.Values) {
        if (!BlockIsCalmDown(item)) {
          tpMark = true;
          break;
        }
      }
      if (!tpMark) {
        res = true;
      }
    }
    return res;
  }

  /// <summary>
  /// A block is calm when it is Normal and rests on a block or sits above a cell with no tile.
  /// Cloud and cloudWithLeft blocks count as calm whatever their state.
  /// </summary>
  virtual protected bool BlockIsCalmDown(BlockScript blockUnit) {
    BlockScript blockDown = GetBlockInDictionary(blockUnit.Pos.column, blockUnit.Pos.row - 1, _blockDic);
    bool hasTileBelow = IsTileHadAt(blockUnit.Pos.column, blockUnit.Pos.row - 1);
    return blockUnit.State == BlockState.Normal && (blockDown != null || !hasTileBelow) || blockUnit.Type == BlockType.cloud || blockUnit.Type == BlockType.cloudWithLeft;
  }

  IEnumerator WaitFunc(float delay) {
    yield return new WaitForSeconds(delay);
  }
  /// <summary>
  /// Pushes columns up from below. A normal pile-up needs fewer animals than
  /// currentPileUpTriggerNum and normal play, and runs a random number of rounds. A forced pile-up
  /// ignores both conditions, runs min(5, rows) rounds and leaves the game state alone. In each
  /// round, every eligible column with more than two free tiled cells gets a new block, and its
  /// stack moves up one row.
  /// </summary>
  virtual protected IEnumerator BlockPileUp(float delayTime, bool isForce = false) {
    if (delayTime > 0) {
      yield return new WaitForSeconds(delayTime);
    }
    float pileSpeed = (isForce ? 0.2f : 0.2f);
    if ((currentPileUpTriggerNum > animalNum && GameData.Instance.gamePlayState == GamePlayState.GamePlayNormal) ||
        isForce) {
      int maxTime;
      if (!isForce) {
        // The upper bound is raised by one here, unlike the trigger roll, so a range of 1 to 3
        // yields 1, 2 or 3.
        maxTime = UnityEngine.Random.Range(GameData.SD().pileUpRowNum.x, GameData.SD().pileUpRowNum.y + 1);
      } else {
        maxTime = Mathf.Min(5, Helper.SD().maxRowAndColumn.row);
      }
      
      if (!isForce) {
        // PileUpBlock blocks dragging and match clearing until the state goes back to normal at
        // the end.
        GameData.Instance.gamePlayState = GamePlayState.PileUpBlock;
      }
      int time = 0;
      while (time < maxTime) {
        bool isAddOne = false;
        int endValue;
        int i;
        bool isUsePileUpList = false;
        // A forced pile-up and a level without a position list both go over every column.
        // Otherwise only the listed columns are used.
        if (Helper.SD().pileUpPosList.Count() <= 0 || isForce) {
          endValue = GameData.SD().maxRowAndColumn.column;
        } else {
          isUsePileUpList = true;
          endValue = Helper.SD().pileUpPosList.Count();
        }
        int cnt = 0;
        while (true) {
          if (isUsePileUpList && !isForce) {
            i = Helper.SD().pileUpPosList[cnt];
          } else {
            i = cnt;
          }
          int emptyBlockCount = 0;
          for (int j = GameData.SD().maxRowAndColumn.row - 1; j >= 0; j--) {
            if (IsTileHadAt(i, j) && GetBlockInDictionary(i, j, _blockDic) == null) {
              emptyBlockCount++;
            }
          }
          // Walks up from row 0 to find the tiled run holding the lowest free cell, and sets
          // firstEmptyBlockRow to the row just below that run. For a column tiled from row 0 this
          // gives −1, just under the board.
          int firstEmptyBlockRow = -1;
          bool firstEmptyOk = false;
          for (int j = 0; j < GameData.SD().maxRowAndColumn.row; j++) {
            if (IsTileHadAt(i, j)) {
              if (!firstEmptyOk) {
                firstEmptyBlockRow = j - 1;
                firstEmptyOk = true;
              }
            } else {
              if (firstEmptyOk) {
                firstEmptyOk = false;
              }
            }
            if (firstEmptyOk && GetBlockInDictionary(i, j, _blockDic) == null) {
              break;
            }
          }
          // A column must keep at least two free cells. For example, with tiles 0 to 7 and blocks
          // on 0 to 3, there are 4 free cells, so a block is added.
          int leftOver = 2;
          bool isNeedPush = false;
          if (emptyBlockCount > leftOver) {
            SquareBlock sBlock = new SquareBlock(-1, -1);
            sBlock.pos = new BlockPos(i, firstEmptyBlockRow);
            sBlock.blockData.type = BlockType.random;
            sBlock.blockData.iceType = IceType.none;
            RateWork(sBlock, GameData.SD().pileRateDic.dictionary);
            BlockScript block = CreateBlock(sBlock);
            if (sBlock.blockData.type == BlockType.random) {
              GetBlockRandomType(block, true);
              block.Type = block.Type;
              block.BlockIceType = block.BlockIceType;
            } else {
              block.BlockData = sBlock.blockData;
            }

            if (isAnimal(block.Type)) {
              animalNum += 1;
            }

            isNeedPush = true;
          }
          if (isNeedPush) {
            isAddOne = true;
            // Starting at the push row, each block found in an unbroken run is set to
            // InPileUpMoving, snapped to its column's x, tweened one row up over pileSpeed and
            // made Normal again after it. The walk stops at the first gap.
            for (int index = firstEmptyBlockRow; index < GameData.SD().maxRowAndColumn.row; index++) {
              BlockScript moveBlock = GetBlockInDictionary(i, index, _blockDic);
              if (moveBlock) {
                StartCoroutine(SetBlockStateTo(moveBlock, BlockState.InPileUpMoving, 0));
                moveBlock.transform.localPosition = new Vector2(getBlockRealPosByPos(moveBlock.Pos.column, moveBlock.Pos.row).x, moveBlock.transform.localPosition.y);
                moveBlock.transform.DOLocalMove(getBlockRealPosByPos(moveBlock.Pos.column, moveBlock.Pos.row + 1), pileSpeed).SetEase(Ease.Linear);
                StartCoroutine(SetBlockStateTo(moveBlock, BlockState.Normal, pileSpeed));
              } else {
                break;
              }
            }
          }
          cnt++;
          if (cnt >= endValue) {
            break;
          }
        }
        // The trigger is re-rolled each round, so later removals compare against a new value.
        currentPileUpTriggerNum = UnityEngine.Random.Range(GameData.SD().pileUpTriggerNum.x, GameData.SD().pileUpTriggerNum.y);
        // The wrap-up runs in a round that added nothing and in the last round. Normal play comes
        // back after 0.25 s. isTrigerPile is cleared and a full match pass runs in a later
        // Helper.DW callback.
        if (!isAddOne || time == maxTime - 1) {
          if (!isForce) {
            StartCoroutine(SetGamePlayState(GamePlayState.GamePlayNormal, 0.25f));
          }
          Helper.DW(0.3f, () => {
            if (this != null) {
              isTrigerPile = false;
              BlockCleaningWork();
            }
          });
        }
        if (isAddOne) {
          yield return new WaitForSeconds(pileSpeed);
        }
        time++;
      }
    } else {
      // The pile-up did not run, so the flag is released and a later removal can schedule another
      // one.
      isTrigerPile = false;
    }
  }
  /// <summary>
  /// Stops the coroutines this component started when it is disabled, such as calm-down polls,
  /// pile-ups and effect chains.
  /// </summary>
  void OnDisable() {
    StopAllCoroutines();
  }
  protected IEnumerator SetBlockStateTo(BlockScript block, BlockState state, float delay = 0) {
    if (delay > 0) {
      yield return new WaitForSeconds(delay);
    }
    block.State = state;
  }
  protected IEnumerator SetGamePlayState(GamePlayState playState, float delayTime) {
    yield return new WaitForSeconds(delayTime);
    GameData.Instance.gamePlayState = playState;
  }
  /// <summary>
  /// Plays a block effect around the given block. Boom hits the 3×3 area, Star fires up to 8
  /// fireballs at random cells within 3 steps, and Cross hits the block's full row and column.
  /// _effectCount is raised for the effect and lowered after 0.5 s, or 1.5 s for Star, so calm-down
  /// checks wait for it.
  /// </summary>
  public void BlockEffectWork(BlockScript block, BlockEffect effect) {
    _effectCount++;
    BlockPos bPos = block.Pos;
    switch (effect) {
      case BlockEffect.Boom:

        if (block.Type == BlockType.boosterBlock) {
          Helper.UC().PlayLevelBoosterExplodeEffectAt(block.transform.position);
        } else {
          Helper.UC().PlayBlockEffectSnowBoomEffectAt(block.transform.position);
        }
        Helper.GD().audioSourcePlayer.PlayWithName("BlockEffect1");
        // The nine cells include the block's own cell. A booster block that was hidden and set to
        // InDisappear is skipped, because only Normal or Falling blocks are cleaned.
        for (int column = bPos.column - 1; column <= bPos.column + 1; column++) {
          for (int row = bPos.row - 1; row <= bPos.row + 1; row++) {
            BlockPos relativePos = new BlockPos(column, row);
            IconMoveWork(block, relativePos, BlockEffect.Boom);
          }
        }
        StartCoroutine(ReduceEffectCount(0.5f));
        break;
      case BlockEffect.Star:
        List<BlockPos> validPosList = new List<BlockPos>();
        // A 7×7 square without its centre gives 48 candidate cells. Each is drawn at most once,
        // and only Normal or Falling non-balloon blocks use up a shot.
        for (int column = bPos.column - 3; column <= bPos.column + 3; column++) {
          for (int row = bPos.row - 3; row <= bPos.row + 3; row++) {
            if (column == block.Pos.column) {
              if (row == block.Pos.row) {
                continue;
              }
            }
            validPosList.Add(new BlockPos(column, row));
          }
        }
        GameObject fireBallChargeEffect = Helper.UC().GetFireBallChargeEffect();
        fireBallChargeEffect.transform.position = block.transform.position;
        int shotsLeft = 8;
        float waitTime = 0;
        // All fireballs from one effect bend to the same randomly chosen side.
        int sideRoll = UnityEngine.Random.Range(0, 2);
        int factor = 1;
        if (sideRoll == 0) {
          factor = -1;
        }
        Helper.GD().audioSourcePlayer.PlayWithName("BlockEffect2Shoot");
        int shotCount = 0;
        while (shotsLeft > 0 && validPosList.Count() > 0) {
          int index = UnityEngine.Random.Range(0, validPosList.Count());
          BlockPos bp = validPosList[index];
          BlockScript effectBlock = GetBlockInDictionary(bp.column, bp.row, _blockDic);
          if (effectBlock != null) {
            if (!effectBlock.Pos.IsEqualPos(block.Pos) && effectBlock.Type != BlockType.balloon && effectBlock.Type != BlockType.balloon2) {
              if (effectBlock.State == BlockState.Falling || effectBlock.State == BlockState.Normal) {
                shotsLeft--;
                Vector3 endPos = effectBlock.transform.position;
                StartCoroutine(ShootFireBallToTarget(block.transform.position, endPos, bp, factor, block.Type));
                shotCount++;
              }
            }
          }
          validPosList.RemoveAt(index);
        }
        // One impact sound per fireball, with the Helper.DW argument starting at 0.68 and rising
        // by 0.01 per shot.
        for (int i = 0; i < shotCount; i++) {
          Helper.DW(0.68f + (i * 0.01f), () => {
            Helper.GD().audioSourcePlayer.PlayWithName("BlockEffect2Bomb");
          });
        }
        Helper.DW(waitTime + 0.2f, () => {
          Destroy(fireBallChargeEffect.gameObject);
        });
        StartCoroutine(ReduceEffectCount(1.5f));
        break;
      case BlockEffect.Cross:
        GameObject lightningEffect = null;
        if (block.Type != BlockType.boosterBlock) {
          lightningEffect = Helper.UC().GetBlockLightningEffect();
        } else {
          lightningEffect = Helper.UC().GetLevelBoosterCrossBombEffect();
        }
        Helper.GD().audioSourcePlayer.PlayWithName("BlockEffect3");
        lightningEffect.transform.position = block.transform.position;
        Helper.DW(1.2f, () => {
          lightningEffect.gameObject.SetActive(false);
        });
        // Both loops run to the size itself, one past the last index, where no block is found. The
        // row loop includes the block's own cell, and the column loop skips it.
        for (int column = 0; column <= GameData.Instance.SelectedLvData.maxRowAndColumn.column; column++) {
          BlockPos relativePos = new BlockPos(column, bPos.row);
          IconMoveWork(block, relativePos, BlockEffect.Cross);
        }
        for (int row = 0; row <= GameData.Instance.SelectedLvData.maxRowAndColumn.row; row++) {
          BlockPos relativePos = new BlockPos(bPos.column, row);
          if (relativePos.IsEqualPos(block.Pos)) {
            continue;
          }
          IconMoveWork(block, relativePos, BlockEffect.Cross);
        }
        StartCoroutine(ReduceEffectCount(0.5f));
        break;
    }
  }
  /// <summary>
  /// Flies a fireball from the effect to a target cell in 0.7 s, as with the portal flight, bending
  /// it through two extra curve keys. On arrival it reads the cell again, because the original
  /// block may have moved or gone. Whatever Normal or Falling non-balloon block is there then gets
  /// cleaned.
  /// </summary>
  IEnumerator ShootFireBallToTarget(Vector3 from, Vector3 target, BlockPos pos, int offsetFacotor, BlockType bType) {
    float dis = ((Vector2)(target - from)).magnitude;
    float speed = dis / 0.7f;
    float time = dis / speed;
    AnimationCurve curveX = AnimationCurve.EaseInOut(0f, from.x, time, target.x);
    AnimationCurve curveY = AnimationCurve.EaseInOut(0f, from.y, time, target.y);
    float startTime = Time.time;
    float distCovered = 0;
    GameObject fireBall = null;
    fireBall = Helper.UC().GetAFireBall();
    fireBall.transform.position = from;

    Vector3 heading = target - from;
    float distance = heading.magnitude;
    Vector3 direction = heading / distance;

    // Keys at 40% and 80% rotate the heading by dis times 10 and dis times 5 degrees toward the
    // chosen side, so longer shots curve more.
    Vector3 direction1 = Quaternion.AngleAxis(dis * 10 * offsetFacotor, new Vector3(0, 0, 1)) * direction;
    Vector3 direction2 = Quaternion.AngleAxis(dis * 5 * offsetFacotor, new Vector3(0, 0, 1)) * direction;
    Vector3 newHeading = direction1 * distance;
    Vector3 newHeading2 = direction2 * (distance + dis * 0.3f);
    Vector3 newOffset = newHeading + from;
    Vector3 newOffset2 = newHeading2 + from;
    curveX.AddKey(time * 0.4f, newOffset.x);
    curveY.AddKey(time * 0.4f, newOffset.y);
    curveX.AddKey(time * 0.8f, newOffset2.x);
    curveY.AddKey(time * 0.8f, newOffset2.y);
    while (distCovered < time) {
      float distan = (Time.time - startTime) - distCovered;
      distCovered += distan;
      fireBall.transform.position = new Vector3(curveX.Evaluate(distCovered), curveY.Evaluate(distCovered), 0);
      yield return new WaitForEndOfFrame();
    }
    GameObject fireballImpactEffect = Helper.UC().GetBlockFireBallImpactEffect();
    fireballImpactEffect.transform.position = fireBall.transform.position;
    Destroy(fireBall.gameObject);
    BlockScript effectBlock = GetBlockInDictionary(pos.column, pos.row, _blockDic);
    if (effectBlock != null && effectBlock.Type != BlockType.balloon && effectBlock.Type != BlockType.balloon2) {
      if (effectBlock.State == BlockState.Falling || effectBlock.State == BlockState.Normal) {
        BlockMoveWork(effectBlock);
        CleanController cc = new CleanController();
        effectBlock.isHitByEffect = true;
        effectBlock.StopBlock();
        cc.AddNeedCleanBlock(effectBlock);
        effectBlock._cleanControler = cc;
        cc.StartClean(this, true);
      }
    }
  }
  /// <summary>
  /// Only schedules RemoveEffectBlock for the target cell 0.25 s later. The computed position and
  /// the type argument are not used.
  /// </summary>
  private void IconMoveWork(BlockScript block, BlockPos targetPos, BlockEffect type = BlockEffect.Boom) {
    Vector2 targetValue = getBlockRealPosByPos(targetPos.column, targetPos.row);
    StartCoroutine(RemoveEffectBlock(0.25f, targetPos));
  }
  /// <summary>
  /// After the delay, cleans whatever block is in the cell then, if it is Normal or Falling, not a
  /// balloon and not already hit. The isHitByEffect mark keeps overlapping effects from cleaning a
  /// block twice.
  /// </summary>
  IEnumerator RemoveEffectBlock(float delayTime, BlockPos pos) {
    yield return new WaitForSeconds(delayTime);
    BlockScript effectBlock = GetBlockInDictionary(pos.column, pos.row, _blockDic);
    if (effectBlock && !effectBlock.isHitByEffect && effectBlock.Type != BlockType.balloon && effectBlock.Type != BlockType.balloon2) {
      if (effectBlock.State == BlockState.Falling || effectBlock.State == BlockState.Normal) {
        BlockMoveWork(effectBlock);
        CleanController cc = new CleanController();
        effectBlock.isHitByEffect = true;
        effectBlock.StopBlock();
        cc.AddNeedCleanBlock(effectBlock);
        effectBlock._cleanControler = cc;
        cc.StartClean(this, true);
      }
    }
  }
  /// <summary>
  /// Removes an icon and then cleans the block in the given cell under the same rules as
  /// RemoveEffectBlock, except that it does not check isHitByEffect.
  /// </summary>
  IEnumerator RemoveIconAndBlock(BlockEffectIcon icon, float delayTime, BlockPos pos) {
    yield return new WaitForSeconds(delayTime);
    icon.gameObject.SetActive(false);
    Destroy(icon.gameObject);
    BlockScript effectBlock = GetBlockInDictionary(pos.column, pos.row, _blockDic);
    if (effectBlock && effectBlock.Type != BlockType.balloon && effectBlock.Type != BlockType.balloon2) {
      if (effectBlock.State == BlockState.Falling || effectBlock.State == BlockState.Normal) {
        BlockMoveWork(effectBlock);
        CleanController cc = new CleanController();
        effectBlock.isHitByEffect = true;
        effectBlock.StopBlock();
        cc.AddNeedCleanBlock(effectBlock);
        effectBlock._cleanControler = cc;
        cc.StartClean(this, true);
      }
    }
  }

  /// <summary>
  /// Destroys a fireball and shows an impact effect in a Helper.DW callback. At once it cleans the
  /// block in the given cell under the same rules.
  /// </summary>
  IEnumerator RemoveFireBallAndBlock(GameObject fireBall, float delayTime, BlockPos pos) {
    yield return new WaitForSeconds(delayTime);
    Helper.DW(0.1f, () => {
      Destroy(fireBall.gameObject);
      GameObject fireballImpactEffect = Helper.UC().GetBlockFireBallImpactEffect();
      fireballImpactEffect.transform.position = fireBall.transform.position;
    });
    BlockScript effectBlock = GetBlockInDictionary(pos.column, pos.row, _blockDic);
    if (effectBlock && effectBlock.Type != BlockType.balloon && effectBlock.Type != BlockType.balloon2) {
      if (effectBlock.State == BlockState.Falling || effectBlock.State == BlockState.Normal) {
        BlockMoveWork(effectBlock);
        CleanController cc = new CleanController();
        effectBlock.isHitByEffect = true;
        effectBlock.StopBlock();
        cc.AddNeedCleanBlock(effectBlock);
        effectBlock._cleanControler = cc;
        cc.StartClean(this, true);
      }
    }
  }
  /// <summary>
  /// Ends a drag for a block that was being controlled. It frees the controller, plays a drop sound
  /// if the block is Normal when the Helper.DW callback runs, and counts a move when the block
  /// ended in a different cell from where it was picked up. A block equal to _lastMovingBlock never
  /// costs a move, so dragging the same block twice in a row costs one move.
  /// </summary>
  protected void BlockMoveWork(BlockScript block) {
    if (block.IsBeingControl) {
      Helper.DW(0f, () => {
        if (block.State == BlockState.Normal) {
          Helper.GD().audioSourcePlayer.PlayWithName("Drop");
        }
      });
      block.IsBeingControl = false;
      _isControllBlock = false;
      //Check is dropped to right position
      if (block != _lastMovingBlock) {
        if (!_currentMovingBlockPos.IsEqualPos(block.Pos)) {
          CurrentPlayerMoveNum--;
          _lastMovingBlock = block;
        }
      }
    }
  }
  /// <summary>
  /// Starts a forced pile-up after 0.2 s, which skips the animal threshold and leaves the game
  /// state as it is.
  /// </summary>
  public void FPileUp() {
    StartCoroutine(BlockPileUp(0.2f, true));
  }

  /// <summary>
  /// Runs the drop-down trigger check directly. It still drops only while animals are below the
  /// trigger threshold.
  /// </summary>
  public void FDropDown() {
    StartCoroutine(BlockDropDownTrigerWork());
  }

  /// <summary>
  /// Starts the end-of-level sequence. A forced pile-up runs if moves remain, the remaining moves
  /// are turned into effect blocks, and FinalTrigger fires those blocks once the moves reach zero.
  /// </summary>
  public void HappyTimeSequence() {
    GameData.Instance.UIController.HappyTimeLabelWork();
    if (CurrentPlayerMoveNum > 0) {
      StartCoroutine(BlockPileUp(0.2f, true));
    }
    HappyTimeDelayWork();
    //Last Trigger stuff
    StartCoroutine(FinalTrigger());
  }
  /// <summary>
  /// Finds one Normal block with ice4, ice5 or ice6 and cleans it. Then it calls itself again after
  /// the same delay, so the blocks fire one by one. In loop mode, while InHappyTime lasts, it keeps
  /// polling even after it finds none.
  /// </summary>
  protected IEnumerator TriggerOneEffectBlock(float delay, bool isLoop = false) {
    yield return new WaitForSeconds(delay);
    bool isNotDone = false;
    List<BlockScript> blockList = _blockDic.Values.ToList();
    for (int index = (blockList.Count() - 1); index >= 0; index--) {
      BlockScript block = blockList[index];
      if (block.State == BlockState.Normal) {
        if (block.BlockIceType == IceType.ice4 || block.BlockIceType == IceType.ice5 || block.BlockIceType == IceType.ice6) {
          CleanController cc = new CleanController();
          block.StopBlock();
          block.isHitByEffect = true;
          cc.AddNeedCleanBlock(block);
          block._cleanControler = cc;
          cc.StartClean(this, true, 0);
          StartCoroutine(TriggerOneEffectBlock(delay, isLoop));
          isNotDone = true;
          break;
        }
      }
    }
    if (!isNotDone && isLoop && _gd.gamePlayState == GamePlayState.InHappyTime) {
      StartCoroutine(TriggerOneEffectBlock(delay, isLoop));
    }
  }
  private IEnumerator FinalTrigger() {
    // Waits until HapyyTimeEffect has spent every remaining move before firing effect blocks.
    yield return new WaitUntil(() => { return CurrentPlayerMoveNum <= 0; });
    StartCoroutine(TriggerOneEffectBlock(0.5f, true));
    Helper.DW(1f, () => {
      StartCoroutine(ShowLevelCompleteDelay());
    });
  }
  protected IEnumerator ShowLevelCompleteDelay() {
    // Waits until no block carries any ice type except the plain block ice, which means every
    // effect block has fired, and then waits for a calm board before the completion effect.
    yield return new WaitUntil(() => {
      bool res = false;
      var ls = _blockDic.Values.ToList();
      foreach (var itemBlock in ls) {
        if (itemBlock.BlockIceType != IceType.none && !Helper.IsBlockIce(itemBlock.BlockIceType)) {
          res = true;
          break;
        }
      }

      return !res;
    });
    System.Action tpWork = () => {
      Helper.DW(1.2f, () => {
        Helper.UC().ShowLevelCompleteEffect();
      });
    };
    System.Action<Coroutine> tpWork2 = (co) => {
      if (showLevelCompleteEffectCoroutine != null) {
        StopCoroutine(showLevelCompleteEffectCoroutine);
      }
      showLevelCompleteEffectCoroutine = co;
    };
    tpWork2(StartCoroutine(DoWorkAfterCalmDown(tpWork, tpWork2, 0.5f)));
  }
  /// <summary>
  /// After 2.5 s and a calm board, schedules one HapyyTimeEffect per remaining move, spaced 0.2 s
  /// apart, with a sound 0.12 s before each. For example, 3 moves give effects at 0.2, 0.4 and 0.6
  /// s.
  /// </summary>
  private void HappyTimeDelayWork() {
    System.Action tpAct1 = new System.Action(() => {
      int curMove = CurrentPlayerMoveNum;
      int i = 0;
      for (int index = 0; index < curMove; index++) {
        i += 1;
        float time = i * 0.2f;
        StartCoroutine(HapyyTimeEffect(time));
        Helper.DW(time - 0.12f, () => {
          // The sound plays only while moves remain, so it stops once HapyyTimeEffect has set the
          // count to zero.
          if (CurrentPlayerMoveNum > 0) {
            Helper.GD().audioSourcePlayer.PlayWithName("Special3");
          }
        });
      }
    });
    System.Action<Coroutine> setCoroutine = (Coroutine co) => {
      if (happyTimeDelayWorkCoroutine != null) {
        StopCoroutine(happyTimeDelayWorkCoroutine);
      }
      happyTimeDelayWorkCoroutine = co;
    };
    setCoroutine(StartCoroutine(DoWorkAfterCalmDown(tpAct1, setCoroutine, 2.5f)));
  }
  /// <summary>
  /// Spends one move to turn a random Normal, plain animal block into ice6. If no
  /// such block exists, moves drop to zero so that the final trigger can start.
  /// </summary>
  private IEnumerator HapyyTimeEffect(float delay) {
    yield return new WaitForSeconds(delay);
    if (CurrentPlayerMoveNum > 0) {
      CurrentPlayerMoveNum -= 1;
      List<BlockScript> blockList = _blockDic.Values.ToList();
      bool isOk = false;
      while (blockList.Count() > 0) {

        int index = UnityEngine.Random.Range(0, blockList.Count());
        BlockScript block = blockList[index];
        // Compares enum values, so any type whose value is below iceBubble qualifies.
        if (block.Type < BlockType.iceBubble && block.State == BlockState.Normal) {
          if (block.BlockIceType == IceType.none || block.BlockIceType == IceType.none) {
            block.BlockIceType = IceType.ice6;
            isOk = true;
            break;
          }
        }
        blockList.Remove(block);
      }
      // No block qualified, so all remaining moves are dropped at once, which lets FinalTrigger go
      // ahead.
      if (!isOk) {
        CurrentPlayerMoveNum = 0;
      }
    }
  }
  /// <summary>
  /// InHappyTime is set at once. This stops match clearing, dragging, drop-downs and the pending
  /// out-of-moves failure. The sequence itself starts only after the board is calm.
  /// </summary>
  public void HappyTimeWork() {
    GameData.Instance.gamePlayState = GamePlayState.InHappyTime;
    System.Action tpAct1 = new System.Action(HappyTimeSequence);
    System.Action<Coroutine> setCoroutine = (Coroutine co) => {
      if (happyTimeWorkCoroutine != null) {
        StopCoroutine(happyTimeWorkCoroutine);
      }
      happyTimeWorkCoroutine = co;
    };
    setCoroutine(StartCoroutine(DoWorkAfterCalmDown(tpAct1, setCoroutine, 0.5f)));
  }

  /// <summary>
  /// One-shot latch so that several score or move checks start the completion only once.
  /// </summary>
  bool isSwitchToGameCompleteState = false;
  /// <summary>
  /// Helper.DE receives a calm-board condition and a completion action. The action refunds the life
  /// taken on the first move and starts happy time, but only from normal play or a pending failure.
  /// In any other state, such as a pile-up or a booster, the latch is cleared and the whole request
  /// is made again.
  /// </summary>
  public void SwitchToGameCompleteState() {
    if (!isSwitchToGameCompleteState) {
      isSwitchToGameCompleteState = true;
      Helper.DE(delegate {
        return isGameCalmDown();
      }, () => {
        if (_gd.gamePlayState == GamePlayState.GamePlayNormal || _gd.gamePlayState == GamePlayState.PendingLevelFailed) {
          Helper.GD().LifeNum++;
          HappyTimeWork();
        } else {
          // this != null uses Unity's overloaded check, so a component that was destroyed
          // meanwhile does not retry.
          if (this != null) {
            isSwitchToGameCompleteState = false;
            SwitchToGameCompleteState();
          }
        }
      });
    }
  }
}
