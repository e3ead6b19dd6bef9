/*
 * Drives one grid block: it owns a BlockData record and keeps position, type and ice state in step
 * with the sprite, shadow, ice and particle visuals and with the game controller's block
 * dictionary. After the block moves, or while the last dictionary update failed, LateUpdate
 * recomputes the cell from localPosition and writes it through Pos, which asks the controller to
 * re-key the block first. State switches the Rigidbody2D between Static and Kinematic and toggles
 * balloon wing animators. The collision handlers use State to halt a falling block on a touched
 * one and drop it again when they separate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using DG.Tweening;
using SpriteToParticlesAsset;

public class BlockScript : MonoBehaviour {

    public bool isHitByEffect;//--是否被效果击中

    GameController _gameController;
    public bool _isCollisionWithPlayer = false;//-是否碰到player
    public GameObject text;//---方块文字

    //临时放在此位置
    GameObject _collsionWithPlayerHolder;//--记录碰撞的方块
    public GameObject _sprite;
    public GameObject _shadow;
    public CleanController _cleanControler;
    public GameObject iceSprite;
    //--余下格子方块
    public bool isRandomBlock;

    public int blockScore;

    /// <summary>
    /// Created by ChangeColor for balloon blocks; the State setter reads its animators only for
    /// that type.
    /// </summary>
    GameObject angelWings;

    public IceBubbleType _iceBubbleType;
    /// <summary>
    /// Outline particles held while the ice type calls for them; BlockIceType hands the old one
    /// back through SetBlockOutLineEffect before choosing a new one.
    /// </summary>
    public SpriteToParticles spOutlineEffect;
    //---------
    Animator spAnimator;

    Vector3 oldLocalPosition = Vector3.zero;//--记录之前的位置，是否只出现碰撞事件

    public bool isIceBubbleCollectable;//----任务

    /// <summary>
    /// Backing record for Pos, Type and BlockIceType; it starts at column and row -1 with an empty
    /// type.
    /// </summary>
    private BlockData _blockData = new BlockData();
    /// <summary>
    /// While false, LateUpdate writes Pos every frame even if the block has not moved, so a
    /// rejected re-key is retried.
    /// </summary>
    bool updateDicSucess = false;//----更新字典是否成功
    /// <summary>
    /// When true, the Pos setter neither re-keys the controller nor stores the new cell.
    /// </summary>
    public bool isNotUpdateDic;

    public BoosterType boosterType; //--------是否为booster


    public BlockPos Pos//方块位置
    {
        set
        {
            
            // BlockPos is a struct, so Equals compares column and row; an unchanged cell skips the
            // controller and leaves updateDicSucess as it was.
            if (_blockData.pos.Equals(value))
            {
                return;
            }
            BlockPos tempPos = value;
            //-----随着位置变化，冰冻泡泡需要处理一些问题
            Vector2 realPos = GameController.getBlockRealPosByPos(value.column,value.row);
            Vector2 realPosOld = GameController.getBlockRealPosByPos(Pos.column, Pos.row);
            // offsetFromOldColumn works out to |localPosition.x - old column x|. While the block is
            // touched, a shift under 1.2 units keeps the old column and changes only the row.
            // Example: old column at x=0 and the block at x=0.9 means the column stays.
            if (this.State == BlockState.Touched)
            { //触碰时 位置改变不能算到列上
                var dis = realPos.x - realPosOld.x;
                var disChange = realPos.x - transform.localPosition.x;
                var offsetFromOldColumn = Math.Abs(dis - disChange);
                if (offsetFromOldColumn < 1.2)
                {
                    tempPos = new BlockPos() { column = this.Pos.column, row = value.row };
                }
            }
            // The stored cell changes only after UpdateBlockDicKey accepts it; on refusal Pos
            // keeps the old cell and the flag makes LateUpdate try again next frame.
            if (!isNotUpdateDic)
            {
                if (_gameController.UpdateBlockDicKey(this, tempPos))
                {
                    _blockData.pos = tempPos;
                    updateDicSucess = true;
                }
                else
                {
                    updateDicSucess = false;
                }
            }
        }
        get
        {
            return _blockData.pos;
        }
    }

    public void StopBlock()
    {//----停止方块
        // Velocity is only cleared on non-static bodies; then the block snaps to the position of
        // its stored cell.
        if (GetComponent<Rigidbody2D>().bodyType != RigidbodyType2D.Static)
        {
            GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        }
        transform.localPosition = GameController.getBlockRealPosByPos(Pos.column,Pos.row);
    }
    
    /*-----------first------------*/
    public BlockType Type//----设置方块类型并改变颜色
    {
        set
        {
            BlockType oldType = _blockData.type;
            _blockData.type = value;
            if(oldType == BlockType.empty)
            {
                // The ice setter draws nothing while the type is empty, so re-applying the stored
                // ice type here shows ice for a block that got its ice before its type.
                BlockIceType = BlockIceType;
            }
            ChangeColor();

            // Ice bubbles never carry ice; this clears any stored ice type and hides the ice
            // sprite.
            if (Helper.IsIceBubble(value))
            {
                this.BlockIceType = IceType.none;
            }
        }
        get
        {
            return _blockData.type;
        }
    }

    public BlockType bubbleCollectType = BlockType.empty; 

    public BlockData BlockData//----改变方块数据
    {
        set
        {
            // Routing through Type runs the colour, shadow and ice refresh for the incoming type.
            Type = value.type;
            _blockData = BlockData;
        }
        get
        {
            return _blockData;
        }
    }

    public void BoosterChangeAnim()
    {
        // Picks the boosterBombSpArr entry: 1 for rainbow, 2 for cross, 0 for any other booster
        // type.
        int index = 0;
        switch (boosterType)
        {
            case BoosterType.BoosterType_RainbowBomb:
                index = 1;
                break;
            case BoosterType.BoosterType_CrossBomb:
                index = 2;
                break;
        }

        Sprite finalSp = Helper.GD().boosterBombSpArr[index];

        // The animator stays off while the sprite shrinks to scale 0 over 0.5, swaps sprite and
        // grows back over 0.5; it is enabled again only after both steps.
        this.spAnimator.enabled = false;

        this._sprite.transform.DOScale(0, 0.5f).SetEase(Ease.InBack);

        // The delays run on GameData, so a block destroyed meanwhile is skipped.
        Helper.DW(0.5f, () => {
            if (this == null) return;
            this._sprite.GetComponent<SpriteRenderer>().sprite = finalSp;
            this._sprite.transform.DOScale(1, 0.5f).SetEase(Ease.OutBack);
            Helper.DW(0.5f, () => {
                if (this == null) return;
                this.spAnimator.enabled = true;
            });
        });

    }

    /*-----------backup------------*/
    public void ForceUpdateBlockPos()
    {
        // Takes the cell straight from the current localPosition and forces the controller key,
        // skipping the equality, touch-column and failure checks of the Pos setter.
        _blockData.pos = GameController.getBlockPosByRealPos(transform.localPosition.x, transform.localPosition.y);
        _gameController.ForceUpdateBlockDicKey(this, _blockData.pos);
    }

    /*-----------second------------*/
    public void DropDownAnim()//----下落动画
    {
        spAnimator.enabled = true;
        float delayTime = 0.5f;
        spAnimator.Play("DropDown", 0, 0);
        // Booster blocks also get ItemMove from a callback given to Helper.DW with 0.5.
        if (Type == BlockType.boosterBlock) {
            Helper.DW(delayTime, () => {
                ItemMoveAnim();
            });
        }
    }

    public void ItemMoveAnim()
    {
        // Unity's overloaded null check is true for a destroyed block, so a late callback does
        // nothing.
        if (this != null) {
            spAnimator.enabled = true;
            spAnimator.Play("ItemMove", 0, 0);
        }
    }
    
    public void CleanAnim()
    {
        spAnimator.enabled = true;
        // The clip starts at a random normalized time from 0 to 1, so blocks cleared together play
        // out of step.
        spAnimator.Play("AnimClean", 0, UnityEngine.Random.Range(0f, 1f));
    }

    /*-----------third------------*/
    public IceType BlockIceType//--------------block type
    {
        get
        {
            return _blockData.iceType;
        }
        set
        {
            // Ice bubble types take the else branch: ice is forced to none and the ice sprite
            // hidden.
            if (!Helper.IsIceBubble(Type))
            {
                if (spOutlineEffect != null)
                {
                    // BlockIceType still returns the previous ice type here, so the effect is
                    // handed back with the type and ice it was fetched for.
                    Helper.GD().SetBlockOutLineEffect(Type, BlockIceType, spOutlineEffect);
                    spOutlineEffect = null;
                }
                _blockData.iceType = value;
                if (_blockData.type != BlockType.empty)
                {
                    // Outline particles serve ice types that are set but are not block ice, except
                    // on booster blocks; a returned effect is parented to the sprite at its
                    // centre, drawn on the Block layer at order 1, the shadow is hidden and
                    // blinking is added.
                    if (!Helper.IsBlockIce(_blockData.iceType) && _blockData.iceType != IceType.none &&
                       Type != BlockType.boosterBlock)
                    {
                        spOutlineEffect = Helper.GD().GetBlockOutLineEffect(Type, BlockIceType);


                        if (spOutlineEffect != null)
                        {
                            var parRe = spOutlineEffect.GetComponent<ParticleSystemRenderer>();
                            parRe.sortingLayerName = "Block";
                            parRe.sortingOrder = 1;
                            spOutlineEffect.transform.parent = _sprite.transform;
                            spOutlineEffect.transform.localPosition = Vector2.zero;
                            _shadow.SetActive(false);
                            gameObject.AddComponent<BlockAnimalEyeCloseScript>();
                        } 
                    }
                    // Block ice shows the ice overlay: ice7 uses _iceSprites[5] shifted down 0.68
                    // units, other block ice uses _iceSprites[0]; any other ice hides it.
                    if (Helper.IsBlockIce(_blockData.iceType))//--------leve1 1
                    {
                        iceSprite.SetActive(true);
                        iceSprite.transform.localPosition = Vector2.zero;
                        if (_blockData.iceType == IceType.ice7)
                        {
                            iceSprite.GetComponent<SpriteRenderer>().sprite = Helper.GD()._iceSprites[5];
                            iceSprite.transform.localPosition = new Vector3(0, -0.68f, 0);
                        }
                        else
                        {
                            iceSprite.GetComponent<SpriteRenderer>().sprite = Helper.GD()._iceSprites[0];
                        }
                    }
                    else
                    {
                        iceSprite.SetActive(false);
                    }
                }
            }
            else
            {
                _blockData.iceType = IceType.none;
                iceSprite.SetActive(false);
            }
        }
    }
    void OnDisable()
    {

    }

    public void OnDestroy()
    {

    }

    IEnumerator ResetEffectCache(SpriteToParticles ps)
    {
        // Re-runs the particle component's Awake, then yields one frame.
        ps.Awake();
        yield return null;
    }

    /// <summary>
    /// Writes the type without the Type setter, so sprite, shadow and ice visuals stay as they are.
    /// </summary>
    public void SetBlockTypeWithoutChangeColor(BlockType type)
    {
        _blockData.type = type;
    }
    public BlockState _state = BlockState.Normal;
    public BlockState State
    {
        get
        {
            
            return _state;
        }
        set
        {
            // Normal makes the body Static and Falling makes it Kinematic; other states keep the
            // current body type.
            switch (value)
            {
                case BlockState.Normal:
                    GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
                    break;
                case BlockState.Falling:
                    GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
                    break;
                default:
                    break;
            }

            //-----balloon float anim---------------------
            if (_blockData.type == BlockType.balloon)
            {
                if(value == BlockState.BalloonFloat)
                {
                    Animator[] ans = angelWings.GetComponentsInChildren<Animator>();
                    foreach (var an in ans)
                    {
                        if (!an.enabled)
                        {
                            an.enabled = true;
                        }
                    }

                }
                else
                {
                    Animator[] ans = angelWings.GetComponentsInChildren<Animator>();
                    foreach (var an in ans)
                    {
                        if (an.enabled)
                        {
                            an.enabled = false;
                        }
                    }

                }
            }
            // The new value is stored only after the side effects above.
            _state = value;
        }
    }

    bool _isBeingControl = false;
    public bool IsBeingControl
    {
        set
        {
            _isBeingControl = value;
            // A booster block that becomes controlled has its animation stopped and its sprite
            // recentred.
            if(_isBeingControl && Type == BlockType.boosterBlock)
            {
                this.StopAnim();
            }
        }
        get
        {
            return _isBeingControl;
        }
    }

    // Use this for initialization
    void Awake()
    {
        // Fetched in Awake, before Start and the first LateUpdate, whose Pos write needs the
        // controller.
        _gameController = GameData.Instance.GameController;
    }

    void Start()
    {
        // The text child draws on the UI sorting layer and starts hidden.
        this.text.GetComponent<Renderer>().sortingLayerName = "UI";
        oldLocalPosition = transform.localPosition;
        // spAnimator is only assigned here, so the animation methods need Start to have run.
        spAnimator = _sprite.GetComponent<Animator>();
        text.gameObject.SetActive(false);
    }

    /*-----------first------------*/
    public void ChangeColor()
    {
        Sprite newSp = null;

        // Types for which isAnimal, IsIceBubble or IsClound hold, plus balloon2, emptyBubble and
        // emptyIce, take _blockSprites at the type's integer value; balloon gets the wingless
        // angel sprite and a wings instance under the sprite; other types keep their sprite.
        bool need = (Helper.GC().isAnimal(Type) || Helper.IsIceBubble(Type) || Helper.IsClound(Type) || Type == BlockType.balloon2 || Type == BlockType.emptyBubble || Type == BlockType.emptyIce);

        if (need)
        {
            newSp = GameData.Instance._blockSprites[(int)Type];
            _sprite.GetComponent<SpriteRenderer>().sprite = newSp;
        }else
        {
            if (Type == BlockType.balloon)
            { //------if it is ball -----------
                _sprite.GetComponent<SpriteRenderer>().sprite = Helper.GD().angelWithoutWingSp;
                angelWings = Instantiate(Helper.GD().angelWingsPrefabs, _sprite.transform);
            }
        }

        // Example: with 6 shadow sprites, type values 0 to 5 get a shadow and 6 or more hide it.
        if (Helper.GD()._blockShadowSprite.Length > (int)Type)
        {
            Sprite newShadowSp = Helper.GD()._blockShadowSprite[(int)Type];
            _shadow.GetComponent<SpriteRenderer>().sprite = newShadowSp;
        }
        else
        {
            _shadow.SetActive(false);
        }
    }

    /// <summary>
    /// Sets _state without the rigidbody or wing changes the State setter makes.
    /// </summary>
    public void forceSetState(BlockState state)
    {
        _state = state;
    }

    public void StopAnim()
    {
        // Without a sprite the state is logged and nothing is reset.
        if (_sprite == null )
        {
            Debug.Log(this.State);
            return;
        }
        _sprite.transform.localPosition = Vector2.zero;
        // Rebind returns the animator's bound properties to their defaults before it is disabled.
        spAnimator.Rebind();
        spAnimator.enabled = false;
    }

    void OnCollisionExit2D(Collision2D collision)
    {
        // Only the block recorded on landing clears the hold; this block then falls again at
        // velocity (0, GameData.GRAVITY).
        if (_isCollisionWithPlayer && _collsionWithPlayerHolder.Equals(collision.gameObject))
        {
            _isCollisionWithPlayer = false;
            _collsionWithPlayerHolder = null;
            this.State = BlockState.Falling;
            this.GetComponent<Rigidbody2D>().velocity = new Vector2(0, GameData.GRAVITY);
           

        }
    }

    public void SetAngelWingsSortingLayer(string name)
    {

    }
    void OnCollisionEnter2D(Collision2D collision)
    {
        BlockScript blo = collision.gameObject.GetComponent<BlockScript>();
        //mark self is falling, and block is not equal to player, and collision with block which is touched
        if (!_isCollisionWithPlayer && State == BlockState.Falling && collision.gameObject.tag == "Block" &&
           blo.State == BlockState.Touched)
        {
            // This block is on a higher row than the touched one; it stops, turns Static through
            // State and remembers that object.
            if (blo.Pos.row < Pos.row)//A在B上面
            {//--鱼扔下去触碰到player
                _isCollisionWithPlayer = true;
                GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                State = BlockState.Normal;
                _collsionWithPlayerHolder = collision.gameObject;
            }
        }
    }

    void Update()
    {
    }

    Vector3 velocityRec = Vector3.zero;

    /// <summary>
    /// Starts at (-200, -200), so the first LateUpdate writes Pos unless the block spawns exactly
    /// there.
    /// </summary>
    Vector3 preLocalPos = new Vector3(-200,-200);

    private void LateUpdate()
    {
        // Pos is recomputed when the block moved since the last frame or the last re-key failed.
        if (!preLocalPos.Equals(transform.localPosition) || !updateDicSucess)
        {
            preLocalPos = transform.localPosition;
            Pos = GameController.getBlockPosByRealPos(transform.localPosition.x, transform.localPosition.y);
        }
    }

    void FixedUpdate()
    {
        
    }
}
