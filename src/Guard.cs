/*
 * Guard behaviour built on a NavMeshAgent, with its state held in lvl: empty means patrol or turn,
 * "2" means a player is in sight, and "1" means sight was lost and the guard returns home.
 * CheckView runs about every 0.3 s, picks the nearest visible player, and moves the state in or
 * out of "2". Update drives the animation from agent velocity, gates speed through canMove, and
 * runs the current state's logic: a shoot countdown, turning in place, wandering between random
 * nodes, or returning to the start pose. OnGUI draws the countdown over the guard while it is
 * engaging, and Death freezes it.
 */
using UnityEngine;

public class Guard : MonoBehaviour {

	Transform target;

	public float range = 8f;

	public bool chase;
	/// <summary>
	/// State key, also appended to "Idle" to choose the idle clip: "Idle", "Idle1" or "Idle2".
	/// </summary>
	string lvl = string.Empty;

	public bool turn;
	public float turnTime = 3.5f;
	/// <summary>
	/// Shared by the turn toggle and by the pause at nodes.
	/// </summary>
	float turnTimer;

	public bool stopWalk;
	bool stopped;

	bool dead;
	public float shootTime = 2f;
	float shootTimer;
	public LayerMask lm;

	[System.NonSerialized]
	public bool canMove = true;

	public GameObject[] nodes;

	float tick;
	float baseSpeed;
	NavMeshAgent agent;
	public Texture[] textures;

	GameObject[] players;
	Vector3 startPos;
	Quaternion startRot;

	Vector3 targetAngles;
	float turnNum;

	void Start () {
		agent = GetComponent<NavMeshAgent> ();
		baseSpeed = agent.speed;

		players = GameObject.FindGameObjectsWithTag ("Player");
		startPos = transform.position;
		startRot = transform.rotation;

		targetAngles = transform.eulerAngles;
	}
	
	void Update () {

		tick += Time.deltaTime;

		// tick accumulates frame time, so the view check runs at most about three times a second.
		if (tick > .3f && !dead) {
			// Do CheckView on guard.
			CheckView ();

			tick = 0;
		}

		Transform model = null;
		if (transform.Find ("Guard01") != null) {
			model = transform.Find ("Guard01");
		}

		// Walk playback scales with speed; velocity 1.75 plays at 0.5, and walking starts above
		// 0.1, which is 0.35 units per second.
		model.GetComponent<Animation>() ["Walk"].speed = GetComponent<NavMeshAgent> ().velocity.magnitude / 3.5f;
		if (GetComponent<NavMeshAgent> ().velocity.magnitude / 3.5f > .1f && !dead) {
			model.GetComponent<Animation> ().CrossFade ("Walk");
		} else if (!model.GetComponent<Animation> ().IsPlaying ("Shoot") && !dead) {
			model.GetComponent<Animation> ().CrossFade ("Idle" + lvl);
		}


		// CanMove checks
		if (!canMove || dead) {
			// Speed is set to zero rather than clearing the path, so the destination is kept for
			// when canMove returns.
			agent.speed = 0;

		}
		else {

			agent.speed = baseSpeed;

		}

		// CheckView movement and stopping
		if (lvl == "2" && !dead) {

			float dist = Vector3.Distance (transform.position, target.position);
			// Hysteresis: the guard stops inside 5 units and resumes the chase beyond 6; between
			// the two it keeps its previous canMove. The countdown advances only while stopped or
			// not chasing.
			if (dist < 5 || !chase) {
				shootTimer += Time.deltaTime;

				// Stop moving
				canMove = false;

			} else if (dist > 6 && chase){
				canMove = true;
			}

			// Each time the countdown completes, the target is shot and the muzzle particles emit
			// 1 and 5 particles.
			if (shootTimer >= shootTime) {
				model.GetComponent<Animation> ().CrossFade ("Shoot");
				shootTimer = 0;

				target.GetComponent<CharacterMovement> ().Shoot (true, transform);
				model.Find("metarig").GetComponentInChildren<ParticleSystem> ().Emit (1);
				model.Find ("metarig").GetComponentInChildren<ParticleSystem> ().
					transform.GetChild(0).GetComponent<ParticleSystem> ().Emit (5);
			}

			// Move towards
			agent.SetDestination (target.position);

			// Face towards
			Vector3 targetDir = target.position - transform.position;

			// angularSpeed is in degrees per second, while RotateTowards takes radians. The guard
			// is turned by hand only while stopped.
			float step = agent.angularSpeed * Mathf.Deg2Rad * Time.deltaTime;
			Vector3 newDir = Vector3.RotateTowards (transform.forward, targetDir, step, 0.0f);
			if (!canMove) {
				transform.rotation = Quaternion.LookRotation (newDir);
			}

		} else if (lvl == string.Empty && !dead) {




			// Cleared each patrol frame so a fresh sighting starts a full countdown.
			shootTimer = 0;

			// Turning
			if (turn) {

				turnTimer += Time.deltaTime;

				if (turnTimer >= turnTime) {
					// Flips the extra yaw between 0 and 180 every turnTime seconds, 3.5 by
					// default.
					if (turnNum == 0) {
						turnNum = 180;
					} else {
						turnNum = 0;
					}
					turnTimer = 0;
				}

				Vector3 to = targetAngles + (turnNum * Vector3.up);

				// Quick fix
				if (to.y > 360) {
					// Wraps the target yaw; for example, start 270 plus 180 gives 450, which
					// becomes 90.
					to.y -= 360;
				}

				// Euler Lerp eases a fraction of the remaining angle each frame.
				transform.eulerAngles = Vector3.Lerp (
					transform.eulerAngles, to, Time.deltaTime * 2);

			}








			if (nodes.Length > 0) {

				if (!stopWalk) {

					canMove = true;

				}

				float dist = Vector3.Distance (transform.position,
					             agent.pathEndPosition);

				// Arrival means within 1 unit of the agent's path end.
				if (dist <= 1) {

					if (stopWalk) {
						// On arrival while moving, stopped was set the frame before; here movement
						// halts and the timer restarts. After turnTime a random node is chosen
						// (any index, since the integer Range excludes its upper bound).
						if (canMove && stopped) {
							turnTimer = 0;
							canMove = false;
						} 
						turnTimer += Time.deltaTime;
						if (turnTimer > turnTime) {

							canMove = true;
							stopped = false;
							agent.SetDestination (
								nodes [Random.Range (0, 
									nodes.Length)].transform.position);

						} 

					} else if (!stopWalk) {
						agent.SetDestination (
							nodes [Random.Range (0, 
								nodes.Length)].transform.position);
					}


					// Marks arrival only while still moving with a fresh timer, which arms the
					// pause branch above for the next frame.
					if (canMove && turnTimer == 0) {
						stopped = true;
					}
				}	else {
					// The timer is held at zero while walking, so each pause lasts a full
					// turnTime.
					turnTimer = 0;
				
				}

			}




		}

		// Lost-sight state: the guard waits shootTime twice (4 s by default), walks back to
		// startPos, and within 0.1 units restores startRot and returns to patrol.
		if (lvl == "1" && !dead) {

			shootTimer += Time.deltaTime;
			canMove = false;

			if (shootTimer >= shootTime * 2) {
				agent.SetDestination (startPos);
				canMove = true;
			} 

			float dist = Vector3.Distance (transform.position, startPos);
			if (dist <= .1f) {
				canMove = false;
				transform.rotation = startRot;
				lvl = string.Empty;
				shootTimer = 0;
			}

		}



	}

