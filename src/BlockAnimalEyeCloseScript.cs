/*
 * Makes an animal block blink by swapping its sprite child between the normal sprite and a
 * closed-eye sprite, both picked by the block type's integer value. Start begins the cycle after 2
 * seconds only when the closed-eye array has an entry for that type. Each BlinkEye call
 * reschedules itself, while callbacks given to Helper.DW put the open eyes back.
 */
using UnityEngine;

public class BlockAnimalEyeCloseScript : MonoBehaviour {

    Sprite animalNormalSp;
    Sprite animalCloseEyeSp;

    BlockScript block;
    void Start () {
        block = gameObject.GetComponent<BlockScript>();

        animalNormalSp = Helper.GD()._blockSprites[(int)block.Type];
        // Example: with 4 closed-eye sprites, type values 0 to 3 blink and higher values never
        // start.
        if (Helper.GD()._blockEyeCloseSprites.Length > (int)block.Type) {

            animalCloseEyeSp = Helper.GD()._blockEyeCloseSprites[(int)block.Type];
            Invoke("BlinkEye",2);
        } 
    }
	
    void BlinkEye()
    {
        // Once the block is destroyed the cycle ends, because the next Invoke is only issued
        // inside this check.
        if (block != null) {
            block._sprite.GetComponent<SpriteRenderer>().sprite = animalCloseEyeSp;
            Helper.DW(0.2f,()=> {
                if (block != null)
                {
                    block._sprite.GetComponent<SpriteRenderer>().sprite = animalNormalSp;

                }
            });

            // Random.Range on ints excludes the upper bound, so this is 0 or 1 and a second blink
            // follows half the time.
            bool b = Random.Range(0, 2) == 0 ? false : true;

            if (b) {
                Helper.DW(0.4f, () => {
                    if (block != null)
                    {
                        block._sprite.GetComponent<SpriteRenderer>().sprite = animalCloseEyeSp;
                        Helper.DW(0.2f, () => {
                            if (block != null)
                            {
                                block._sprite.GetComponent<SpriteRenderer>().sprite = animalNormalSp;

                            }
                        });
                    }
                });
            }

            float time = Random.Range(2f, 5f);

            Invoke("BlinkEye", time);
        }
    }

	void Update () {
		
	}
}
