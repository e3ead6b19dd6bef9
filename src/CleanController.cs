/*
 * Collects the blocks of one match and removes them from the board in a coroutine run on the
 * GameController. Blocks are added with AddNeedCleanBlock; StartClean then launches CleanBlock and
 * shows a chain label for groups of more than three. CleanBlock drops blocks owned by another
 * controller or already combining or disappearing, and clears obstacles next to the match. On
 * CollectBalloon levels it sends collectable blocks to the collector. It merges groups of four or
 * more into one special block and adds score. RemoveAllBlockFromStage then removes or thaws each
 * block and asks the GameController to recheck.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
public class CleanController
{

    private GameController _gameController;
    private List<BlockScript> _blockList;
    /// <summary>
    /// Starts at 1 second; the three-argument StartClean overwrites it, with a default of 0.
    /// </summary>
    private float _cleanDelay = 1;
    /// <summary>
    /// When true, groups of four or more are not merged into a special block and no chain label is
    /// shown.
    /// </summary>
    private bool _IsNotDoCombine;
    private bool isTriggerBlockEffect;
    public void AddNeedCleanBlock(BlockScript block)
    {
        // The list is created on the first add, so StartClean does nothing if no block was ever
        // added.
        if (_blockList == null)
        {
            _blockList = new List<BlockScript>();
        }
        _blockList.Add(block);
    }

    public void StartClean(GameController gameController)
    {
        if (_blockList != null)
        {
            _gameController = gameController;
            // StartCoroutine runs CleanBlock synchronously up to its first yield. With a zero
            // delay, the list may already have been pruned and reordered by the time the chain
            // label code below reads it.
            _gameController.StartCoroutine(CleanBlock());

            if (!_IsNotDoCombine && _blockList.Count > 3)
            {
                // A descending row sort puts the highest-row block first. The label goes one unit
                // above it, at the average x of all blocks; for example, x values 1, 2, 3 and 4
                // give 2.5.
                _blockList.Sort((b1, b2) =>
                {
                    return b2.Pos.row.CompareTo(b1.Pos.row);
                });

                float blockPosX = 0;
                foreach (BlockScript block in _blockList)
                {
                    blockPosX += block.transform.position.x;
                }
                
                Helper.UC().ShowChainLabelAt(new Vector2(blockPosX / _blockList.Count, _blockList[0].transform.position.y+1), _blockList[0].Type, _blockList.Count);
            }
        }
    }

    /// <summary>
    /// Sets the combine flag and the delay before the shared StartClean. Because cleanDelay
    /// defaults to 0, there is no BeforeClean pause unless a delay is given.
    /// </summary>
    public void StartClean(GameController gameController, bool isNotDoCombine, float cleanDelay = 0)
    {
        _IsNotDoCombine = isNotDoCombine;
        _cleanDelay = cleanDelay;
        StartClean(gameController);
    }

    IEnumerator CleanBlock()
    {
        // A positive delay plays BeforeClean and waits that many seconds before anything is
        // removed.
        if (_cleanDelay > 0) {
            Helper.GD().audioSourcePlayer.PlayWithName("BeforeClean");
            yield return new WaitForSeconds(_cleanDelay);
        }


        List<BlockScript> obstacleList = new List<BlockScript>();
        //先把相邻障碍物移除
        for (int i = _blockList.Count - 1; i >= 0; i--)
        {
            BlockScript block = _blockList[i];
            // A block whose _cleanControler is another controller, or that is already combining or
            // disappearing, is dropped. Iterating backwards keeps the remaining indices valid
            // while removing.
            if (!block._cleanControler.Equals(this) || block.State == BlockState.Combine || block.State == BlockState.InDisappear)
            {
                _blockList.Remove(block);
                continue;
            }
            block.StopAnim();
            // Ice bubbles, clouds, ice7 blocks and blocks hit by an effect gather no surrounding
            // obstacles. An obstacle next to several blocks is added only once.
            if (!Helper.IsIceBubble(block.Type) && !Helper.IsClound(block.Type) && block.BlockIceType != IceType.ice7 && block.isHitByEffect==false)
            {
                List<BlockScript> tempList = _gameController.GetNeedRemoveSurroundObstacle(block.Pos);
                foreach (BlockScript temp in tempList)
                {
                    if (!obstacleList.Contains(temp))
                    {
                        obstacleList.Add(temp);
                    }

                }
            }

        }
        if (obstacleList.Count > 0)
        {
            // The gathered obstacles are cleaned together in a single CleanBlocks call.
            Helper.GC().CleanBlocks(obstacleList);
        }
        int blockListCnt = _blockList.Count;

        // This branch casts the controller to BalloonGameController, so CollectBalloon levels must
        // run with that subclass.
        if (GameData.SD().type == LevelType.CollectBalloon && blockListCnt > 0)
        {


            bool isHadCollectBlock = false;

            for (int i = blockListCnt - 1; i >= 0; i--)
            {
                BlockScript tempBlock = _blockList[i];
                if (((BalloonGameController)_gameController).IsCollectable(tempBlock))
                {
                    // Collectable blocks are marked PendingForCollect before the list is
                    // reordered.
                    tempBlock.State = BlockState.PendingForCollect;
                    isHadCollectBlock = true;
                }
            }

            if (isHadCollectBlock)
            {

                // The first block's column picks the order. Above column 5, blocks sort by column
                // + (9 - row) descending; otherwise by column + 9 + row ascending. For example,
                // (row 2, col 7) scores 14 and (row 4, col 6) scores 11, so the first comes first.
                if (_blockList[0].Pos.column > 5)
                {

                    _blockList.Sort((b1, b2) =>
                    {
                        return (b2.Pos.column + (9 - b2.Pos.row)).CompareTo(b1.Pos.column + (9 - b1.Pos.row));
                    });
                }
                else
                {
                    _blockList.Sort((b1, b2) =>
                    {
                        return (b1.Pos.column + (9 + b1.Pos.row)).CompareTo(b2.Pos.column + (9 + b2.Pos.row));
                    });
                }

                // isLeft comes from the first block after sorting and is true when its column is 5
                // or more.
                bool isLeft = _blockList[0].Pos.column > 4;

                // Iterating from the end means blocks at the back of the sorted order are
                // collected first.
                for (int i = _blockList.Count - 1; i >= 0; i--)
                {
                    bool isCollected = false;
                    BlockScript block = _blockList[i];

                    // A collectable ice bubble is not sent itself. A new block of its
                    // bubbleCollectType is created at its spot and collected instead, and the
                    // bubble's ice sprite is hidden while the original stays in the list.
                    if (block.isIceBubbleCollectable)
                    {
                        SquareBlock squareBlock = new SquareBlock(-1, -1);
                        squareBlock.pos = block.Pos;
                        squareBlock.blockData.iceType = IceType.none;
                        BlockScript myBlockScript = Helper.GC().CreateBlock(squareBlock);
                       myBlockScript.isNotUpdateDic = true;
                        myBlockScript.State = BlockState.PendingForCollect;
                        myBlockScript.transform.localPosition = block.transform.localPosition;
                       myBlockScript.Type =block.bubbleCollectType;

                        block.iceSprite.SetActive(false);
                        isCollected = ((BalloonGameController)_gameController).StartCollectBlock(myBlockScript, isLeft);

                    }
                    else
                    {

                        isCollected = ((BalloonGameController)_gameController).StartCollectBlock(block, isLeft);
                    }

                    if (isCollected)
                    {

                        // Each directly collected block scores a flat 90 and leaves the list, so
                        // later steps ignore it. Every successful collection, bubbles included, is
                        // followed by a 0.1 s pause.
                        if (!block.isIceBubbleCollectable)
                        {
                            int score = 90;
                            _gameController.CurrentPlayerScore+= score;
                            _blockList.Remove(block);
                            GameData.Instance.UIController.ShowScoreLabelAt(block.transform.position, score, block.Type);
                        }

                        yield return new WaitForSeconds(0.1f);
                    }
                }

            }

        }

        Vector2 scorePos = Vector2.zero;
        BlockType scoreType = BlockType.empty;



        // blockCount is taken after pruning and collection, so merge size and score count only the
        // blocks still left.
        int blockCount = _blockList.Count;

        if (blockCount > 0)
        {
            // Four blocks give Special1 and ice4, five give Special2 and ice5, and six or more
            // give Special3 and ice6.
            if (blockCount > 3 && !_IsNotDoCombine)
            {
                string effectName = string.Empty;
                if (blockCount == 4)                {

                    effectName = "Special1";
                }else if (blockCount == 5)                {

                    effectName = "Special2";
                }else if(blockCount >= 6)                {
                    effectName = "Special3";
                }
                Helper.DW(0.1f, () =>
                {
                    Helper.GD().audioSourcePlayer.PlayWithName(effectName);
                });

                // After the descending row sort, the first block becomes the merge target.
                _blockList.Sort((b1, b2) =>
                {
                    return b2.Pos.row.CompareTo(b1.Pos.row);
                });

                float combineTime = 0.3f;

                BlockScript combineBlock = _blockList[0];
                for (int i = blockCount - 1; i >= 0; i--)
                {
                    BlockScript block = _blockList[i];
                    block.State = BlockState.Combine;


                    // The target's world position is converted into each block's sprite space, so
                    // DOLocalMove slides plain sprites onto it over 0.3 s. Blocks that carry an
                    // ice type play their clean effect instead.
                    Vector2 moveVec2 = block._sprite.transform.InverseTransformPoint(combineBlock.transform.position);
                    GameObject moveObj = null;
                    if (block.BlockIceType == IceType.none)
                    {
                        moveObj = block._sprite;
                        moveObj.transform.DOLocalMove(moveVec2, combineTime);
                    }
                    else
                    {
                        BlockCleanEffect(block);
                    }
                }
                
                // Runs while the target still has its previous ice type, so a target that was
                // already a special fires its effect before receiving the new type below.
                BlockEffectNumWork(combineBlock);

                yield return new WaitForSeconds(combineTime);
                // The target leaves the list so that RemoveAllBlockFromStage skips it. Its state
                // reset and falling and cleaning checks are passed to Helper.DW.
                _blockList.Remove(combineBlock);

                Helper.DW(0.01f, () =>
                {
                    combineBlock.State = BlockState.Normal;
                    combineBlock.isHitByEffect = false;
                    _gameController.BlockFallingWork(new List<BlockScript> { combineBlock });
                    _gameController.BlockCleaningWork(new List<BlockScript> { combineBlock });
                });
                if (blockCount == 4)
                {
                    combineBlock.BlockIceType = IceType.ice4;
                }
                else  if (blockCount == 5)
                {
                    combineBlock.BlockIceType = IceType.ice5;
                }
                else if(blockCount >= 6)
                {
                    combineBlock.BlockIceType = IceType.ice6;
                }
                scorePos = combineBlock.transform.position;
                scoreType = combineBlock.Type;
            }
            // Groups of two or three, and merged groups, leave scorePos and scoreType empty here;
            // AddScore picks them itself for groups of one or three.
            AddScore(scorePos, scoreType, blockCount);
            // Unmerged groups play a clean effect for every block here; merged groups already did
            // so for their iced blocks.
            if (blockCount <= 3 || _IsNotDoCombine)
            {
                for (int i = _blockList.Count - 1; i >= 0; i--)
                {
                    BlockScript block = _blockList[i];
                    BlockCleanEffect(block);
                }
            }
            RemoveAllBlockFromStage();

        }

    }
 
    /// <summary>
    /// Position, type and ice type are captured into locals before the lambda is built, while
    /// isIceBubbleCollectable and isHitByEffect are read from the block when it runs. iceStone and
    /// cloudWithLeft show their effect at once; other types go through Helper.DW with 0.2f.
    /// </summary>
    private void BlockCleanEffect(BlockScript block)
    {
        Vector2 blockPos = block.transform.position;
        BlockType bType = block.Type;
        IceType bIceType = block.BlockIceType;
        if (bType != BlockType.iceStone && bType != BlockType.cloudWithLeft) {
            Helper.DW(0.2f, () => {
                GameData.Instance.UIController.ShowCleanEffectAt(blockPos, bType, bIceType, block.isIceBubbleCollectable, block.isHitByEffect);
            });
        }
        else
        {
            GameData.Instance.UIController.ShowCleanEffectAt(blockPos, bType, bIceType, block.isIceBubbleCollectable, block.isHitByEffect);
        }
    }

    void AddScore(Vector2 scorePos, BlockType scoreType, int blockCount)
    {
        // For three blocks, the middle one after sorting by row + column descending gets the
        // label. For one block, it is the only block.
        if (blockCount == 3)
        {
            _blockList.Sort((b1, b2) =>
            {
                return (b2.Pos.row+b2.Pos.column).CompareTo(b1.Pos.row + b1.Pos.column);
            });
            scorePos = _blockList[1].transform.position;
            scoreType = _blockList[1].Type;
        }
        if (blockCount == 1)
        {
            scorePos = _blockList[0].transform.position;
            scoreType = _blockList[0].Type;
        }

        // Only types ordered before lollipop score. Up to three blocks score 30 each; larger
        // groups score 90 × (count - 2). For example, five blocks give 90 + 2 × 90 = 270, doubled
        // to 540 when the first block was hit by an effect.
        if ((int)scoreType < (int)BlockType.lollipop)
        {
            var score = blockCount * 30;
            if (blockCount > 3)
            {
                score = 90;
                int caluNum = blockCount - 3;
                for (int i = 0; i < caluNum; i++)
                {
                    score += 90;
                }
            }
            // After a merge the target has already left the list, so this reads the hit flag of
            // another block in the group.
            if (_blockList[0].isHitByEffect)
            {
                score *= 2;
            }

            GameData.Instance.UIController.ShowScoreLabelAt(scorePos, score, scoreType);
            _gameController.CurrentPlayerScore+= score;
        }


    }

    /// <summary>
    /// Maps a special ice type to its board effect: ice4 to Boom, ice5 to Star, ice6 to Cross. The
    /// ice type is cleared and the falling check is run before the effect fires. It returns true
    /// for any non-ice special type, even one that maps to no effect.
    /// </summary>
    bool BlockEffectNumWork(BlockScript block)
    {

        bool isHadEffect = false;
        // Only specials (ice4, ice5, ice6) reach the switch; frozen blocks are left to thaw.
        if (block.BlockIceType != IceType.none && !Helper.IsBlockIce(block.BlockIceType))
        {

            BlockEffect effectType = BlockEffect.none;

            switch (block.BlockIceType)
            {
                case IceType.ice4:
                    effectType = BlockEffect.Boom;
                    break;
                case IceType.ice5:
                    effectType = BlockEffect.Star;
                    break;
                case IceType.ice6:
                    effectType = BlockEffect.Cross;
                    break;
            }

            _gameController.BlockFallingWork(new List<BlockScript> { block });
            block.BlockIceType = IceType.none;
            if (effectType != BlockEffect.none)
            {

                isTriggerBlockEffect = true;

                _gameController.BlockEffectWork(block, effectType);
            }

            isHadEffect = true;
        }
        return isHadEffect;
    }

    void RemoveAllBlockFromStage()
    {
        // Set once any block is scaled out; the final recheck is then passed to Helper.DW with
        // 0.55f instead of being called directly.
        bool isNeedDelayCleaningWork = false;
        for (int i = _blockList.Count - 1; i >= 0; i--)
        {
            BlockScript block = _blockList[i];
            // A special block fires its effect before its removal is decided.
            if (block.BlockIceType != IceType.none && !Helper.IsBlockIce(block.BlockIceType))
            {
                BlockEffectNumWork(block);
            }
            // Ordinary blocks shrink over 0.2 s and are removed through a Helper.DW callback that
            // first checks the block still exists. Blocks already in Combine state are removed at
            // once.
            if (!Helper.IsBlockIce(block.BlockIceType) && block.Type != BlockType.iceStone && block.Type != BlockType.cloudWithLeft)
            {
                if (block.State != BlockState.Combine)
                {
                    block.State = BlockState.InDisappear;
                    block._sprite.transform.DOScale(0, 0.2f);

                    Helper.DW(0.7f, () =>
                    {
                        if (block != null)
                        {
                            _gameController.RemoveBlockFromStage(block);

                        }
                    });
                    isNeedDelayCleaningWork = true;
                }
                else
                {
                    _gameController.RemoveBlockFromStage(block);
                }

            }
            else if (Helper.IsBlockIce(block.BlockIceType))
            {
                // Iced blocks stay on the board. Unless the block is a collectable ice bubble,
                // plain ice shrinks its ice sprite, and ice7 plays the melt sound and flattens it.
                block.State = BlockState.InDisappear;
                if (!block.isIceBubbleCollectable)
                {
                    if (block.BlockIceType == IceType.ice)
                    {
                        block.iceSprite.transform.DOScale(0, 0.2f).SetEase(Ease.InBack);
                    }
                    if (block.BlockIceType == IceType.ice7)
                    {
                        Helper.GD().audioSourcePlayer.PlayWithName("BlockIceMelt");
                        block.iceSprite.transform.DOScaleY(0, 0.22f).SetEase(Ease.InSine);
                    }
                }
                // After the 0.23 s melt, ice and ice7 blocks become normal blocks and are checked
                // again for matches.
                Helper.DW(0.23f, () =>
                {
                    if (block.BlockIceType == IceType.ice || block.BlockIceType == IceType.ice7)
                    {
                        block.BlockIceType = IceType.none;
                        block.State = BlockState.Normal;
                        block.isIceBubbleCollectable = false;
                        block.isHitByEffect = false;
                        Helper.GC().BlockCleaningWork(new List<BlockScript> { block});
                    }
                });
            }
            else if (block.Type == BlockType.iceStone)
            {
                // An iceStone is downgraded in place to an iceBubble, and returns to Normal
                // through Helper.DW.
                block.State = BlockState.InDisappear;
                block.Type = BlockType.iceBubble;
                Helper.DW(0.05f, () =>
                {
                    block.State = BlockState.Normal;
                });
                block.isHitByEffect = false;
            }
            else if (block.Type == BlockType.cloudWithLeft)
            {
                // A cloudWithLeft is likewise downgraded to a cloud and returns to Normal the same
                // way.
                block.State = BlockState.InDisappear;
                block.Type = BlockType.cloud;
                Helper.DW(0.05f, () =>
                {
                    block.State = BlockState.Normal;
                });
                block.isHitByEffect = false;
            }


            // Each visited block is removed from the list, whichever branch it took.
            _blockList.Remove(block);
        }
        if (_blockList.Count > 0)
        {
            if (isNeedDelayCleaningWork)
            {
                Helper.DW(0.55f, () => {
                    _gameController.BlockCleaningWork(_blockList);
                });
            }
            else
            {
                _gameController.BlockCleaningWork(_blockList);
            }
        }
    }
}
