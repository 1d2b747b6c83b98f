using UnityEngine;

public class MusicScript : MonoBehaviour {

	public AudioSource source;
	public bool dontDestroy = true;

	void Awake () {

		if (dontDestroy) {
			// Keeps the music playing across scene loads.
			DontDestroyOnLoad (gameObject);
		}
		source.Play ();

	}

	void Start () {

	}

	void Update () {

	}

	public void PlayMusic() {
		source.Play ();
	}

	public void StopMusic() {
		// Pauses rather than stops, so PlayMusic resumes where it left off.
		source.Pause ();
	}

}