	void OnGUI () {

		// Drawn only while the ControlManager's control flag is on.
		if (lvl == "2" && !dead && 
			GameObject.Find ("Main Camera").GetComponent<ControlManager> ().control) {
			
			Camera c = GameObject.Find ("Main Camera").GetComponent<Camera> ();
			Vector3 pos = c.WorldToScreenPoint (transform.position);

			GUI.DrawTexture (new Rect (
				pos.x - 32, Screen.height - pos.y - 6, 64, 12), textures [1]);

			// The fill width shrinks with the remaining time; with shootTime 2 and shootTimer 0.5
			// it is 45 px, and the label shows 1.5 (one decimal).
			GUI.DrawTexture (new Rect (pos.x - 30,
				Screen.height - pos.y - 4,
				((shootTime - shootTimer) / shootTime) * 60, 8), textures [0]);
			GUI.Label (new Rect (pos.x - 30, Screen.height - pos.y + 1, 60, 20), 
				string.Empty + Mathf.Round((10 * (shootTime - shootTimer))) / 10);

		}

	}

	void CheckView () {

		Transform tar = null;

		// Only players closer than 30 qualify, and each candidate lowers the limit, so the nearest
		// wins.
		float tarDis = 30;
		foreach (GameObject go in players) {
			
			Vector3 vec = go.transform.position - transform.position;
			float angle = Vector3.Angle (vec, transform.forward);

			if (angle < 60) { // and raycast
				// The ray starts one unit above the pivot and must hit the player itself, so
				// anything on lm in between blocks the sighting.
				Ray ray = new Ray (transform.position + Vector3.up,
					vec);
				RaycastHit hit;

				if (Physics.Raycast (ray, out hit, range, lm)) {

					// If tag is correct.
					if (hit.transform.gameObject == go && 
						hit.transform.tag == go.tag && 
						hit.transform.Find ("Male01/H_Male").gameObject.activeSelf &&
						hit.transform.Find ("Male01/H_Male").GetComponent<SkinnedMeshRenderer> ().material.name [5] != '2' &&
						Vector3.Distance(go.transform.position, transform.position) < tarDis) {
						
						tarDis = Vector3.Distance (transform.position, go.transform.position);
						tar = go.transform;

					}

				}

			
			}
		}

		if (tar != null) {
			// The alert sound plays and the countdown resets only when entering "2", not on every
			// check.
			if (lvl != "2") {
				shootTimer = 0;

				ControlManager cm = GameObject.Find ("Main Camera").GetComponent<ControlManager> ();
				cm.source.PlayOneShot (cm.sounds [6]);
			}
			lvl = "2";
			target = tar;
		} else {
			// A "2" guard drops to "1" and clears its target; a "1" guard keeps its target; a
			// patrolling guard clears it.
			if (lvl != "1") {
				if (lvl == "2") {
					lvl = "1";
				}
				target = null;
			}
		}

	}

	/// <summary>
	/// Sound and animation play only the first time. The trigger collider and the "GuardDown" tag
	/// keep later scans from treating it as a live guard.
	/// </summary>
	public void Death () {
		ControlManager cm = GameObject.Find ("Main Camera").GetComponent<ControlManager> ();

		if (!dead) {
			cm.source.PlayOneShot (cm.sounds [4]);

			transform.Find ("Guard01").GetComponent<Animation> ().Play ("Death");
		}
		GetComponent<CapsuleCollider> ().isTrigger = true;
		tag = "GuardDown";
		dead = true;
	}

}
