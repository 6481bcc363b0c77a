/*
 * Shows the end screen object when End is called, and does nothing else.
 */
using UnityEngine;

public class GameEnd : MonoBehaviour
{
    public GameObject EndScreen;

    public void End()
    {
        EndScreen.SetActive(true);
    }
}
