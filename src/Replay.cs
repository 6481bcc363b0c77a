/*
 * Reloads the scene test2 and zeroes the static item counters and baby flag, restarting game
 * state.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Replay : MonoBehaviour
{

	public void Re()
	{
		SceneManager.LoadScene("test2");
		GameManager.ItemManager.FishCount = 0;
		GameManager.ItemManager.OrangeCount = 0;
		GameManager.ItemManager.WoodCount = 0;
		GameManager.ItemManager.HasBaby = false;
	}
}
