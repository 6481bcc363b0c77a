using UnityEngine;

/// <summary>
/// A build menu entry; Refresh shows or hides its highlight.
/// </summary>
public class BuildingSelectEffect : MonoBehaviour
{
    public GameObject Highlight;

    public void Refresh(bool selected)
    {
        Highlight.SetActive(selected);
    }
}
