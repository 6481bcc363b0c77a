/*
 * Drives one pirate character: a timed think loop picks a task, coroutines walk it there and carry
 * it out, and Update runs health, the bars and death. Think runs every half second but chooses
 * work only while currentGoal is None; the build and interact coroutines set Build or Interact
 * first, so those cases do nothing until the task ends. Each task claims its Location by changing
 * its state before walking, which keeps other pirates' searches for Pending or WaitForInteracting
 * buildings from picking it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Script
{
	public class Pirate : MonoBehaviour
	{
		public float MoveSpeed = 2f;
		public int HpMax = 100;
		public int HungerMax = 100;
		public float HpDropSpeed = 40f;
		public float HungerDropSpeed = 10f;
		public float EatHungerValue = 30f;
		public float PlayAnimTime = 1.5f;
		public Transform hpBar;
		public Transform HungerBar;

		public GameObject[] heart;

		private Coroutine idleCoroutine;
		private Coroutine moveCoroutine;
		private Coroutine buildCoroutine;
		private Coroutine interactCoroutine;

		private bool isMoving;
		private GoalType currentGoal;
		
		public float Hp;
		public float Hunger;
		public GameObject WoodAnim;
		public GameObject OrangeAnim;
		public GameObject FishAnim;
		public bool Die;
		
		void Start ()
		{
			currentGoal = GoalType.None;
			Hp   = HpMax;
			Hunger = HungerMax;
			StartCoroutine(Think());
		}

		private void Update()
		{
			if (Die) return;
			// Hp drains every frame; with the defaults a full 100 Hp lasts 2.5 seconds at 40 per
			// second.
			Hp -= HpDropSpeed * Time.deltaTime;
			if(Hp < 0) Hp = 0;

			if (Hp <= 0)
			{
				var loc = GameManager.BuildingManager.GetBuilding(loc1 => loc1.InteractingPirate == this);
				if (loc != null)
				{
					loc.StopInteracting();
				}
				// Stopping all coroutines here also stops Think, so a dead pirate takes no new
				// task, and the Die flag keeps later Update calls out.
				StopAllCoroutines();
				Die = true;
				GetComponentInChildren<Animator>().SetTrigger("IsDead");
				// The object is destroyed two seconds after the death trigger; DieCount is
				// compared with exactly 2, so only the second death calls GameEnd.End.
				StartCoroutine(Utils.DelayDo(() =>
				{
					Destroy(gameObject);
					GameManager.Main.DieCount++;
					if (GameManager.Main.DieCount == 2)
					{
						GameManager.Main.gameObject.GetComponent<GameEnd>().End();
					}
				},2f));
				return;
			}
			
			hpBar.localScale = new Vector3(Hp / HpMax, 1f, 1f);
			HungerBar.localScale = new Vector3(Hunger / HungerMax, 1f, 1f);
			// Heart i stays visible while Hp is above 20*i: at Hp 45, hearts 0, 1 and 2 show and
			// heart 3 onward hide.
			for (var i = 0; i < heart.Length; i++)
			{
				var go = heart[i];
				go.SetActive(Hp > 20 * i);
			}
		}

		IEnumerator Think()
		{
			while (true)
			{
				switch (currentGoal)
				{
				case GoalType.None:
					// Objects whose name contains baby only wander; they never eat, work or build.
					if (gameObject.name.Contains("baby"))
					{
						if (idleCoroutine == null)
						{
							idleCoroutine = StartCoroutine(IdleCoroutine());
						}
						break;
					}

					Vector3 pos;
					Location location;
					// Eating depends on Hp rather than Hunger; with the defaults, a table is
					// looked for once Hp is 30 or below and there is a fish or an orange.
					if (Hp <= EatHungerValue)
					{
						if (GameManager.ItemManager.FishCount > 0 || GameManager.ItemManager.OrangeCount > 0)
						{
							if (GetTable(out location, out pos))
							{
								if (idleCoroutine != null)
								{
									StopCoroutine(idleCoroutine);
									idleCoroutine = null;
								}
								interactCoroutine = StartCoroutine(InteractCoroutine(location, pos));
								break;
							}
						}
					}

					// Buildings waiting for interaction take priority over pending construction,
					// and wandering is the fallback; a running wander is stopped before a real
					// task starts.
					if (GetWorkingBuilding(out location, out pos))
					{
						if (idleCoroutine != null)
						{
							StopCoroutine(idleCoroutine);
							idleCoroutine = null;
						}
						interactCoroutine = StartCoroutine(InteractCoroutine(location, pos));
					}
					else if (GetPendingBuilding(out location, out pos))
					{
						if (idleCoroutine != null)
						{
							StopCoroutine(idleCoroutine);
							idleCoroutine = null;
						}
						buildCoroutine = StartCoroutine(BuildCoroutine(location, pos));
					}
					else
					{
						if (idleCoroutine == null)
						{
							idleCoroutine = StartCoroutine(IdleCoroutine());
						}
					}
					break;
				case GoalType.Build:
					break;
				case GoalType.Interact:
					break;
				}
				yield return new WaitForSeconds(0.5f);
			}
		}


		IEnumerator MoveCoroutine(List<Vector3> path)
		{
			isMoving = true;
			// Starts at index 1 because path[0] is the pirate's own starting position.
			var pathIndex = 1;
			// The step length comes from the frame in which the move starts and is reused for
			// every later frame.
			var moveDis = MoveSpeed * Time.deltaTime;
			var anim = gameObject.GetComponentInChildren<Animator>();
			anim.SetFloat("Speed", MoveSpeed);
			while (pathIndex < path.Count)
			{
				var endPos = path[pathIndex];
				var moveVector = (endPos - gameObject.transform.position).normalized;
				// When the waypoint is within one step, the pirate snaps onto it and moves on to
				// the next, so it never overshoots.
				if (Vector3.Distance(endPos, gameObject.transform.position) < moveDis)
				{
					gameObject.transform.position = endPos;
					pathIndex++;
				}
				else
				{
					gameObject.transform.position += moveVector*moveDis;
				}
				// Looking at a point at its own height turns the pirate without tilting it up or
				// down.
				gameObject.transform.LookAt(new Vector3(endPos.x, gameObject.transform.position.y, endPos.z));
				yield return null;
			}
			isMoving = false;
			moveCoroutine = null;
			anim.SetFloat("Speed", 0);
		}

		#region Idle

		IEnumerator IdleCoroutine()
		{
			currentGoal = GoalType.None;
			var bounds = GameManager.Main.map.Graph.Bounds;
			int tryCount = 0;
			Vector3 endPos;
			int nodeIndex;
			// Picks random points inside the grid bounds until one lands on a Land cell; after 10
			// misses the wander is dropped for this tick. Think stores this coroutine only once its
			// first step returns, so the field is cleared a frame later.
			do
			{
				endPos = new Vector3(
				Random.Range(bounds.center.x - bounds.extents.x, bounds.center.x + bounds.extents.x),
				GameManager.Main.map.Graph.InitialPos.y,
				Random.Range(bounds.center.z -bounds.extents.z, bounds.center.z + bounds.extents.z));
				nodeIndex = GameManager.Main.map.Graph.Vector3ToNodeId(endPos);
				tryCount ++;
				if (tryCount > 10)
				{
					yield return null;
					idleCoroutine = null;
					yield break;
				}
			} while (GameManager.Main.map.Graph.GetNodeTag(nodeIndex) != (int) Tag.Land);
			if (moveCoroutine != null)
			{
				StopCoroutine(moveCoroutine);
			}
			var startPos = gameObject.transform.position;
			// The first and last waypoints from GetPath are dropped and replaced by the current
			// position and endPos, so the walk starts where the pirate stands and ends exactly at
			// the target; the build and interact coroutines do the same.
			var innerPath = GameManager.Main.map.Graph.GetPath (startPos, endPos);
			if (innerPath.WayPoints.Count > 0)
				innerPath.WayPoints.RemoveAt(0);
			if (innerPath.WayPoints.Count > 0)
				innerPath.WayPoints.RemoveAt(innerPath.WayPoints.Count - 1);
			var path = new List<Vector3> { startPos };
			path.AddRange(innerPath.WayPoints);
			path.Add(endPos);
			yield return MoveCoroutine(path);
			// After arriving, the pirate rests three seconds; clearing the field then lets Think
			// start the next wander.
			yield return new WaitForSeconds(3f);
			idleCoroutine = null;
		}
		#endregion

		#region Build

		IEnumerator BuildCoroutine(Location location, Vector3 endPos)
		{
			Debug.Log("Pirate gonna to build");
			currentGoal = GoalType.Build;
			var startPos = gameObject.transform.position;
			var innerPath = GameManager.Main.map.Graph.GetPath (startPos, endPos);
			if (innerPath.WayPoints.Count > 0)
				innerPath.WayPoints.RemoveAt(0);
			if (innerPath.WayPoints.Count > 0)
				innerPath.WayPoints.RemoveAt(innerPath.WayPoints.Count - 1);
			var path = new List<Vector3> { startPos };
			path.AddRange(innerPath.WayPoints);
			path.Add(endPos);
			// Claiming before the walk removes the site from GetPendingBuilding's Pending search
			// while this pirate is on its way.
			location.State = LocationState.BuildClaimed;
			yield return MoveCoroutine(path);//如果过程中，被人抢走了。那么还得继续找新的目标
			// A destroyed Location compares equal to null in Unity, which ends the build without
			// touching it.
			if (location == null)
			{
				currentGoal = GoalType.None;
				buildCoroutine = null;
				yield break;
			}
			Debug.Log("Pirate start to build");
			var anim = gameObject.GetComponentInChildren<Animator>();
			anim.SetBool("IsIntereacting", true);
			location.StartBuild(this);
			gameObject.transform.LookAt(new Vector3(location.transform.position.x, gameObject.transform.position.y, location.transform.position.z));
			yield return new WaitForSeconds(location.BuildTime);
			anim.SetBool("IsIntereacting", false);
			currentGoal = GoalType.None;
			// BuildComplete runs only after BuildTime seconds, once the animation bool has been
			// cleared.
			location.BuildComplete();
			Debug.Log("Pirate build done");
			buildCoroutine = null;
		}
		#endregion

		#region Interact

		IEnumerator InteractCoroutine(Location location, Vector3 endPos)
		{
			do
			{
				Debug.Log("Pirate gonna to interact");
				currentGoal = GoalType.Interact;
				var startPos = gameObject.transform.position;
				var innerPath = GameManager.Main.map.Graph.GetPath (startPos, endPos);
				if (innerPath.WayPoints.Count > 0)
					innerPath.WayPoints.RemoveAt(0);
				if (innerPath.WayPoints.Count > 0)
					innerPath.WayPoints.RemoveAt(innerPath.WayPoints.Count - 1);
				var path = new List<Vector3> { startPos };
				path.AddRange(innerPath.WayPoints);
				path.Add(endPos);
				// Each pass claims the Location again, so GetWorkingBuilding, which looks for
				// WaitForInteracting, does not hand it to another pirate.
				location.State = LocationState.InteracClaimed;
				yield return MoveCoroutine(path);//如果过程中，被人抢走了。那么还得继续找新的目标
				if (location == null)
				{
					currentGoal = GoalType.None;
					interactCoroutine = null;
					yield break;
				}
				Debug.Log("Pirate start to interact");
				var anim = gameObject.GetComponentInChildren<Animator>();
				// The animator bool is picked from the Location's object name; any other name uses
				// the generic interacting bool.
				if (location.gameObject.name.Contains("FishingRod"))
				{
					anim.SetBool("IsFishing", true);
				}
				else if (location.gameObject.name.Contains("Tree"))
				{
					anim.SetBool("IsTreeing", true);
				}
				else if (location.gameObject.name.Contains("Table"))
				{
					anim.SetBool("IsTableing", true);
				}
				else
				{
					anim.SetBool("IsIntereacting", true);
				}
				location.StartInteract(this);
				// The pirate is placed on the Location's own position for the duration, not at the
				// walkable spot it walked to.
				gameObject.transform.position = location.gameObject.transform.position;
				yield return new WaitForSeconds(location.InteractingTime);
				// Fishing keeps its animation bool set across repeats; only StopInteract clears
				// it.
				if (!location.gameObject.name.Contains("FishingRod"))
				{
					anim.SetBool("IsIntereacting", false);
					anim.SetBool("IsTableing", false);
					anim.SetBool("IsTreeing", false);
				}
				location.InteractComplete();
				currentGoal = GoalType.None;
				Debug.Log("Pirate interact done");
			} while (location.AutoContinueInteract && (!location.InteractLimit || location.InteractCount > 0));
			interactCoroutine = null;
		}

		/// <summary>
		/// Resets every interaction animator bool and stops the interact coroutine; a running build
		/// coroutine is left alone.
		/// </summary>
		public void StopInteract()
		{
			currentGoal = GoalType.None;
			var anim = gameObject.GetComponentInChildren<Animator>();
			anim.SetBool("IsIntereacting", false);
			anim.SetBool("IsFishing", false);
			anim.SetBool("IsTableing", false);
			anim.SetBool("IsTreeing", false);
			if (interactCoroutine != null)
			{
				StopCoroutine(interactCoroutine);
				interactCoroutine = null;
			}
		}
		#endregion

		/// <summary>
		/// Finds a Pending building and the nearest walkable spot to it from the pirate; returns
		/// false when there is no such building or GetNearestWalkablePosition finds no spot.
		/// </summary>
		private bool GetPendingBuilding(out Location location, out Vector3 pos)
		{
			pos = Vector3.zero;
			location = GameManager.BuildingManager.GetBuilding(loc => loc.State == LocationState.Pending);
			if (location == null)
			{
				return false;
			}
			return GameManager.Main.map.Graph.GetNearestWalkablePosition(gameObject.transform.position, location.gameObject.transform.position, out pos);
		}

		/// <summary>
		/// Same search for buildings in the WaitForInteracting state.
		/// </summary>
		private bool GetWorkingBuilding(out Location location, out Vector3 pos)
		{
			pos = Vector3.zero;
			location = GameManager.BuildingManager.GetBuilding(loc => loc.State == LocationState.WaitForInteracting);
			if (location == null)
			{
				return false;
			}
			Log.Debug("Start to interact");
			return GameManager.Main.map.Graph.GetNearestWalkablePosition(gameObject.transform.position, location.gameObject.transform.position, out pos);
		}

		/// <summary>
		/// Same search limited to finished Table locations, used when Think sends the pirate to
		/// eat.
		/// </summary>
		private bool GetTable(out Location location, out Vector3 pos)
		{
			pos = Vector3.zero;
			location = GameManager.BuildingManager.GetBuilding(loc => loc.State == LocationState.Done && loc.LocationType == LocationType.Table);
			if (location == null)
			{
				return false;
			}
			return GameManager.Main.map.Graph.GetNearestWalkablePosition(gameObject.transform.position, location.gameObject.transform.position, out pos);
		}

		/// <summary>
		/// Shows the wood change as floating text for PlayAnimTime seconds: 3 shows +3, -2 shows
		/// -2, and 0 or a missing object shows nothing.
		/// </summary>
		public void PlayWood(int value)
		{
			if (value == 0 || WoodAnim == null)
				return;

			var text = "+0";
			if (value > 0)
				text = "+" + value;
			if (value < 0)
				text = value.ToString();
			WoodAnim.GetComponentInChildren<Text>().text = text;
			WoodAnim.SetActive(true);
			StartCoroutine(DelayDeactivate(WoodAnim, PlayAnimTime));
		}

		public void PlayOrange(int value)
		{
			if (value == 0 || OrangeAnim == null)
				return;

			var text = "+0";
			if (value > 0)
				text = "+" + value;
			if (value < 0)
				text = value.ToString();
			OrangeAnim.GetComponentInChildren<Text>().text = text;
			OrangeAnim.SetActive(true);
			StartCoroutine(DelayDeactivate(OrangeAnim, PlayAnimTime));
		}

		public void PlayFish(int value)
		{
			if (value == 0 || FishAnim == null)
				return;

			var text = "+0";
			if (value > 0)
				text = "+" + value;
			if (value < 0)
				text = value.ToString();
			FishAnim.GetComponentInChildren<Text>().text = text;
			FishAnim.SetActive(true);
			StartCoroutine(DelayDeactivate(FishAnim, PlayAnimTime));
		}

		/// <summary>
		/// A second Play call before this fires adds another timer, so the first timer still hides
		/// the text early.
		/// </summary>
		IEnumerator DelayDeactivate(GameObject go, float time)
		{
			yield return new WaitForSeconds(time);
			go.SetActive(false);
		}
	}
}
