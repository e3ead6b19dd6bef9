/*
 * Sets up and runs levels where the player must collect given block types, with balloons that
 * float upward through the grid. Each key of the level's collect-target dictionary is turned into
 * a block type and an ice type. Key i is drawn into UI slot i, and every method rebuilds the key
 * list the same way, so the key order must stay the same from call to call. The remaining count
 * for each slot lives only in its label text, which is parsed with Int32.Parse whenever it is read
 * or decremented. Every frame, Update moves balloons into the float state. Every physics step,
 * FixedUpdate stops them, drops them or collects them, and a balloon collected at the ceiling
 * flies to its slot through the CollectBlock coroutine. BlockPileUp pushes columns up from below
 * and can turn new blocks into balloons while balloon targets remain.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.UI;
using System;


/// <summary>
/// Adds collect targets and balloon behaviour on top of GameController, overriding its update,
/// touch, settle and pile-up steps.
/// </summary>
public class BalloonGameController : GameController
{

    /// <summary>
    /// Holds the balloon and balloon2 blocks that the float and collision passes act on. Start
    /// seeds it from the board, BlockPileUp appends converted blocks, and BalloonCollision removes
    /// balloons that leave through the top.
    /// </summary>
    List<BlockScript> balloonList;

    protected override void Start()
    {
        // The balloon list below is built from _blockDic at the end of Start, after base.Start has
        // run.
        base.Start();

        balloonList = new List<BlockScript>();

        //--Collect View
        GameData.Instance.UIController.collectImgArr[0].transform.parent.parent.gameObject.SetActive(true);

        // The position in this list becomes the UI slot index i, and the collect, check and
        // pile-up methods rely on getting the same order.
        var keyList = GameData.SD().collectTargetDic.dictionary.Keys.ToList<string>();
        for (int i = 0; i < keyList.Count(); ++i)
        {
            var key = keyList[i];

            //Type , Ice
            var typeArr = GetChoiseBlockTypeByKeyStr(key);
            // Index 0 holds the block type as an int and index 1 holds the ice type; only the
            // block type is used here.
            var blockType = typeArr[0];
            var iceType = typeArr[1];

            // The block sprite arrays are indexed by the block type's integer value.
            var spr1 = _gd._blockSprites[blockType];
            var img = GameData.Instance.UIController.collectImgArr[i].GetComponent<Image>();
            img.sprite = spr1;
            img.SetNativeSize();

            //Block Shadow
            if (blockType < (int)BlockType.iceBubbleBlack)
            {
                // Only types ordered before iceBubbleBlack in the enum get a shadow sprite; for
                // the others the shadow image is hidden.
                var spr2 = _gd._blockShadowSprite[blockType];
                Helper.UC().collectShadowsArr[i].GetComponent<Image>().sprite = spr2;
            }
            else
            {
                Helper.UC().collectShadowsArr[i].GetComponent<Image>().gameObject.SetActive(false);
            }

            var count = GameData.SD().collectTargetDic.dictionary[key];
            var tx = GameData.Instance.UIController.collectTxArr[i].GetComponent<Text>();
            // The target is shown with at least two digits, so 5 becomes "05" and 12 stays "12".
            // Later methods parse this text back as the remaining count.
            tx.text = count.ToString().PadLeft(2, '0');
            GameData.Instance.UIController.collectTxArr[i].transform.parent.gameObject.SetActive(true);
        }

        //--balloonList
        var blockList = _blockDic.Values.ToList<BlockScript>();
        // Only balloons on the board when the level starts are picked up here; later ones come
        // from BlockPileUp.
        foreach (var item in blockList)
        {
            if (IsBalloon(item.Type))
            {
                balloonList.Add(item);
            }
        }
    }

    //--Collect
    public bool StartCollectBlock(BlockScript block, bool isFromLeft = false)
    {
        // IsCollectable can also mark an ice-bubble match on the block before the coroutine
        // starts. The return value lets BalloonCollision remove a balloon itself when no slot
        // wants it.
        var isCollectable = IsCollectable(block);
        if (isCollectable) StartCoroutine(CollectBlock(block, isFromLeft));
        return isCollectable;
    }

    /// <summary>
    /// Decrements every matching slot, because the loop has no break. The matching rules are looser
    /// than CollectBlock's: a slot for iceBubbleBlue takes any block with no ice, iceBubbleBlack
    /// takes iceStone, iceBubbleWhite takes ice7 blocks, and pandabambooLeft takes cloudWithLeft.
    /// </summary>
    protected override void SuckHoldCollectWork(BlockType bType, IceType blockIceType = IceType.none)
    {
        var keyList = GameData.SD().collectTargetDic.dictionary.Keys.ToList<string>();
        for (int i = 0; i < keyList.Count(); ++i)
        {
            var key = keyList[i];

            //Type , Ice
            var typeArr = GetChoiseBlockTypeByKeyStr(key);
            var blockType = typeArr[0];
            var iceType = typeArr[1];

            if (blockType == (int)bType ||
             (blockIceType == IceType.none && blockType == (int)BlockType.iceBubbleBlue) ||
             (bType == BlockType.iceStone && blockType == (int)BlockType.iceBubbleBlack) ||
             (blockIceType == IceType.ice7 && blockType == (int)BlockType.iceBubbleWhite) ||
             (blockType == (int)BlockType.pandabambooLeft && bType == BlockType.cloudWithLeft))
            {
                // The count comes from the label itself. It is decremented even when it is already
                // zero, so 1 becomes "00" and 0 becomes "-1". Once it reaches zero or less, the
                // number is hidden and the tick shown.
                var count = Int32.Parse(GameData.Instance.UIController.collectTxArr[i].GetComponent<Text>().text);
                --count;
                if (count <= 0)
                {
                    GameData.Instance.UIController.collectTxArr[i].SetActive(false);
                    Helper.UC().collectTicksArr[i].SetActive(true);
                }

                //--Tween
                var img = Helper.UC().collectImgArr[i].GetComponent<Image>();
                // Pulses the slot icon to scale 1 over 0.08 seconds, then back to 0.7 over another
                // 0.08 seconds; the shadow gets the same pulse.
                var sq1 = DOTween.Sequence();
                sq1.Append(img.transform.DOScale(new Vector3(1f, 1f, 1f), 0.08f));
                sq1.Append(img.transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.08f));

                var imgShadow = Helper.UC().collectShadowsArr[i].GetComponent<Image>();
                var sq2 = DOTween.Sequence();
                sq2.Append(imgShadow.transform.DOScale(new Vector3(1f, 1f, 1f), 0.08f));
                sq2.Append(imgShadow.transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.08f));

                var tx = GameData.Instance.UIController.collectTxArr[i].GetComponent<Text>();
                tx.text = count.ToString().PadLeft(2, '0');
            }
        }
    }


    /// <summary>
    /// Reads every label in collectTxArr, not only the slots filled in Start, so each label's text
    /// must parse as an integer or Int32.Parse throws. The level completes only when no label holds
    /// a positive number.
    /// </summary>
    protected override void DoGameCompletedCheck()
    {
        var isAllCollected = true;
        foreach (var item in Helper.UC().collectTxArr)
        {
            var tx = item.GetComponent<Text>();
            if (Int32.Parse(tx.text) > 0)
            {
                isAllCollected = false;
                break;
            }
        }
        if(isAllCollected) SwitchToGameCompleteState();
    }

    /// <summary>
    /// Flies a block into each slot whose type and ice type both match exactly, then decrements
    /// that slot and checks for completion. The block is removed from _blockDic after 0.4 seconds,
    /// so the grid stops seeing it part way through the flight.
    /// </summary>
    public IEnumerator CollectBlock(BlockScript block, bool isFromLeft = false)
    {
        var keyList = GameData.SD().collectTargetDic.dictionary.Keys.ToList<string>();
        for (int i = 0; i < keyList.Count(); ++i)
        {
            var key = keyList[i];

            //Type , Ice
            var typeArr = GetChoiseBlockTypeByKeyStr(key);
            var blockType = typeArr[0];
            var iceType = typeArr[1];

            if (blockType == (int)block.Type && iceType == (int)block.BlockIceType)
            {
                Helper.DW(0.4f, () =>
                {
                    Destroy(block.GetComponent<BoxCollider2D>());
                    RemoveBlockFromDic(block, _blockDic);
                });

                // Destroys the animator so it no longer drives the sprite, which the curves below
                // position and scale by hand.
                Destroy(block._sprite.GetComponent<Animator>());

                //--Move
                var targetPos = GameData.Instance.UIController.collectImgArr[i].transform.position;

                //--
                var dis = ((Vector2)(targetPos - block.transform.position)).magnitude;
                var speedFactor = 14f;
                // Speed works out to min(dis, 14), so time is 1 second for any distance up to 14
                // and grows beyond it. For example, dis 7 gives speed 7 and time 1, and dis 21
                // gives speed 14 and time 1.5.
                var speed = speedFactor - Mathf.Max(speedFactor - dis, 0f);
                var time = dis / speed;

                // The ease-in-out curves go from the block's current x and y at time 0 to the slot
                // at the end time; the keys added below bend the path.
                var curveX = AnimationCurve.EaseInOut(0f, block.transform.position.x, time * 1f, targetPos.x);
                var curveY = AnimationCurve.EaseInOut(0f, block.transform.position.y, time * 1f, targetPos.y);
                // Scale holds at 1 until 70 percent of the flight, then shrinks to 0.7 at arrival
                // to match the slot icon's scale.
                var curveScale = new AnimationCurve(new Keyframe(time * 0.7f, 1), new Keyframe(time, 0.7f));

                // The path first dips 2.2 units below the start at 15 percent of the flight before
                // rising toward the slot.
                curveY.AddKey(time * 0.15f, block.transform.position.y - 2.2f);
               

                // The sideways swing is the horizontal distance minus 2.5, but never less than 3.
                // A distance of 10 gives 7.5, and a distance of 4 gives 3.
                var xOffset = Mathf.Abs(targetPos.x - block.transform.position.x) - 2.5f;
                xOffset = Mathf.Max(xOffset, 3f);
                var xOffset2 = 1f;

                // When the flight starts from the left, both swing offsets flip sign.
                // BalloonCollision asks for this for columns above 5.
                if (isFromLeft)
                {
                    xOffset = -xOffset;
                    xOffset2 = -xOffset2;
                }


                // At 30 percent of the flight the block sits xOffset beyond its start. At 75
                // percent it sits 1 unit past the slot, and it lands on the slot at the end.
                curveX.AddKey(time * 0.3f, (block.transform.position.x + xOffset));
                curveX.AddKey(time * 0.75f, (targetPos.x + xOffset2));

                // The block is 0.3 above the slot at 84 percent of the flight, just before it
                // settles. The sound is timed for 0.15 seconds after that.
                var finalTime = time * 0.84f;
                curveY.AddKey(finalTime, targetPos.y + 0.3f);


                //--Update obj sorting layer
                var startTime = Time.time;
                var distCovered = 0f;

                if (block.Type == BlockType.balloon)
                {
                    // Balloon sprites have child renderers, and every active one is moved to the
                    // UI layer with masking off so the whole balloon draws above the board in
                    // flight.
                    var rList = block._sprite.transform.GetComponentsInChildren<SpriteRenderer>(false);
                    foreach (var sr in rList)
                    {
                        sr.sortingLayerName = "UI";
                        sr.maskInteraction = SpriteMaskInteraction.None;
                    }
                }
                else
                {
                    block._sprite.GetComponent<SpriteRenderer>().sortingLayerName = "UI";
                    block._sprite.GetComponent<SpriteRenderer>().maskInteraction = SpriteMaskInteraction.None;
                }

                // Disabling the BlockScript component stops its own per-frame callbacks while this
                // coroutine moves the sprite.
                block.enabled = false;

                Helper.DW(finalTime + 0.15f, () =>
                {
                    Helper.GD().audioSourcePlayer.PlayWithName("Collect");
                });

                // Each frame adds the time since the last step, so distCovered equals the total
                // elapsed time. The last frame can evaluate slightly past time.
                while (distCovered < time)
                {
                    //--left
                    var distan = Time.time - startTime - distCovered;
                    distCovered += distan;
                    var mX = curveX.Evaluate(distCovered);
                    var mY = curveY.Evaluate(distCovered);
                    // Only the child sprite is moved and scaled; the block's own transform stays
                    // where it was.
                    block._sprite.transform.position = new Vector3(mX, mY, 0f);
                    var mScale = curveScale.Evaluate(distCovered);
                    block._sprite.transform.localScale = new Vector3(mScale, mScale);
                    yield return new WaitForEndOfFrame();
                }

                RemoveBlockFromStage(block);

                // The count is decremented only after the flight lands, so IsCollectable still
                // sees the old count while the block is in the air.
                var count = Int32.Parse(GameData.Instance.UIController.collectTxArr[i].GetComponent<Text>().text);
                --count;
                if (count <= 0)
                {
                    GameData.Instance.UIController.collectTxArr[i].SetActive(false);
                    Helper.UC().collectTicksArr[i].SetActive(true);
                }

                //--Tween
                var targetImg = Helper.UC().collectImgArr[i].GetComponent<Image>();
                var sq1 = DOTween.Sequence();
                sq1.Append(targetImg.transform.DOScale(new Vector3(1f, 1f, 1f), 0.08f));
                sq1.Append(targetImg.transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.08f));

                var targetShadowImg = Helper.UC().collectShadowsArr[i].GetComponent<Image>();
                var sq2 = DOTween.Sequence();
                sq2.Append(targetShadowImg.transform.DOScale(new Vector3(1f, 1f, 1f), 0.08f));
                sq2.Append(targetShadowImg.transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.08f));

                var tx = GameData.Instance.UIController.collectTxArr[i].GetComponent<Text>();
                tx.text = count.ToString().PadLeft(2, '0');

                //--Game Completed Check
                DoGameCompletedCheck();
            }
        }
    }

    /// <summary>
    /// Finds the first slot, in key order, that still has a positive count and accepts the block.
    /// An exact type and ice match counts, and so does an ice-bubble rule. Slots already at zero
    /// are skipped.
    /// </summary>
    public bool IsCollectable(BlockScript block)
    {
        var keyList = GameData.SD().collectTargetDic.dictionary.Keys.ToList<string>();
        var result = false;
        for (int i = 0; i < keyList.Count(); ++i)
        {
            var key = keyList[i];

            //Type , Ice
            var typeArr = GetChoiseBlockTypeByKeyStr(key);
            var blockType = typeArr[0];
            var iceType = typeArr[1];

            var tx = Helper.UC().collectTxArr[i].GetComponent<Text>();
            var remainCount = Int32.Parse(tx.text);
            if (remainCount > 0)
            {
                if (blockType == (int)block.Type && (int)block.BlockIceType == iceType)
                {
                    result = true;
                    break;
                }
                else if (
                (blockType == (int)BlockType.iceBubbleBlue && (int)block.BlockIceType == (int)IceType.none) ||
                (blockType == (int)BlockType.iceBubbleWhite && block.BlockIceType == IceType.ice7))
                {
                    block.isIceBubbleCollectable = true;
                    block.bubbleCollectType = (BlockType)blockType;
                    result = true;
                    break;
                }
            }
        }

        return result;
    }

    //--Update
    protected override void Update()
    {
        // The float pass runs every frame; the collision pass runs on physics steps in
        // FixedUpdate.
        base.Update();
        BalloonFloat();
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        BalloonCollision();
    }

    //--Balloon
    private bool IsBalloon(BlockType type)
    {
        return (type == BlockType.balloon || type == BlockType.balloon2);
    }

    /// <summary>
    /// Loops over a copy because a balloon can be removed from balloonList inside the loop. Only
    /// balloons already in BalloonFloat are checked; in order, the cell above is tested, then the
    /// ceiling, then whether another block shares the balloon's own cell.
    /// </summary>
    private void BalloonCollision()
    {
        var floatList = new List<BlockScript>(balloonList);
        foreach (var item in floatList)
        {
            if (IsBalloon(item.Type) && item.State == BlockState.BalloonFloat)
            {
                // p is the grid cell at half a block below the balloon's centre, and the cell
                // checked is the one above p.
                var p = getBlockPosByRealPos(item.transform.localPosition.x, item.transform.localPosition.y - (GameData.blockSize.height / 2f));
                var abovePosStr = getBlockPosStr(p.column, p.row + 1);

                var isAboveBlock = _blockDic.ContainsKey(abovePosStr);

                var columnNoRow = getBlockPosStr(item.Pos.column, item.Pos.row);
                var isHadSamePosBlock = _blockDic.ContainsKey(columnNoRow);
                var isNoneTileAbove = (!IsTileHadAt(p.column, p.row + 1));

                if (isAboveBlock)
                {
                    var target = _blockDic[abovePosStr];
                    // A non-cloud block above that is resting or falling makes the balloon fall
                    // under gravity instead. A stopped balloon or a cloud above snaps this balloon
                    // to its own cell and stops it.
                    if (!Helper.IsClound(target.Type) && (target.State == BlockState.Falling || target.State == BlockState.Normal))
                    {
                        item.State = BlockState.Falling;
                        item.GetComponent<Rigidbody2D>().velocity = new Vector2(0, GameData.GRAVITY);
                        continue;
                    }
                    else if ((target.State == BlockState.BalloonStop || Helper.IsClound(target.Type)))
                    {
                        item.transform.localPosition = getBlockRealPosByPos(item.Pos.column, item.Pos.row);
                        item.GetComponent<Rigidbody2D>().velocity = new Vector2(0f, 0f);
                        item.State = BlockState.BalloonStop;
                        continue;
                    }

                }

                // With no tile above, the balloon is snapped and stopped. If the next row is at or
                // past the column's ceiling row, it leaves the board instead.
                if (isNoneTileAbove)
                {
                    item.transform.localPosition = getBlockRealPosByPos(item.Pos.column, item.Pos.row);
                    item.GetComponent<Rigidbody2D>().velocity = new Vector2(0f, 0f);
                    item.State = BlockState.BalloonStop;

                    var ceilRow = GetCeilRowOfColumn(item.Pos.column);
                    if (item.Pos.row + 1 >= ceilRow)
                    {
                        //--Is Ouside, Remove
                        balloonList.Remove(item);

                        // A balloon leaving the board scores 1000 and is taken off balloonList. It
                        // is then collected, or removed from the stage when no slot accepts it.
                        var score = 1000;
                        Helper.GD().audioSourcePlayer.PlayWithName("AngelCollect");
                        GameData.Instance.UIController.ShowScoreLabelAt(item.transform.position, score, item.Type, false);
                        CurrentPlayerScore += score;
                        item.GetComponent<Rigidbody2D>().velocity = Vector2.zero;

                        var isCollected = StartCollectBlock(item, (item.Pos.column > 5));

                        if (!isCollected)
                        {
                            RemoveBlockFromStage(item);
                        }
                        continue;
                    }

                }

                // A balloon whose own cell key belongs to a different block that is falling is
                // switched to falling with it.
                if (isHadSamePosBlock)
                {
                    var target = _blockDic[columnNoRow];

                    if (target != item && target.State == BlockState.Falling)
                    {
                        item.State = BlockState.Falling;
                        item.GetComponent<Rigidbody2D>().velocity = new Vector2(0, GameData.GRAVITY);
                    }
                }


            }
        }
    }

    /// <summary>
    /// Called with no arguments, it scans balloonList each frame. Called with isFirstCheck true, it
    /// rechecks one balloon 0.25 seconds after the scan scheduled it. A balloon may start floating
    /// only when the cell above has no block and is not a none tile, and the cell two above is
    /// empty or holds a cloud.
    /// </summary>
    private void BalloonFloat(bool isFirstCheck = false, BlockScript secondCheckBalloon = null)
    {
        var list = (!isFirstCheck) ? balloonList : new List<BlockScript>() { secondCheckBalloon };

        foreach (var block in list)
        {
            if (block.State == BlockState.Normal ||
            block.State == BlockState.Falling ||
            block.State == BlockState.BalloonStop ||
            block.State == BlockState.BalloonAboutToFloat)
            {
                var pos1 = new BlockPos() { column = block.Pos.column, row = block.Pos.row + 1 };
                var pos2 = new BlockPos() { column = block.Pos.column, row = block.Pos.row + 2 };
                var haveBlock1 = _blockDic.ContainsKey(getBlockPosStr(pos1.column, pos1.row));
                var haveBlock2 = (_blockDic.ContainsKey(getBlockPosStr(pos2.column, pos2.row)) && !Helper.IsClound(_blockDic[getBlockPosStr(pos2.column, pos2.row)].Type));

                // A cell with no tile entry at all does not count as blocked here; only an
                // existing tile flagged IsNoneTile does.
                var haveBlock3 = _tileDic.ContainsKey(getBlockPosStr(pos1.column, pos1.row)) && _tileDic[getBlockPosStr(pos1.column, pos1.row)].IsNoneTile;
                if (!haveBlock1 && !haveBlock3 && !haveBlock2)
                {

                    // Since && binds tighter than ||, this is true for a Normal balloon on the
                    // per-frame scan, or for a BalloonStop balloon on either kind of call.
                    if (!isFirstCheck && block.State == BlockState.Normal || block.State == BlockState.BalloonStop)
                    {
                        // The AboutToFloat state keeps the per-frame scan from scheduling the same
                        // balloon again while the delayed recheck is pending.
                        block.State = BlockState.BalloonAboutToFloat;
                        Helper.DW(0.25f, () =>
                        {
                            BalloonFloat(true, block);
                        });
                    }
                    else if (block.State == BlockState.BalloonAboutToFloat && isFirstCheck)
                    {
                        // If the way is still clear on the delayed recheck, the balloon becomes
                        // kinematic and moves up at BALLOON_FLOAT speed. If it is blocked, it goes
                        // back to Normal.
                        block.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
                        block.GetComponent<Rigidbody2D>().velocity = new Vector2(0f, GameData.BALLOON_FLOAT);
                        block.State = BlockState.BalloonFloat;
                    }

                }
                else
                {
                    if (isFirstCheck) block.State = BlockState.Normal;
                }
            }
        }
    }

    protected override bool IsRightForTeleport(BlockType bType)
    {
        // Balloons can never be teleported, whatever the base rule says.
        return (base.IsRightForTeleport(bType) && bType != BlockType.balloon && bType != BlockType.balloon2);
    }

    protected override bool RightForClean(BlockScript block, bool isForPileUpCheck = false)
    {
        // Balloons never pass the clean check, so they are not cleared with matched blocks.
        return (base.RightForClean(block, isForPileUpCheck) && block.Type != BlockType.balloon && block.Type != BlockType.balloon2);
    }

    /// <summary>
    /// Runs when the mouse button is released over a touched block. A balloon starts floating up, a
    /// cloud stays put as Normal, and any other block falls. The grid cell is then recomputed from
    /// where the block was dropped.
    /// </summary>
    protected override void BlockTouchUpWork()
    {
        if (Input.GetMouseButtonUp(0) && _currentMovingBlock && _currentMovingBlock.State == BlockState.Touched)
        {
            _currentMovingBlock.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;

            if (_currentMovingBlock.Type == BlockType.balloon || _currentMovingBlock.Type == BlockType.balloon2)
            {
                BlockMoveWork(_currentMovingBlock);

                _currentMovingBlock.State = BlockState.BalloonFloat;
                _currentMovingBlock.GetComponent<Rigidbody2D>().velocity = new Vector2(0, GameData.BALLOON_FLOAT);
            }
            else if (!Helper.IsClound(_currentMovingBlock.Type))
            {
                _currentMovingBlock.GetComponent<Rigidbody2D>().velocity = new Vector2(0, GameData.GRAVITY);
                _currentMovingBlock.State = BlockState.Falling;
            }
            else
            {
                _currentMovingBlock.State = BlockState.Normal;
                BlockMoveWork(_currentMovingBlock);
            }

            _currentMovingBlock.Pos = getBlockPosByRealPos(_currentMovingBlock.transform.localPosition.x, _currentMovingBlock.transform.localPosition.y);

            if (Helper.IsClound(_currentMovingBlock.Type))
            {
                var realPos = getBlockRealPosByPos(_currentMovingBlock.Pos.column, _currentMovingBlock.Pos.row);
                // A cloud slides to its cell centre over 0.2 seconds. Other blocks snap only
                // horizontally to the column centre and keep their y, so they can keep moving
                // vertically.
                _currentMovingBlock.transform.DOLocalMove(realPos, 0.2f);
            }
            else
            {
                _currentMovingBlock.transform.localPosition = new Vector2(getBlockRealPosByPos(_currentMovingBlock.Pos.column, 0).x, _currentMovingBlock.transform.localPosition.y);
            }

            _currentMovingBlock = null;
        }
    }

    /// <summary>
    /// Waits delay seconds, then runs act once no effects are running and every block is settled.
    /// Blocks that are not Normal count as unsettled, except balloons, which count as unsettled
    /// only when floating or about to float. Otherwise it restarts itself with a 0.2 second delay
    /// and hands the new coroutine to setCoroutine.
    /// </summary>
    protected override IEnumerator DoWorkAfterCalmDown(Action act, Action<Coroutine> setCoroutine, float delay = 0f)
    {
        yield return new WaitForSeconds(delay);

        var isDone = false;
        if (_effectCount <= 0)
        {
            bool hasUnsettledBlock = false;
            foreach (BlockScript item in _blockDic.Values)
            {
                if (item.State != BlockState.Normal)
                {
                    var isNotBalloon = (item.Type != BlockType.balloon && item.Type != BlockType.balloon2);
                    var isBalloonFloating = (item.State == BlockState.BalloonFloat || item.State == BlockState.BalloonAboutToFloat);
                    if ((!isNotBalloon && isBalloonFloating) || isNotBalloon)
                    {
                        hasUnsettledBlock = true;
                        break;
                    }
                }
            }
            if (!hasUnsettledBlock)
            {
                isDone = true;
                act();
            }
        }

        if (!isDone) setCoroutine(StartCoroutine(DoWorkAfterCalmDown(act, setCoroutine, 0.2f)));
    }

    protected override bool BlockIsCalmDown(BlockScript blockUnit)
    {
        // A stopped or floating balloon also counts as calmed down here, on top of the base rule.
        return ((base.BlockIsCalmDown(blockUnit)) || blockUnit.State == BlockState.BalloonStop || blockUnit.State == BlockState.BalloonFloat);
    }

    /// <summary>
    /// Runs when currentPileUpTriggerNum exceeds animalNum during normal play, or when forced;
    /// otherwise it just clears isTrigerPile. Each outer iteration pushes the chosen columns up by
    /// one row, adding a new block at the bottom.
    /// </summary>
    protected override IEnumerator BlockPileUp(float delayTime, bool isForce = false)
    {
        if (delayTime > 0f) yield return new WaitForSeconds(delayTime);

        var pileSpeed = 0.2f;

        if ((currentPileUpTriggerNum > animalNum && GameData.Instance.gamePlayState == GamePlayState.GamePlayNormal) || isForce)
        {
            var maxTime = 0;
            if (!isForce)
            {
                // The integer Random.Range excludes its upper bound, hence the +1, so the row
                // count falls between pileUpRowNum.x and pileUpRowNum.y inclusive. A forced
                // pile-up uses the board's row count, capped at 5.
                maxTime = UnityEngine.Random.Range(GameData.SD().pileUpRowNum.x, GameData.SD().pileUpRowNum.y + 1);
            }
            else
            {
                maxTime = Mathf.Min(5, Helper.SD().maxRowAndColumn.row);
            }
            if (!isForce) GameData.Instance.gamePlayState = GamePlayState.PileUpBlock;

            //--needAddBalloonList
            var needAddBalloonList = new List<BlockType>();
            var maxAddBlock = 2;
            var isNeedAddBalloon = false;

            if (Helper.SD().type == LevelType.CollectBalloon)
            {
                var keyList = GameData.SD().collectTargetDic.dictionary.Keys.ToList<string>();
                for (int i = 0; i < keyList.Count(); ++i)
                {
                    var j = i;
                    var key = keyList[j];

                    //Type , Ice
                    var typeArr = GetChoiseBlockTypeByKeyStr(key);
                    var blockType = (BlockType)typeArr[0];
                    var iceType = typeArr[1];

                    if (blockType == BlockType.balloon || blockType == BlockType.balloon2)
                    {
                        var tx = Helper.UC().collectTxArr[j].GetComponent<Text>();
                        var remainCount = Int32.Parse(tx.text);
                        if (remainCount > 0)
                        {
                            foreach (var item in balloonList)
                            {
                                if (item.Type == blockType)
                                {
                                    remainCount -= 1;
                                    maxAddBlock -= 1;
                                }
                            }

                            for (int k = 0; k < remainCount; ++k)
                            {
                                if (maxAddBlock > 0)
                                {
                                    isNeedAddBalloon = true;
                                    needAddBalloonList.Add(blockType);
                                }
                            }
                        }
                    }
                }
            }


            List<BlockScript> addBlockList = null;

            for (int time = 0; time < maxTime; ++time)
            {
                var isAddOne = false;
                List<BlockScript> lastAddBlockList = new List<BlockScript>();
                var endValue = 0;
                var i = 0;
                var isUsePileUpList = false;

                // Without a pile-up column list, or when forced, every column from 0 is used;
                // otherwise only the listed columns are.
                if (Helper.SD().pileUpPosList.Count() <= 0 || isForce)
                {
                    endValue = GameData.SD().maxRowAndColumn.column;
                }
                else
                {
                    isUsePileUpList = true;
                    endValue = Helper.SD().pileUpPosList.Count();
                }

                var cnt = 0;

                while (true)
                {
                    if (isUsePileUpList && !isForce)
                    {
                        i = Helper.SD().pileUpPosList[cnt];
                    }
                    else
                    {
                        i = cnt;
                    }

                    // Counts the cells in this column that have a tile but no block.
                    var emptyBlockCount = 0;
                    for (int j = GameData.SD().maxRowAndColumn.row - 1; j >= 0; --j)
                    {
                        if (IsTileHadAt(i, j) && !GetBlockInDictionary(i, j, _blockDic))
                        {
                            ++emptyBlockCount;
                        }
                    }

                    // Scans up from row 0 to the first tiled cell without a block.
                    // lowestHadTilePos ends one row below the start of the tiled run holding that
                    // cell, or -1 when the run starts at row 0.
                    var lowestHadTilePos = -1;
                    var hadTile = false;
                    for (int j = 0; j < GameData.SD().maxRowAndColumn.row; ++j)
                    {
                        if (IsTileHadAt(i, j))
                        {
                            if (!hadTile)
                            {
                                lowestHadTilePos = j - 1;
                                hadTile = true;
                            }
                        }
                        else if (hadTile)
                        {
                            hadTile = false;
                        }

                        if (hadTile && (!GetBlockInDictionary(i, j, _blockDic)))
                        {
                            break;
                        }
                    }

                    var mustEmptyHoleCount = 2;
                    var isCrearteBlock = false;

                    // Columns with 2 or fewer free tiled cells are not pushed up.
                    if (emptyBlockCount > mustEmptyHoleCount)
                    {
                        var squareBlock = new SquareBlock(-1, -1);
                        squareBlock.pos = new BlockPos(i, lowestHadTilePos);
                        squareBlock.blockData.type = BlockType.random;
                        squareBlock.blockData.iceType = IceType.none;

                        // RateWork may replace the random type using pileRateDic. If the type is
                        // still random, GetBlockRandomType picks one; otherwise the block takes
                        // the rated data.
                        RateWork(squareBlock, GameData.SD().pileRateDic.dictionary);

                        var newBlock = CreateBlock(squareBlock);

                        if (squareBlock.blockData.type == BlockType.random)
                        {
                            GetBlockRandomType(newBlock, true);
                            newBlock.Type = newBlock.Type;
                            newBlock.BlockIceType = newBlock.BlockIceType;
                        }
                        else
                        {
                            newBlock.BlockData = squareBlock.blockData;
                        }

                        // animalNum is the count that the next pile-up trigger is compared
                        // against.
                        if (isAnimal(newBlock.Type))
                            animalNum++;

                        //--needAddBalloon
                        if (isNeedAddBalloon)
                        {
                            lastAddBlockList.Add(newBlock);
                        }

                        isCrearteBlock = true;
                    }

                    if (isCrearteBlock)
                    {
                        isAddOne = true;
                        // Moves each consecutive block from lowestHadTilePos upward by one row
                        // over pileSpeed, stopping at the first empty cell. Blocks are marked
                        // InPileUpMoving during the move and set back to Normal after it.
                        for (int j = lowestHadTilePos; j < GameData.SD().maxRowAndColumn.row; ++j)
                        {
                            var b = GetBlockInDictionary(i, j, _blockDic);
                            if (b)
                            {
                                StartCoroutine(SetBlockStateTo(b, BlockState.InPileUpMoving));
                                b.transform.DOLocalMove(getBlockRealPosByPos(b.Pos.column, b.Pos.row + 1), pileSpeed).SetEase(Ease.Linear);
                                StartCoroutine(SetBlockStateTo(b, BlockState.Normal, pileSpeed));
                            }
                            else
                            {
                                break;
                            }
                        }
                    }

                    ++cnt;
                    if (cnt >= endValue) break;
                }

                // Keeps the new blocks from the latest iteration that created any, so balloons
                // replace blocks from the last pushed row.
                if (lastAddBlockList.Count() > 0) addBlockList = lastAddBlockList;
                if (isNeedAddBalloon)
                {
                    // Conversion runs on an iteration that adds nothing, or on the final
                    // iteration. Both lists are shuffled, then blocks are turned into balloons
                    // with no ice and added to balloonList. maxAddBlock drops for every needed
                    // entry, even when no block is left to convert.
                    if (!isAddOne || (time == (maxTime - 1)))
                    {
                        if (addBlockList != null && addBlockList.Count() > 0)
                        {
                            //--NeedAdd Array and Block Array reorder
                            System.Random ran = new System.Random();
                            needAddBalloonList = needAddBalloonList.OrderBy(item => ran.Next()).ToList<BlockType>();
                            addBlockList = addBlockList.OrderBy(item => ran.Next()).ToList<BlockScript>();

                            //--
                            foreach (var item in needAddBalloonList)
                            {
                                if (addBlockList.Count() > 0)
                                {
                                    var block = addBlockList[0];
                                    block.BlockIceType = IceType.none;
                                    block.Type = item;
                                    balloonList.Add(block);

                                    addBlockList.RemoveAt(0);
                                }
                                maxAddBlock -= 1;
                                if (maxAddBlock <= 0) break;
                            }
                        }
                    }
                }

                //--set random currentPileUpTriggerNum
                currentPileUpTriggerNum = UnityEngine.Random.Range(GameData.SD().pileUpTriggerNum.x, GameData.SD().pileUpTriggerNum.y);

                //--Set GamePlayState
                if (!isAddOne || time == (maxTime - 1))
                {
                    // Normal play resumes after 0.25 seconds unless the pile-up was forced. After
                    // 0.3 seconds, isTrigerPile is cleared and BlockCleaningWork runs.
                    if (!isForce) StartCoroutine(SetGamePlayState(GamePlayState.GamePlayNormal, 0.25f));
                    Helper.DW(0.3f, () =>
                    {
                        isTrigerPile = false;
                        BlockCleaningWork();
                    });
                }

                if (isAddOne)
                {
                    // Waiting for pileSpeed lets this row's move tweens finish before the next row
                    // is pushed.
                    yield return new WaitForSeconds(pileSpeed);
                }
            }
        }
        else
        {
            isTrigerPile = false;
        }
    }




























}
