/*
 * Moves one character with a NavMeshAgent toward whatever transform is in target, shows the route
 * with a LineRenderer and plays walk, idle, shoot and death animations on its "Male01" child.
 * ControlManager writes target, canMove and type, reads shooting and maxDist, and calls Shoot.
 * Update runs every frame: it re-paths, applies the speed for canMove, turns toward shootItem
 * while shooting, picks an animation and redraws the path. Shoot(true) ends control for good
 * through the dead flag. Shoot(false) starts the ShootGuard coroutine, which kills the item after
 * a delay unless this character has died meanwhile.
 */
using UnityEngine;
using System.Collections;

public class CharacterMovement : MonoBehaviour 
{

    /// <summary>
    /// ControlManager treats 1 as able to become a prop, 2 as able to take a guard's material and 3
    /// as able to shoot guards.
    /// </summary>
    public int type = 1;

    public Transform target;
    /// <summary>
    /// Read from the agent in Start so that speed can be put back each time canMove turns true
    /// again.
    /// </summary>
    private float baseSpeed = 0;
    private NavMeshAgent agent;
    /// <summary>
    /// Set only by Shoot(true); it stops a second death, blocks shooting and the Idle crossfade,
    /// and shows the restart label.
    /// </summary>
    private bool dead = false;

    [System.NonSerialized]
    public bool shooting = false;
    private Transform shootItem;

    /// <summary>
    /// ControlManager allows prop, guard and shooting actions only while the clicked object is
    /// nearer than this.
    /// </summary>
    public float maxDist = 4;
    public bool canMove = true;
    public Color myColor;

    void Start()
    {
        agent = GetComponent<NavMeshAgent>();
        baseSpeed = agent.speed;
    }

    // Update is called once per frame
    void Update()
    {
        // The destination is refreshed every frame, so a moving target such as the marker or the
        // cursor is followed.
        if (target != null) agent.SetDestination(target.position);

        if (target != null)
        {
            // Within 1 unit of the path end the target is dropped, and the agent stops re-pathing
            // until ControlManager assigns a new one.
            if (Vector3.Distance(transform.position, agent.pathEndPosition) <= 1)
            {
                target = null;
            }
        }

        if (!canMove)
        {
            // Zero speed keeps the computed path, so a target set while canMove is false (the
            // hover cursor) gives a route preview without movement.
            agent.speed = 0;
        }
        else
        {
            agent.speed = baseSpeed;
        }
        
        // Rotate towards shoot object
        if (shooting == true && shootItem != null)
        {
            var targetDirection = shootItem.position - transform.position;

            // angularSpeed is in degrees per second but RotateTowards takes radians.
            float rotSpeed = transform.GetComponent<NavMeshAgent>().angularSpeed * Mathf.Deg2Rad * Time.deltaTime;

            // With angularSpeed 120 and deltaTime 0.02 this turns at most about 0.042 radians in a
            // frame.
            Vector3 newDirection = Vector3.RotateTowards(transform.forward, targetDirection, rotSpeed, 0.0f);

            transform.rotation = Quaternion.LookRotation(newDirection);
        }

        // Animation
        Transform animSource = null;
        if (transform.Find("Male01") != null)
        {
            animSource = transform.Find("Male01");
        }
        
        // Walk playback follows velocity: at 3.1 units/s the speed is (3.1 + 0.01) / 3.1, about
        // 1.0.
        animSource.GetComponent<Animation>()["Walk"].speed = (GetComponent<NavMeshAgent>().velocity.magnitude + 0.01f) / 3.1f;
        
        // Walk needs velocity above 0.35 (0.35 / 3.5 = 0.1); a shooting character keeps its own
        // animation.
        if (GetComponent<NavMeshAgent>().velocity.magnitude / 3.5f > 0.1f && !shooting)
        {
            animSource.GetComponent<Animation>().CrossFade("Walk");
        }
        else if (!dead && !shooting)
        {
            animSource.GetComponent<Animation>().CrossFade("Idle");
        }

        DrawPath();

    }

