/*
 * Central scene controller. On Awake it registers itself in GameManager, generates the map and
 * hands its graph to the debug view. Each frame it advances a day/night timer that toggles the
 * Weather component. It also handles mouse input, unless the pointer is over UI. In None mode,
 * hovering a Location sets a cursor hinting at its yield, and a left release either queues a
 * finished one for use or stops its interaction. ClickButton spawns a preview of the chosen prefab
 * and enters Building mode if it is affordable. In that mode the preview snaps to graph nodes on
 * valid ground, a left release places and pays for a real copy, and a right release cancels.
 */
using Assets;
using Assets.Script;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Main : MonoBehaviour
{
    public OperationMode OperationMode;
    /// <summary>
    /// Preview object for Building mode. ClickButton creates it; it is destroyed on cancel or when
    /// another copy can no longer be afforded.
    /// </summary>
    public GameObject BuildingBuilding;
    public Map map;
    /// <summary>
    /// NormalCursor is the idle cursor and NormalCursor2 the pressed one; HandleInput swaps between
    /// them.
    /// </summary>
    public Texture2D NormalCursor;
    public Texture2D NormalCursor2;
    public Texture2D WoodCursor;
    public Texture2D FishCursor;
    public Texture2D OrangeCursor;
    public GameObject NeedWood;
    public Canvas Canvas;
    public Texture2D CurrentCursor;
    /// <summary>
    /// Heal amounts that Location applies when a table feeds a pirate.
    /// </summary>
    public float OrangeRecoverValue = 10;
    public float FishRecoverValue = 30;
    /// <summary>
    /// Menu entries. Each is refreshed with false on a mode change, and ClickButton then sets one
    /// entry true for the chosen item.
    /// </summary>
    public BuildingSelectEffect[] menu;
    public Sprite[]  CharacterTex;
    /// <summary>
    /// Resources path of the chosen prefab, loaded again to place each real copy.
    /// </summary>
    string buildingRes;
    public GraphicRaycaster GraphicRaycaster;
    public EventSystem EventSystem;
    public int DieCount = 0;
    public bool IsNight = false;
    /// <summary>
    /// Length of each day or night phase in seconds, with its running timer.
    /// </summary>
    public float dayTimeLength = 12;
    public float dayTImer = 0;
    Coroutine thunderCoroutine;

    private void Awake()
    {
        // Set in Awake so that Locations reading GameManager.Main.map in their Start or later find
        // the map already built.
        GameManager.Main = this;
        map = MapGenerator.Generate();
        map.DebugShow();
        SetCursor(NormalCursor);
    }

    private void Start()
    {
        CharacterTex = Resources.LoadAll<Sprite>("CharacterHeadTexture/");
    }
    private void Update() 
    {   
        HandleInput();
        dayTImer += Time.deltaTime;

        // With dayTimeLength 12, night starts after 12 s and day after 24 s. The reset drops any
        // overshoot.
        if (dayTImer>=dayTimeLength)
        {
            ChangeDay();
            dayTImer = 0;      
        }
    }

    private void ChangeDay()
    {
        IsNight = !IsNight;
        if (IsNight)
        {
            gameObject.GetComponent<Weather>().Night();
        }
        else
        {
            gameObject.GetComponent<Weather>().Day();
        }
    }
    /// <summary>
    /// Calls Cursor.SetCursor only on a change. CurrentCursor also serves HandleInput as a record
    /// of which cursor is showing.
    /// </summary>
    public void SetCursor(Texture2D cursor)
    {
        if (CurrentCursor != cursor)
        {
            CurrentCursor = cursor;
            Cursor.SetCursor(CurrentCursor, Vector2.zero, CursorMode.Auto);
        }
    }
    private void HandleInput()
    {
        // While the pointer is over UI, world clicks and hovers are ignored.
        if (CheckGuiRaycastObjects())
        {
            return;
        }
        RaycastHit hit = new RaycastHit();
        bool isMouseDown = false;
        // The pressed look applies only while a normal cursor shows. isMouseDown keeps the pressed
        // cursor from being reset below.
        if (Input.GetMouseButton(0) && (CurrentCursor == NormalCursor || CurrentCursor == NormalCursor2))
        {
            isMouseDown = true;
            SetCursor(NormalCursor2);
        }
        else if (Input.GetMouseButtonUp(0))
        {
            if (CurrentCursor == NormalCursor2)
            {
                SetCursor(NormalCursor);
            }
        }
        switch (OperationMode)
        {
            case OperationMode.None:
                if (!InputManager.GetMouseRaycastHit("Building", out hit))
                {
                    if (!isMouseDown)
                    {
                        SetCursor(NormalCursor);
                    }

                    return;
                }
                Location location = hit.transform.gameObject.GetComponent<Location>();

                if (location == null)
                {
                    if (!isMouseDown)
                    {
                        SetCursor(NormalCursor);
                    }
                    return;
                }
                

                // On a left release, a Done location becomes WaitForInteracting, and an
                // Interacting one is stopped.
                if (Input.GetMouseButtonUp(0))
                {
                    Log.Debug($"Click a building, building state = {location.State}");
                    if (location.State == LocationState.Done)
                    {
                        location.State = LocationState.WaitForInteracting;
                    }
                    else if (location.State == LocationState.Interacting)
                    {
                        location.StopInteracting();
                    }
                }
                else
                {
                    // On hover, a Table shows the orange cursor if oranges exist, otherwise the
                    // fish cursor if fish exist, otherwise it leaves the cursor unchanged.
                    switch (location.LocationType)
                    {
                        case LocationType.Table:
                            if (GameManager.ItemManager.OrangeCount > 0)
                            {
                                SetCursor(OrangeCursor);
                            }
                            else if (GameManager.ItemManager.FishCount > 0)
                            {
                                SetCursor(FishCursor);
                            }

                            break;
                        case LocationType.FishingRod:
                            SetCursor(FishCursor);
                            break;
                        case LocationType.Tree:
                            SetCursor(WoodCursor);
                            break;
                    }
                }

                break;
            case OperationMode.Building:
                // A right release cancels placement: it clears the menu and destroys the preview
                // and its effect.
                if (Input.GetMouseButtonUp(1))
                {
                    OperationMode = OperationMode.None;
                    foreach (BuildingSelectEffect entry in menu)
                    {
                        entry.Refresh(false);
                    }
                    Destroy(BuildingBuilding.GetComponent<Location>().BuildingEffect);
                    Destroy(BuildingBuilding);
                    return;
                }

                if (BuildingBuilding.layer == LayerMask.NameToLayer("Building")) //如果是building,那么选中的地方必须是Land
                {
                    if (!InputManager.GetMouseRaycastHit("Land", out hit))
                    {
                        BuildingBuilding.GetComponent<Location>().PreviewHide();
                        return;
                    }
                    else if(InputManager.GetMouseRaycastHit("Building", out RaycastHit buildingHit))
                    {
                        if(buildingHit.transform.gameObject != BuildingBuilding)
                        {
                            BuildingBuilding.GetComponent<Location>().PreviewHide();
                            return;
                        }

                    }
                }
                if(BuildingBuilding.layer == LayerMask.NameToLayer("Land"))//如果是land,那么选中的地方必须是水。
                {
                    if (InputManager.GetMouseRaycastHit("Land", out hit))
                    {
                        // The root is compared because the hit collider can belong to a child of
                        // the preview.
                        if(hit.transform.root.gameObject != BuildingBuilding)
                        {
                            BuildingBuilding.GetComponent<Location>().PreviewHide();
                            return;
                        }
                    }
                    if (!InputManager.GetMouseRaycastHit("WaterLand", out hit))
                    {
                        BuildingBuilding.GetComponent<Location>().PreviewHide();
                        return;
                    }
                    // The spot must be tagged Water, and HasNearNode must find a Water or Building
                    // node near it.
                    if (map.GetPosTag(hit.point) != Tag.Water)
                    {
                        BuildingBuilding.GetComponent<Location>().PreviewHide();
                        return;
                    }
                    if (map.Graph.HasNearNode((Graph.Node node)=> { return node.Tag == (int)Tag.Water|| node.Tag == (int)Tag.Building; },hit.point) ==false)
                    {
                        BuildingBuilding.GetComponent<Location>().PreviewHide();
                        return;
                    }
                }

                if (Input.GetMouseButtonUp(0))
                {
                    // An inactive preview means the last frame's checks hid it, so nothing is
                    // placed.
                    if (!BuildingBuilding.activeSelf)
                    {

                        return;
                    }
                    // The copy snaps to the node's position at a fixed height of 4.
                    int nodeId = map.Graph.Vector3ToNodeId(hit.point);
                    Vector3 pos = map.Graph.GetNodePos(nodeId);
                    GameObject objRes = Resources.Load<GameObject>(buildingRes);
                    GameObject obj = Instantiate(objRes);
                    Location lo = obj.GetComponent<Location>();
                    lo.NodeId = nodeId;
                    obj.transform.position = new Vector3(pos.x, 4, pos.z);
                    
                    // The copy gets its own marker, because the preview keeps its own effect.
                    lo.BuildingEffect = Instantiate(Resources.Load<GameObject>("BuildingPlanEffect"));
                    lo.BuildingEffect.transform.position = obj.transform.position;
                    GameManager.BuildingManager.AddBuilding(lo);

                    // Tagging the node Building makes the Water-tag check reject another land
                    // piece on the same node.
                    map.Graph.SetNodeTag(nodeId, (int)Tag.Building);

                    // Default-type objects are recorded as land pieces, all others as locations.
                    if (lo.LocationType == LocationType.Default)
                    {
                        map.AddLand(nodeId, lo);
                    }
                    else
                    {
                        map.AddLocation(nodeId, lo);
                    }

                    // Pays first, then checks whether one more copy is affordable; if not, it
                    // leaves Building mode. For example, with cost 2 wood: starting at 5 wood
                    // leaves 3, so it stays in Building mode; starting at 3 leaves 1, so it exits.
                    GameManager.ItemManager.Consume(lo.BuildRes);
                    if (!GameManager.ItemManager.TryConsume(lo.BuildRes))
                    {
                        OperationMode = OperationMode.None;
                        foreach (BuildingSelectEffect entry in menu)
                        {
                            entry.Refresh(false);
                        }
                        Destroy(BuildingBuilding.GetComponent<Location>().BuildingEffect);
                        Destroy(BuildingBuilding);
                    }
                }
                else
                {
                    // A point outside the graph hides the preview.
                    if (!map.Graph.IsInGraph(hit.point))
                    {
                        BuildingBuilding.GetComponent<Location>().PreviewHide();
                        return;
                    }
                    int nodeId = map.Graph.Vector3ToNodeId(hit.point);
                    Vector3 pos = map.Graph.GetNodePos(nodeId);
                    float distance = (hit.point - pos).magnitude;
                    // Diagnostic only: when the snapped node lies more than 1 unit from the hit,
                    // the grid cell is recomputed by shifting half a cell and flooring, then
                    // logged.
                    if (distance > 1)
                    {
                        Vector3 hitOffset = hit.point - map.Graph.InitialPos;
                        Vector3 offset = hitOffset + new Vector3(Graph.CellX / 2, 0, Graph.CellZ / 2);
                        int x = Mathf.FloorToInt(offset.x / Graph.CellX);
                        int z = Mathf.FloorToInt(offset.z / Graph.CellZ);
                        Log.Error($"InitialPos:{map.Graph.InitialPos} {nodeId} hit:{hit.point} pos:{pos} {hitOffset} {offset} {x} {z}");
                    }
                    // The preview snaps to the node and shows its marker.
                    BuildingBuilding.transform.position = pos;
                    BuildingBuilding.GetComponent<Location>().PreviewShow();
                }
                break;
        }
    }

    /// <summary>
    /// Raycasts the UI at the mouse position; any result counts as the pointer being over UI.
    /// </summary>
    private bool CheckGuiRaycastObjects()
    {
        PointerEventData eventData = new PointerEventData(EventSystem);
        eventData.pressPosition = Input.mousePosition;
        eventData.position = Input.mousePosition;

        List<RaycastResult> list = new List<RaycastResult>();
        GraphicRaycaster.Raycast(eventData, list);
        return list.Count > 0;
    }


    /// <summary>
    /// Index 0 to 4 selects the Tree, FishingRod, Table, Bed or Raft prefab. Any other index leaves
    /// the path empty.
    /// </summary>
    public void ClickButton(int index)
    {
        string path = string.Empty;

        switch (index)
        {
            case 0:
                path="Tree";
                break;
            case 1:
                path="FishingRod";
                break;
            case 2:
                path="Table";
                break;
            case 3:
                path="Bed";
                break;
            case 4:
                path="Raft";
                break;
        }

        // A preview left from an earlier choice goes with its effect.
        if (OperationMode == OperationMode.Building)
        {
            Destroy(BuildingBuilding.GetComponent<Location>().BuildingEffect);
            Destroy(BuildingBuilding);
        }
        BuildingBuilding = Instantiate(Resources.Load<GameObject>(path));
        BuildingBuilding.GetComponentInChildren<Location>().BuildingEffect = Instantiate(Resources.Load<GameObject>("BuildingPlanEffect"));
        // The marker stays hidden until PreviewShow finds a valid spot.
        BuildingBuilding.GetComponentInChildren<Location>().BuildingEffect.SetActive(false);
        buildingRes = path;
        Location locationTemp = BuildingBuilding.GetComponent<Location>();
        // If affordable, it enters Building mode with the preview hidden. Otherwise it shows the
        // NeedWood popup at the mouse and discards the preview.
        if (locationTemp != null && GameManager.ItemManager.TryConsume(locationTemp.BuildRes))
        {
            OperationMode = OperationMode.Building;

            BuildingBuilding.SetActive(false);
            foreach (BuildingSelectEffect entry in menu)
            {
                entry.Refresh(false);
            }

            // Highlights one entry per choice: 0→1, 1→3, 2→2, 4→0; index 3 highlights none.
            switch (index)
            {
                case 0:
                    menu[1].Refresh(true);
                    break;
                case 1:
                    menu[3].Refresh(true);
                    break;
                case 2:
                    menu[2].Refresh(true);
                    break;
                case 3:
                   
                    break;
                case 4:
                    menu[0].Refresh(true);
                    break;

            }
        }
        else
        {
            var needWood = Instantiate(NeedWood);
            needWood.transform.SetParent(Canvas.transform);
            needWood.transform.position = Input.mousePosition;
            needWood.SetActive(true);
            // The popup's removal is handed to Utils.DelayDo with argument 1.
            StartCoroutine(Utils.DelayDo(() =>
            {
                Destroy(needWood);
            }, 1));

            OperationMode = OperationMode.None;
            Destroy(BuildingBuilding.GetComponent<Location>().BuildingEffect);
            Destroy(BuildingBuilding);
        }

    }
}
