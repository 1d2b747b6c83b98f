using UnityEngine;

public class MusicScript : MonoBehaviour {

	public AudioSource source;
	public bool dontDestroy = true;
	static MusicScript kept;

	void Awake () {

		if (dontDestroy) {
			// A copy from a scene loaded again gives way to the music already kept.
			if (kept != null) {
				Destroy (gameObject);
				return;
			}
			kept = this;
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
