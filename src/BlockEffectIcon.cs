/*
 * Lists block effect kinds and shows an icon for one: setting Type stores the value and, for Star
 * or Cross, sets the sprite renderer to entry 0 or 1 of _blockIconSP.
 */
using UnityEngine;

public enum BlockEffect
{
    none,
    Star,
    Cross,
    Boom,
}

public class BlockEffectIcon : MonoBehaviour {

    public Sprite[] _blockIconSP;

    private BlockEffect _type;

    public BlockEffect Type
    {
        set
        {
            _type = value;
            Sprite newSp = null;
            switch (_type)
            {
                case BlockEffect.Star:
                    newSp = _blockIconSP[0];
                    break;
                case BlockEffect.Cross:
                    newSp = _blockIconSP[1];
                    break;
                default:
                    break;
            }
            // none and Boom leave newSp null, so the current sprite stays.
            if (newSp)
            {
                GetComponent<SpriteRenderer>().sprite = newSp;
            }
        }
        get
        {
            return _type;
        }
        

    }

	// Use this for initialization
	void Start () {
		
	}
}