    // Called from ControlManager.cs when in follow mode and item shoot
    public void Shoot(bool killed, Transform item)
    {
        // True means this character is killed; false means it shoots item, which must be a
        // guard.
        ControlManager cm = GameObject.Find("Main Camera").GetComponent<ControlManager>();
        // Slows the whole game to 0.3 and lowers the sound pitch to match, then turns off
        // ControlManager input.
        if (killed)
        {
            // Kill player
            Time.timeScale = 0.3f;
            cm.source.pitch = Time.timeScale;
            cm.source.PlayOneShot(cm.sounds[3]);
            cm.control = false;

            canMove = false;
            // With target cleared as well, Update no longer calls SetDestination on the disabled
            // agent.
            GetComponent<NavMeshAgent>().enabled = false;
            target = null;

            // Kill effects, the sound and the Death animation run only on the first death.
            if (dead == false)
            {
                cm.Kill(transform);
                cm.source.PlayOneShot(cm.sounds[4]);
                transform.Find("Male01").GetComponent<Animation>().Play("Death");
            }

            cm.GetComponent<UnityStandardAssets.ImageEffects.ColorCorrectionCurves>().enabled = true;
            dead = true;
        }
        else
        {
            // A dead player doesn't shoot the guards

            if (dead == false)
            {
                // Kill guard
                shootItem = item;

                // While shooting, Update turns toward shootItem and ControlManager ignores move
                // and shift clicks; canMove stays false until the next move click.
                canMove = false;
                shooting = true;

                transform.Find("Male01").GetComponent<Animation>().CrossFade("Idle2");
                StartCoroutine(ShootGuard(item));
            }
        }
    }

    // Play the animation, while finger is on the kill object (with a bit of delay)
    IEnumerator ShootGuard(Transform item)
    {

        ControlManager cm = GameObject.Find("Main Camera").GetComponent<ControlManager>();

        // The delay lets the Idle2 crossfade play, and it is cut short if the character is killed
        // during it.
        yield return new WaitForSeconds(1.5f);

        if (dead == true)
            yield break;

        cm.Kill(item);
        cm.source.PlayOneShot(cm.sounds[3]);

        // Objects with Explode get their effect from Kill; all others must carry a Guard
        // component.
        if (item.GetComponent<Explode>() == null)
        {
            item.GetComponent<Guard>().Death();
        }

        transform.Find("Male01").GetComponent<Animation>().CrossFade("Shoot");
        transform.Find("Male01/metarig").GetComponentInChildren<ParticleSystem>().Emit(1);
        transform.Find("Male01/metarig").GetComponentInChildren<ParticleSystem>().transform.GetChild(0).GetComponent<ParticleSystem>().Emit(5);

        // Waiting for the full Shoot clip keeps shooting true, and so keeps other orders blocked,
        // until the animation ends.
        yield return new WaitForSeconds(transform.Find("Male01").GetComponent<Animation>()["Shoot"].length);
        shooting = false;
    }

    // Show the restart text, when dead
    void OnGUI()
    {
        if (dead)
        {
            GUI.skin = GameObject.Find("Main Camera").GetComponent<ControlManager>().skin;
            GUI.skin.label.alignment = TextAnchor.MiddleCenter;
            // Centres a 220-wide label: on a 1920-pixel screen it starts at x = 850.
            GUI.Label(new Rect(Screen.width / 2 - 110, 100, 220, 20), "Press 'R' to restart");
        }
    }

    /// <summary>
    /// Copies the agent's path corners into a LineRenderer, adding one the first time.
    /// </summary>
    void DrawPath()
    {
        if (agent == null || agent.path == null)
            return;

        LineRenderer line = GetComponent<LineRenderer>();
        if (line == null)
        {
            line = gameObject.AddComponent<LineRenderer>();
        }
        
        NavMeshPath path = agent.path;

        line.SetVertexCount(path.corners.Length);

        for (int i = 0; i < path.corners.Length; i++)
        {
            line.SetPosition(i, path.corners[i]);
        }

        // The line is hidden when the character can't move and has no target, or when it has
        // stopped within 1 unit of its path end.
        if ((!canMove && target == null) || (GetComponent<NavMeshAgent>().velocity.magnitude / 3.5f <= 0 && Vector3.Distance(transform.position, agent.pathEndPosition) <= 1))
        {
            line.SetVertexCount(0);
        }
    }

}
