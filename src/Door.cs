/*
 * A trigger volume that reacts to colliders carrying targetTag; for players it can also require a
 * matching type and a material name prefix. It counts the filtered players inside and, once that
 * count reaches the number of players found at Start, it disables control and starts a delayed
 * scene load. On enter it can also toggle obj and swap this renderer's material; on exit it
 * reverses both when release is set. DoAction is the shared coroutine: it plays a clip, waits
 * delay times mult, then acts on its string key. DoSceneLoad reloads the level saved under "LVL".
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Door : MonoBehaviour {

	public Transform sceneCam;
	ControlManager cm;

	public float delay = 1f;
	public bool release = true;

	public string targetTag = "Player";
	public string targetType = string.Empty;
	public Material targetMat;
	/// <summary>
	/// Number of filtered players currently inside, compared against players.Length.
	/// </summary>
	int inside;

	public bool switchToScene = true;
	public string scene = "01";

	public Material toMat;
	/// <summary>
	/// Material captured in Start so OnTriggerExit can restore it after toMat was applied.
	/// </summary>
	Material refMat;
	public GameObject obj;
	public bool switchObjTo;
	public float objDelayMult = 1f;

	GameObject[] players;
	public AudioClip[] sounds;

	bool loaded;

	void Start () {

		cm = sceneCam.GetComponent<ControlManager> ();

		players = GameObject.FindGameObjectsWithTag ("Player");

		if (GetComponent<Renderer> () != null) {
			refMat = GetComponent<Renderer> ().sharedMaterial;
		}
	}

	void OnTriggerEnter (Collider other) {

		if (other.tag == targetTag) {

			// Type check - checks player type
			if (targetType != string.Empty && other.tag == "Player") {
				// Type is compared as text: the string form of CharacterMovement.type must equal
				// targetType exactly.
				if (targetType != string.Empty + other.GetComponent<CharacterMovement> ().type) {
					return;
				}
			}

			// Material Check
			if (targetMat != null && other.tag == "Player") {
				// Only a prefix of the Male01 renderer's material name is compared, so a longer
				// name that starts with targetMat's name still passes.
				string compare = other.transform.Find ("Male01").GetComponentInChildren<Renderer> ().material.name.Substring (
					                 0, targetMat.name.Length);
				if (compare != targetMat.name) {
					return;
				}
			}
				
			if (other.tag == "Player") {
				inside += 1;

				// With two players the first entry only counts; the second starts the load, and
				// control is cut at once while the load waits delay.
				if (inside >= players.Length && switchToScene) {
					StartCoroutine (DoAction ("Scene", true, 0, 1));
					cm.control = false;
				}
			}

			if (obj != null) {
				// Enter uses sound 0 and switchObjTo; exit uses sound 1 and the inverse state.
				StartCoroutine (DoAction("Obj", switchObjTo, 0, objDelayMult));
				if (toMat != null && refMat != null) {
					GetComponent<Renderer> ().sharedMaterial = toMat;
				}
			}

		}
	}

	void OnTriggerExit (Collider other) {

		// With release false, exits are ignored, so obj and the material stay switched and inside
		// never decreases.
		if (release && other.tag == targetTag) {

			// Type check - checks player type
			if (targetType != string.Empty && other.tag == "Player") {
				if (targetType != string.Empty + other.GetComponent<CharacterMovement> ().type) {
					return;
				}
			}

			// Material Check
			if (targetMat != null && other.tag == "Player") {
				string compare = other.transform.Find ("Male01").GetComponentInChildren<Renderer> ().material.name.Substring (
					                 0, targetMat.name.Length);
				if (compare != targetMat.name) {
					return;
				}
			}

			if (other.tag == "Player") {
				inside -= 1;
			}

			if (obj != null) {
				StartCoroutine(DoAction("Obj", !switchObjTo, 1, objDelayMult));
				if (toMat != null && refMat != null) {
					GetComponent<Renderer> ().sharedMaterial = refMat;
				}
			}

		}
	}

	IEnumerator DoAction(string act, bool active, int sound, float mult) {

		if (sounds.Length > 0) {
			cm.source.PlayOneShot (sounds [sound]);
		}
		yield return new WaitForSeconds (delay * mult);

		if (act == "Obj") {
			obj.SetActive(active);
		}

		if (act == "Scene") {
			SceneManager.LoadScene (scene);
		}

		// Loads "01" and then the saved scene name.
		if (act == "SceneL") {
			SceneManager.LoadScene ("01");
			SceneManager.LoadScene (scene);
		}

	}
	/// <summary>
	/// Starts the scene load directly, skipping the trigger's tag, type, material and head-count
	/// checks.
	/// </summary>
	public void DoScene() {
		StartCoroutine(DoAction("Scene", true, 0, 1));
	}

	/// <summary>
	/// Needs both the "LVL" key and a SaveLoad on mainCam; loaded stays true afterwards, so later
	/// calls still disable a Button on mainCam.
	/// </summary>
	public void DoSceneLoad(GameObject mainCam) {
		if (PlayerPrefs.HasKey ("LVL") && mainCam.GetComponent<SaveLoad> () != null) {
			loaded = true;
			scene = mainCam.GetComponent<SaveLoad> ().Load ("LVL");
			StartCoroutine (DoAction ("SceneL", true, 0, 1));
			mainCam.GetComponent<ControlManager> ().gameMessage = "Loading level: " + scene;
		}

		if (mainCam.GetComponent<Button> () != null && loaded) {
			mainCam.GetComponent<Button> ().interactable = false;
		}
	}

}
