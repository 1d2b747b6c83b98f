/*
 * A blast that lasts one frame: ExplodeSelf plays sound 8, hides the mesh, enables the sphere
 * collider and raises a flag. The next Update runs one OverlapSphere with the collider's radius on
 * layers lm, kills guards other than itself and players through ControlManager, then disables the
 * collider and clears the flag.
 */
using UnityEngine;

public class Explode : MonoBehaviour {

	public ControlManager control;
	SphereCollider col;

	public LayerMask lm;
	bool explode;

	void Start () {
		col = GetComponent<SphereCollider> ();
	}

	void Update () {
		if (explode) {
			Collider[] hits = Physics.OverlapSphere (
				                  transform.position, col.radius, lm);
			if (hits.Length > 0) {
				foreach (Collider c in hits) {
					// Skips this object itself; downed guards are retagged "GuardDown" and so are
					// ignored too.
					if (c.transform.tag == "Guard" && c.transform != transform) {
						print (c.transform + " " + transform);
						control.Kill (c.transform);
						if (c.transform.GetComponent<Guard> () != null) {
							c.transform.GetComponent<Guard> ().Death ();
						}
					}
					if (c.transform.tag == "Player") {
						control.Kill (c.transform);
						c.transform.GetComponent<CharacterMovement> ().Shoot (true, transform);
					}
				}
			}

			col.enabled = false;
			explode = false;
		}
	}

	public void ExplodeSelf() {
		control.source.PlayOneShot (control.sounds [8]);
		col.enabled = true;
		GetComponent<SkinnedMeshRenderer> ().enabled = false;
		GetComponent<MeshCollider> ().enabled = false;

		explode = true;
	}

}
