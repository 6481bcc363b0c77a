/*
 * Switches the scene between day and night by turning rain on or off and fading the light, and can
 * flash thunder briefly. LightChange moves the intensity by 0.02 per frame toward 0 when
 * GameManager.Main.IsNight is set and toward 1 otherwise. The direction is read from IsNight when
 * the fade starts, not from which method was called, and any running fade is stopped first.
 */
using System.Collections;
using UnityEngine;

public class Weather : MonoBehaviour
{
	private float transformTime = 3f;
	public Light light;
	public GameObject Rain;
	public GameObject thunder;

	private Coroutine lightCoroutine;
	public void Night()
	{
		Rain.SetActive(true);
		if (lightCoroutine != null)
		{
			StopCoroutine(lightCoroutine);
		}
		lightCoroutine = StartCoroutine(LightChange());
	}

	public void Day()
	{
		Rain.SetActive(false);
		if (lightCoroutine != null)
		{
			StopCoroutine(lightCoroutine);
		}
		lightCoroutine = StartCoroutine(LightChange());
	}

	IEnumerator LightChange()
	{
		if (GameManager.Main.IsNight)
		{
			while (light.intensity > 0)
			{
				light.intensity -= 0.02f;
				yield return null;
			}
		}
		else
		{
			while (light.intensity < 1)
			{
				light.intensity += 0.02f;
				yield return null;
			}
		}
	}

	public void Thunder()
	{
		StartCoroutine(WaitAndThunder());
	}

	IEnumerator WaitAndThunder()
	{
		// The flash lasts 0.05 seconds.
		thunder.SetActive(true);
		yield return new WaitForSeconds(0.05f);
		thunder.SetActive(false);
		yield return new WaitForSeconds(0.05f);
	}
}
