/*
 * Gives the character's head bone a random sprite from GameManager.Main.CharacterTex.
 */
using System;
using UnityEngine;

public class CharacterGenerator : MonoBehaviour {

    public void GenerateCharacter ()
    {
        
        Transform head = transform.Find("bone_000/bone_001/head");

        Sprite [] sprites = GameManager.Main.CharacterTex;

        // The integer overload of Range excludes its upper bound, so id stays within the array's
        // indices.
        int id = UnityEngine.Random.Range(0, sprites.Length);
        print(id +";" + sprites.Length);
        head.GetComponent<SpriteRenderer>().sprite = sprites[id];

    }
}
