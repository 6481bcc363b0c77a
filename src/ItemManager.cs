/*
 * Keeps the player's fish, orange and wood totals. Gain and Consume add or subtract all three
 * amounts of a Resource. TryConsume only checks affordability and changes nothing.
 */
using UnityEngine;
public class ItemManager
{
    public ItemManager()
    {
        FishCount = 0;
        OrangeCount = 0;
        WoodCount = 0;
    }
    private int fishCount;
    public bool HasBaby = false;
    public int FishCount
    {
        get
        {
            return fishCount;
        }
        set
        {
            fishCount = value;
            // Any write that leaves fish at five or more spawns the "baby" prefab, but only once.
            // This includes a decrement from 6 to 5.
            if(fishCount>=5&&HasBaby==false)
            {
                Object.Instantiate(Resources.Load<GameObject>("baby"));
                HasBaby = true;
            }
        }
    }

    public int OrangeCount { get; set; }
    public int WoodCount { get; set; }

    public void Gain(Resource res)
    {
        FishCount += res.Fish;
        OrangeCount +=  res.Orange;
        WoodCount += res.Wood;
    }

    public void Consume(Resource res)
    {
        FishCount -= res.Fish;
        OrangeCount -= res.Orange;
        WoodCount -= res.Wood;
    }

    public bool TryConsume(Resource res)
    {
        // True only when every total covers its cost. For example, 3 fish against a cost of 3
        // passes, and 2 fails.
        return !(FishCount < res.Fish || OrangeCount < res.Orange || WoodCount < res.Wood);
    }


}
