/*
 * A trigger that fires once, toggling objs after delay, with the same tag, type and material
 * filters as Door. With takeAll it waits until every player found at Start is inside; otherwise
 * the first qualifying entry fires and can register objs[switchPlayerIndex] with the
 * ControlManager. DoAction raises set, which blocks all further enter and exit handling. Cutscene
 * shows the messages one at a time in dialogue panels, only once.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class SetEnabled : MonoBehaviour {

	public Transform sceneCam;
	ControlManager cm;

	public float delay = 1f;

	public string targetTag = "Player";
	public string targetType = string.Empty;
	public Material targetMat;
	int inside;

	public bool takeAll;
	public GameObject[] objs;
	public bool switchObjTo = true;
	/// <summary>
	/// Index into objs to add to cm.allPlayers; -1 adds nothing.
	/// </summary>
	public int switchPlayerIndex = -1; // If not takeAll
	GameObject[] players;

	public string[] messages;
	public float secString = 5; // For each string
	public AudioClip[] sounds;

	bool set;
	bool told; // The messages show once, whether or not set is raised.

	void Start () {

		cm = sceneCam.GetComponent<ControlManager> ();

		players = GameObject.FindGameObjectsWithTag ("Player");

	}

	void OnTriggerEnter (Collider other) {

		if (!set && other.tag == targetTag) { 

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
				inside += 1;
				// With two players, the second qualifying entry fires.
				if (inside >= players.Length && takeAll) {
					StartCoroutine (DoAction (-1, switchObjTo, 0));
				}
			}

			// Without takeAll, any qualifying collider fires, including ones whose tag is not
			// "Player".
			if (objs.Length > 0 && !takeAll) {
				StartCoroutine(DoAction(-1, switchObjTo, 0));
				if (switchPlayerIndex != -1) {
					cm.allPlayers.Add (objs [switchPlayerIndex]);
				}
			}

			if (messages.Length > 0 && !told) {
				// The first message appears after 1 s plus secString.
				StartCoroutine (Cutscene (messages, secString, 1));
				told = true;
			}

		}
	}

	void OnTriggerExit (Collider other) {

		// Once set is raised, exits are no longer counted.
		if (!set && other.tag == targetTag) {
			if (other.tag == "Player") {
				inside -= 1;
			}

		}
	}

	IEnumerator DoAction(int index, bool active, int sound) {

		// Raised before the wait so that entries during the delay cannot start a second action.
		set = true;
		if (sounds.Length > 0) {
			cm.source.PlayOneShot (sounds [sound]);
		}
		yield return new WaitForSeconds (delay);

		// Index -1 toggles every object in objs.
		if (index == -1) {
			foreach (GameObject go in objs) {
				go.SetActive (active);
			}
		} else {
			objs [index].SetActive (active);
		}

	}

	IEnumerator Cutscene (string[] msgs, float sec, float firstSec) {
		yield return new WaitForSeconds (firstSec);

		Transform panel = GameObject.Find ("Canvas/Panel").transform;
		for (int i = 0; i < msgs.Length; i++) {
			yield return new WaitForSeconds (sec);
			// Each message plays sounds[0] at volume scale 3.
			cm.source.PlayOneShot (sounds [0], 3);

			panel.Find ("0_Dialouge").gameObject.SetActive (false);
			panel.Find ("1_Dialouge").gameObject.SetActive (false);
			panel.Find ("2_Dialouge").gameObject.SetActive (false);

			// The first character picks the panel and the rest is the text, so "1Hello" shows
			// "Hello" in 1_Dialouge. With three messages at 5 s, the sequence lasts 1 + 15 + 10 =
			// 26 s.
			string side = msgs [i].Substring (0, 1) + "_Dialouge";
			Text stringObj = panel.Find (side).GetComponent<Text> ();
			stringObj.text = msgs [i].Substring (1, msgs [i].Length - 1);
			stringObj.gameObject.SetActive (true);
		}
		yield return new WaitForSeconds (sec * 2);
		panel.Find ("0_Dialouge").gameObject.SetActive (false);
		panel.Find ("1_Dialouge").gameObject.SetActive (false);
		panel.Find ("2_Dialouge").gameObject.SetActive (false);

	}


}
