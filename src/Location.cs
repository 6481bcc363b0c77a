/*
 * Models a placeable map object that moves through states: Pending until StartBuild, Building,
 * then Done, Interacting while a pirate uses it, then Done again. Callers pair StartBuild with
 * BuildComplete and StartInteract with InteractComplete. Completion pays resources into the shared
 * ItemManager and plays pirate animations. Once built, optional timed stages swap the visible
 * model, and the latest stage shown decides what an interaction yields. With a use limit, the last
 * use retags the node as water and destroys the object.
 */
using Assets;
using Assets.Script;
using UnityEngine;

public class Location : MonoBehaviour
{
    public GameObject Render;
    /// <summary>
    /// Graph node this object occupies; set by Map.AddLand/AddLocation or by Main when it places a
    /// copy.
    /// </summary>
    public int NodeId;
    public bool On;
    public LocationState State;
    public Pirate InteractingPirate;
    public Resource BuildRes;
    public Resource GainRes;
    public float BuildTime = 3;
    public float InteractingTime = 3;
    /// <summary>
    /// Uses left, counted down only while InteractLimit is true. For example, 3 allows three
    /// completed interactions before removal.
    /// </summary>
    public int InteractCount = 3;
    public bool InteractLimit = true;
    public bool AutoContinueInteract = true;
    public LocationType LocationType = LocationType.Default;
    /// <summary>
    /// Parallel arrays indexed by stage: the wait before showing stage i, its model, and what an
    /// interaction pays once stage i is the latest shown.
    /// </summary>
    public float[] StageTime;
    public GameObject[] StageObject;
    public Resource[] StageGainRes;
    /// <summary>
    /// Number of stages shown so far.
    /// </summary>
    private int CurStage = 0;

    /// <summary>
    /// Placement marker that follows this object each frame; destroyed and cleared when building
    /// completes.
    /// </summary>
    public GameObject BuildingEffect;



    public void PreviewShow()
    {
        gameObject.SetActive(true);
        if(BuildingEffect != null)
        {
            BuildingEffect.transform.position = transform.position;
            BuildingEffect.SetActive(true);
        }
    }

    public void PreviewHide()
    {
        gameObject.SetActive(false);
        if(BuildingEffect != null)
        {
            BuildingEffect.SetActive(false);
        }
    }
    private void Start()
    {
        // Main registers the copies it places itself, and those start Pending. Only objects
        // already Done at start are registered here.
        if (State != LocationState.Done)
        {
            State = LocationState.Pending;
        }
        else
        {
            GameManager.BuildingManager.AddBuilding(this);
        }
        On = false;
        InteractingPirate = null;
        CurStage = 0;
    }

    private void Update()
    {
        if (BuildingEffect != null)
        {
            BuildingEffect.transform.position = transform.position;
        }
    }

    /// <summary>
    /// Tags this node as Building in the graph.
    /// </summary>
    public void StartBuild(Pirate unit)
    {
        State = LocationState.Building;
        InteractingPirate = unit;
        Log.Debug("Nodeid = {0}",NodeId);
        GameManager.Main.map.Graph.SetNodeTag(NodeId, (int)Tag.Building);
    }

    public void BuildComplete()
    {
        State = LocationState.Done;
        if (BuildingEffect != null)
        {
            // The effect is removed at once and the reference cleared, so Update and PreviewHide
            // skip it from now on.
            DestroyImmediate(BuildingEffect,true);
            BuildingEffect = null;
        }

        if (StageTime.Length > 0)
        {
            StartCoroutine(Grow());
        }

        // A completed object on the Land layer triggers MapGenerator.ReGenerate.
        if(gameObject.layer == LayerMask.NameToLayer("Land"))
        {
            MapGenerator.ReGenerate();
        }

        // For a fishing rod, every Land-layer object whose position maps to this node is
        // destroyed.
        if (gameObject.name.Contains("FishingRod"))
        {
            foreach (GameObject obj in FindObjectsOfType(typeof(GameObject)))
            {
                if(obj.layer == LayerMask.NameToLayer("Land"))
                {
                    if(GameManager.Main.map.Graph.Vector3ToNodeId(obj.transform.position) == NodeId)
                    {
                        DestroyImmediate(obj, true);
                    }
                }
            }
        }

    }

