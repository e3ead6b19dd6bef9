/*
 * Shapes the look of one board tile from which of its eight neighbouring cells hold tiles, asked
 * of the game controller in Start, so Pos and IsNoneTile have to be set before Start runs. A
 * none-tile hides its own sprite, enables its collider and turns on corner pieces where two sides
 * and the diagonal between them are tiles. A normal tile picks angle, special or round sprites,
 * mirrored with negative scale or turned by 90 degrees, for its open sides. The checks run bottom,
 * top, left, right, so a later one overwrites an earlier sprite choice.
 */
using UnityEngine;

public class BlockTile : MonoBehaviour {

    public GameObject bottomRightAddAngle;
    public GameObject bottomLeftAddAngle;
    public GameObject topLeftAddAngle;
    public GameObject topRightAddAngle;

    public GameObject tileSp;

    public Sprite tileAngelSp;
    public Sprite tileAngelSpecialSp;
    public Sprite tileAngelRoundSp;

    private BlockPos _pos;
    public BlockPos Pos
    {
        set
        {
            _pos = value;
        }
        get
        {
            return _pos;
        }
    }


    GameController _gameController;
    private bool _isNoneTile;
    /// <summary>
    /// Setting true hides the tile sprite and enables the BoxCollider2D; setting false only stores
    /// the flag.
    /// </summary>
    public bool IsNoneTile
    {
        set
        {
            _isNoneTile = value;
            if (_isNoneTile)
            {
                tileSp.SetActive(false);
                GetComponent<BoxCollider2D>().enabled = true;
            }
        }
        get
        {
            return _isNoneTile;
        }
    }
	// Use this for initialization
	void Start () {

        //上下左右
        bool isUp = _gameController.IsTileHadAt(_pos.column, _pos.row + 1);
        bool isUpLeft = _gameController.IsTileHadAt(_pos.column - 1, _pos.row + 1);
        bool isUpRight = _gameController.IsTileHadAt(_pos.column + 1, _pos.row + 1);
        bool isRight = _gameController.IsTileHadAt(_pos.column + 1, _pos.row);
        bool isDown = _gameController.IsTileHadAt(_pos.column, _pos.row - 1);
        bool isDownLeft = _gameController.IsTileHadAt(_pos.column - 1, _pos.row - 1);
        bool isDownRight = _gameController.IsTileHadAt(_pos.column + 1, _pos.row - 1);
        bool isLeft = _gameController.IsTileHadAt(_pos.column - 1, _pos.row);

        // Example: tiles above, to the right and above-right turn on topRightAddAngle; without the
        // diagonal that corner stays off.
        if (_isNoneTile)
        {
            if (isUp)
            {
                if (isRight && isUpRight)
                {
                    topRightAddAngle.SetActive(true);
                }
                if (isLeft && isUpLeft)
                {
                    topLeftAddAngle.SetActive(true);
                }
            }

            if (isDown)
            {
                if (isRight && isDownRight)
                {
                    bottomRightAddAngle.SetActive(true);
                }
                if (isLeft && isDownLeft)
                {
                    bottomLeftAddAngle.SetActive(true);
                }
            }
        }
        else
        {


            //下
            if (!isDown)
            {
                //左右
                bool isAngelLeft = false;
                bool isAngelRight = false;
                //左
                if (!isLeft)
                {
                    isAngelLeft = true;
                }
                //右
                if (!isRight)
                {
                    isAngelRight = true;
                }
                // Open below: both sides open too gives the special sprite, one open side gives
                // the angle sprite, mirrored on x when the open side is the right.
                if (isAngelLeft && isAngelRight)
                {
                    tileSp.GetComponent<SpriteRenderer>().sprite = tileAngelSpecialSp;
                }
                else if (isAngelLeft || isAngelRight)
                {
                    tileSp.GetComponent<SpriteRenderer>().sprite = tileAngelSp;
                    if (isAngelRight)
                    {
                        tileSp.transform.localScale = new Vector2(-1, 1);
                    }
                }
            }
            //上
            if (!isUp)
            {
                //左右
                bool isAngelLeft = false;
                bool isAngelRight = false;
                //左
                if (!isLeft)
                {
                    isAngelLeft = true;
                }
                //右
                if (!isRight)
                {
                    isAngelRight = true;
                }
                // Open above repeats the choice flipped on y: special at (1, -1), angle at (1, -1)
                // for an open left and (-1, -1) for an open right.
                if (isAngelLeft && isAngelRight)
                {
                    tileSp.GetComponent<SpriteRenderer>().sprite = tileAngelSpecialSp;
                    tileSp.transform.localScale = new Vector2(1, -1);
                }
                else if (isAngelLeft || isAngelRight)
                {
                    tileSp.GetComponent<SpriteRenderer>().sprite = tileAngelSp;
                    if (isAngelLeft)
                    {
                        tileSp.transform.localScale = new Vector2(1, -1);
                    }
                    else
                    {
                        tileSp.transform.localScale = new Vector2(-1, -1);
                    }
                }
            }
            //左
            if(!isLeft)
            {
                bool isAngelDown = false;
                bool isAngelUp = false;
                if(!isDown)
                {
                    isAngelDown = true;
                }
                if(!isUp)
                {
                    isAngelUp = true;
                }
                // Example: no tile left, up or down but one to the right: the bottom check sets
                // the angle sprite, the top check flips it, and here the special sprite at scale
                // (1, 1) rotated -90 replaces both.
                if(isAngelDown && isAngelUp)
                {
                    tileSp.GetComponent<SpriteRenderer>().sprite = tileAngelSpecialSp;
                    tileSp.transform.localScale = new Vector2(1, 1);
                    tileSp.transform.rotation = Quaternion.Euler(0, 0, -90);
                }
                
            }
            //右
            if(!isRight)
            {
                bool isAngelDown = false;
                bool isAngelUp = false;
                if (!isDown)
                {
                    isAngelDown = true;
                }
                if (!isUp)
                {
                    isAngelUp = true;
                }
                // Mirrors the left-side case, with a rotation of 90 instead of -90.
                if (isAngelDown && isAngelUp)
                {
                    tileSp.GetComponent<SpriteRenderer>().sprite = tileAngelSpecialSp;
                    tileSp.transform.localScale = new Vector2(1, 1);
                    tileSp.transform.rotation = Quaternion.Euler(0, 0, 90);
                }
            }

            // An isolated tile ends with the round sprite, keeping the 90 rotation and (1, 1)
            // scale left by the right-side check.
            if(!isRight && !isLeft && !isUp && !isDown)
            {
                tileSp.GetComponent<SpriteRenderer>().sprite = tileAngelRoundSp;
            }
        }
	}

    void Awake()
    {
        // The controller is fetched in Awake because Start queries it.
        _gameController = GameData.Instance.GameController;
    }
	// Update is called once per frame
	void Update () {
		
	}
}
