/*
 * Each frame, copies the fish, orange and wood totals from the shared ItemManager into its public
 * fields. It then shows each one in its own UI Text as ':' followed by the number.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemCount: MonoBehaviour
{
    public Text fish;
    public Text orange;
    public Text wood;

    public int fishCount;
    public int orangeCount;
    public int woodCount;

    private void Update()
    {
        fishCount = GameManager.ItemManager.FishCount;
        orangeCount = GameManager.ItemManager.OrangeCount;
        woodCount = GameManager.ItemManager.WoodCount;

        fish.text = ":"+fishCount;
        orange.text = ":"+orangeCount;
        wood.text = ":" + woodCount;
    }
}