    /// <summary>
    /// Worked example with StageTime {5, 10}. After 5 s, stage 0 shows and CurStage becomes 1.
    /// After 10 more seconds, stage 0 hides, stage 1 shows, CurStage becomes 2, and the loop ends.
    /// </summary>
    System.Collections.IEnumerator Grow()
    {
        while (CurStage < StageTime.Length)
        {
            yield return new WaitForSeconds(StageTime[CurStage]);

            if(CurStage > 0)
            {
                StageObject[CurStage-1].SetActive(false);
            }
            StageObject[CurStage].SetActive(true);
            CurStage++;
            Log.Debug("Staget" + CurStage);
        }
    }


    public void StartInteract(Pirate unit)
    {
        State = LocationState.Interacting;
        InteractingPirate = unit;
        gameObject.GetComponentInChildren<Animator>().SetBool("IsActive", true);
    }

    /// <summary>
    /// Pays out first, while InteractingPirate is still set, because RetrieveRes uses it. It then
    /// counts down the use limit.
    /// </summary>
    public void InteractComplete()
    {
        State = LocationState.Done;
        RetrieveRes();

        if (InteractLimit)
        {
            InteractCount--;
            // On the last use, the node reverts to Water and the method returns before touching
            // the animator or the table logic.
            if (InteractCount == 0)
            {
                GameManager.Main.map.Graph.SetNodeTag(GameManager.Main.map.Graph.Vector3ToNodeId(gameObject.transform.position), (int)Tag.Water);
                Log.Debug("destroy");
                Destroy(gameObject);
                return;
            }
        }
        gameObject.GetComponentInChildren<Animator>().SetBool("IsActive", false);

        // A table feeds the pirate one orange if any exist, otherwise one fish, healing by Main's
        // recover value. For example, with 0 oranges and 2 fish, fish drops to 1 and Hp gains
        // FishRecoverValue.
        if (gameObject.name.Contains("Table"))
        {
            if (GameManager.ItemManager.OrangeCount > 0)
            {
                GameManager.ItemManager.OrangeCount--;
                InteractingPirate.Hp += GameManager.Main.OrangeRecoverValue;
                InteractingPirate.PlayOrange(-1);
            }
            else if (GameManager.ItemManager.FishCount > 0)
            {
                GameManager.ItemManager.FishCount--;
                InteractingPirate.Hp += GameManager.Main.FishRecoverValue;
                InteractingPirate.PlayFish(-1);
            }
        }
        InteractingPirate = null;
        Debug.Log("Location.InteractComplete");
    }

    void RetrieveRes()
    {
        // Worked example with three stages and CurStage 2: the payout is StageGainRes[1].
        Resource gainRes = GainRes;
        if (StageTime.Length > 0 && CurStage > 0)
        {
            // CurStage-1 is the last stage shown; before Grow shows the first, GainRes is paid.
            gainRes = StageGainRes[CurStage-1];
        }

        // These writes go through ItemManager's properties, so the fish setter's one-time spawn
        // can fire here.
        GameManager.ItemManager.FishCount += gainRes.Fish;
        GameManager.ItemManager.OrangeCount += gainRes.Orange;
        GameManager.ItemManager.WoodCount += gainRes.Wood;
        InteractingPirate.PlayFish(gainRes.Fish);
        InteractingPirate.PlayOrange(gainRes.Orange);
        InteractingPirate.PlayWood(gainRes.Wood);
        InteractingPirate.Hunger += gainRes.Hunger;
        InteractingPirate.Hp += gainRes.Hp;
    }


    public void StopInteracting()
    {
        // Interrupted building returns to Pending so it can be started again; any other state
        // becomes Done.
        State = State == LocationState.Building ? LocationState.Pending : LocationState.Done;
        // The animator may be absent here, so it is checked before use.
        if(gameObject.GetComponentInChildren<Animator>() != null)
        {
            gameObject.GetComponentInChildren<Animator>().SetBool("IsActive", false);
        }

        if(InteractingPirate != null)
        {
            InteractingPirate.StopInteract();
            InteractingPirate = null;
        }
    }

}
