/*
 * Stores and reads the saved level name in PlayerPrefs; Save always writes the "LVL" key.
 */
using UnityEngine;

public class SaveLoad : MonoBehaviour {

	public void Save(string currScene) {
		PlayerPrefs.SetString("LVL", currScene);
		PlayerPrefs.Save ();
	}

	public string Load(string keyName) {
		return PlayerPrefs.GetString (keyName);
	}

	public void Clear(string keyName) {
		PlayerPrefs.DeleteKey (keyName);
	}

}
