/*
 * Runs player input, the camera and game feedback from the main camera. Each frame Update handles
 * the restart key, eases the camera toward the selected or last selected character or follows a
 * right-button drag, and casts a ray from the mouse. A click selects or deselects a character,
 * sends it to the marker, turns it into a prop or a guard, or makes it shoot. Without a click the
 * ray drives the cursor, hover outlines and a path preview. The fields selected, lastSelected,
 * hovered, prop, guard and mouseDown carry this state between frames and the helper methods.
 * CharacterMovement calls back into Kill and uses source, sounds, control and skin.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ControlManager : MonoBehaviour 
{
    // Receives the input from the Touch Controls and applies them to the character controller.
    public bool constraintX = true;
    /// <summary>
    /// When false, clicks and hovers are ignored and the camera only drifts back to lastSelected;
    /// CharacterMovement sets it false on death.
    /// </summary>
    public bool control = true;
    /// <summary>
    /// With clickOnlyList set, only these objects can be selected or hover-highlighted. Element 0
    /// becomes the first lastSelected, so the list needs at least one entry.
    /// </summary>
    public List<GameObject> allPlayers = new List<GameObject>();

    public AudioClip[] sounds;

    private bool camControl = true;
    /// <summary>
    /// Layers the mouse ray can hit, out to 100 units.
    /// </summary>
    public LayerMask lm;

    /// <summary>
    /// The character under orders, or null when none is selected.
    /// </summary>
    private Transform selected;
    /// <summary>
    /// When nothing is selected, the camera drifts back to this.
    /// </summary>
    private Transform lastSelected;
    /// <summary>
    /// The object whose outline is currently lit, reset to black when the hover moves away.
    /// </summary>
    private Transform hovered;
    /// <summary>
    /// The spawned prop mesh parented to a type 1 character while it is disguised.
    /// </summary>
    private Transform prop;
    /// <summary>
    /// A type 2 character's own material, kept while it wears a guard's so it can be put back.
    /// </summary>
    private Material guard;

    public GameObject propObj;
    public GameObject cursor;
    /// <summary>
    /// Instance of cursor placed at the mouse hit point; it also serves as a target to preview a
    /// route.
    /// </summary>
    private GameObject cursorTransform;

    /// <summary>
    /// Marks a clicked destination and becomes the selected character's target.
    /// </summary>
    public Transform marker;

    public bool clickOnlyList = false;
    /// <summary>
    /// True from the first frame Fire1 is held, so select, deselect and shift run once per press
    /// while a move click keeps updating.
    /// </summary>
    private bool mouseDown = false;

    public GUISkin skin;

    [System.NonSerialized]
    public AudioSource source;

    [System.NonSerialized]
    public float dragSpeed = 14;

    private Vector3 dragOrigin;
    private Vector3 dragPoint;
    [System.NonSerialized]
    public string gameMessage = "";

    void Start ()
    {
        source = GetComponent<AudioSource>();

        // The cursor instance is created and a Player-tagged object added only when input is on.
        if (control)
        {
            cursorTransform = (GameObject)Instantiate(cursor, Vector3.zero, Quaternion.identity);
            cursorTransform.SetActive(false);
        
            if (allPlayers.Count == 0)
                allPlayers.Add(GameObject.FindGameObjectWithTag("Player"));
    	}

        // Every scene other than "menu" and "end" is saved under its name on load, with a 3-second
        // notice.
        if (SceneManager.GetActiveScene().name != "menu")
        {
            if (SceneManager.GetActiveScene().name != "end")
            {
                GetComponent<SaveLoad>().Save(SceneManager.GetActiveScene().name);
                StartCoroutine(Message("Level: " + SceneManager.GetActiveScene().name + " (Saved)", 3));
            }
        }

        lastSelected = allPlayers[0].transform;
    }
    
    void Update ()
    {
        // Time scale goes back to 1 because a death slows it to 0.3; the scene is then reloaded by
        // its build index.
        if (Input.GetAxisRaw("Reset") == 1)
        {
            if (SceneManager.GetActiveScene().name != "menu")
            {
                Time.timeScale = 1;
                source.PlayOneShot(sounds[5]);

                if (SceneManager.GetActiveScene().name == "01")
                    Destroy(GameObject.Find("_Music"));

                SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
            }
        }
        
        if (selected != null)
        {
            // Only in follow mode (after clicking the character)
            
            if (selected.tag == "Player")
            {
                // Follows the selected player from 6 units behind on z; with deltaTime*2 at 60 fps
                // the camera covers about 3% of the gap each frame.
                float posX = selected.position.x;

                if (constraintX)
                {
                    posX = 0;
                }

                transform.position = Vector3.Lerp(transform.position, new Vector3(posX, transform.position.y, selected.position.z - 6), Time.deltaTime * 2);
            }
        }

        if (camControl == true)
        {
            Vector3 lastSel = lastSelected.position;

            if (constraintX)
            {
                lastSel.x = 0;                
            }

            if (Input.GetMouseButtonDown(1))
            {
                dragOrigin = Input.mousePosition;
                // The drag offset is measured from the top centre of the screen, and the camera
                // pivots around the selected or last selected character.
                dragOrigin = new Vector3(Screen.width / 2, Screen.height, 0);

                dragPoint = this.transform.position;
                if (selected != null)
                {
                    dragPoint = selected.position;
                }
                else
                {
                    dragPoint = lastSelected.position;
                }
            }

            // Without a drag and with no selection, or with input off, the camera eases back
            // toward lastSelected at half the follow rate.
            if ((!Input.GetMouseButton(1) && selected == null) || control == false)
            {
                transform.position = Vector3.Lerp(transform.position, new Vector3(lastSel.x, transform.position.y, lastSel.z - 6), Time.deltaTime);
            }
            else if (control == true && Input.GetMouseButton(1))
            {
                // Drag with mouse right key

                Vector3 pos = Camera.main.ScreenToViewportPoint((Input.mousePosition - dragOrigin) * dragSpeed);

                if (constraintX)
                {
                    pos.x = 0;
                    dragPoint.x = 0;
                }

                // On a full-screen 1920x1080 camera with the mouse at the centre, the offset is
                // (0, -540) * 14, or -7 in viewport y, so the camera aims 7 units below dragPoint
                // on z; its height is kept.
                Vector3 move = new Vector3(dragPoint.x + pos.x, transform.position.y, dragPoint.z + pos.y);

                transform.position = Vector3.Lerp(transform.position, move, Time.deltaTime * 2);
            }
        }

        if (control) 
        {
            RaycastHit hit;

            Ray ray = GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
            // A click counts only if the ray hits something in lm and the pointer isn't over a UI
            // element.
            if (Input.GetAxisRaw("Fire1") == 1 && Physics.Raycast(ray.origin, ray.direction, out hit, 100, lm) && GameObject.FindObjectOfType<EventSystem>().IsPointerOverGameObject() == false)
            {
                // A click on untagged ground with a player selected is a move order, ignored while
                // that player is shooting.
                if (selected != null && selected.tag == "Player" && hit.transform.tag == "Untagged" && hit.transform != selected)
                {
                    if (selected.GetComponent<CharacterMovement>().shooting == false)
                    {
                        // Potisni image target

                        if (mouseDown == false)
                        {
                            // The sound plays only on the first frame, while holding the button
                            // keeps moving the marker with the hit point.
                            source.PlayOneShot(sounds[1]);
                        }

                        selected.GetComponent<CharacterMovement>().target = marker;
                        selected.GetComponent<CharacterMovement>().canMove = true;

                        cursorTransform.SetActive(false);
                        marker.position = hit.point;
                        marker.gameObject.SetActive(true);

                        // Shift from prop
                        if (selected.Find("Male01/H_Male").gameObject.activeSelf == false && selected.GetComponent<CharacterMovement>().type == 1)
                        {
                            // A type 1 character whose human mesh is hidden is a prop, and a move
                            // order turns it back.
                            Shapeshift(false, hit.transform, selected.GetComponent<CharacterMovement>().type);
                        }
                    }
                }
                else if (mouseDown == false && selected != null && hit.transform == selected)
                {
                    // Potisni player, deseleciraj
                    Select(false, hit.transform);
                }
                else if (mouseDown == false && selected == null && hit.transform.tag == "Player")
                {
                    // Potisni player, klikni

                    if (clickOnlyList == false || allPlayers.Contains(hit.transform.gameObject) == true)
                    {
                        // hovered is cleared so the next hover change doesn't reset the new
                        // selection's outline to black.
                        Select(true, hit.transform);
                        hovered = null;
                    }
                }

                // Shift to prop
                if (mouseDown == false && selected != null && hit.transform != selected && selected.GetComponent<CharacterMovement>().shooting == false)
                {
                    // After a selection change in the same frame, hit is the selected character
                    // itself, so this block skips it.
                    float dist = Vector3.Distance(selected.position, hit.transform.position);

                    CharacterMovement sel = selected.GetComponent<CharacterMovement>();

                    // Type 1 may take a Prop in range, type 2 anything whose tag starts with
                    // "Guar" (Guard or GuardDown).
                    if ((dist < sel.maxDist && hit.transform.tag == "Prop" && sel.type == 1) || (dist < sel.maxDist && hit.transform.tag.Substring(0, 4) == "Guar" && sel.type == 2))
                    {
                        // Needs raycast bypassing the player 
                        RaycastHit hitA;
                        // A second ray from 1 unit above the character checks line of sight;
                        // anything hit first blocks the shift and plays sounds[2].
                        if (Physics.Raycast(selected.position + Vector3.up, hit.transform.position - selected.position, out hitA))
                        {
                            if (hitA.transform == hit.transform)
                            {
                                // Type 2 skips a guard whose H_Male material name starts with
                                // "male02b", unless that guard is tagged GuardDown.
                                if (sel.type != 2 || hit.transform.Find("Guard01/H_Male").GetComponent<Renderer>().sharedMaterial.name.Substring(0, 7) != "male02b" || hit.transform.tag == "GuardDown")
                                    Shapeshift(true, hit.transform, sel.type);
                            }
                            else
                            {
                                source.PlayOneShot(sounds[2]);
                            }
                        }
                        else
                        {
                            source.PlayOneShot(sounds[2]);
                        }
                    }
                    else if (dist < sel.maxDist && hit.transform.tag == "Guard" && sel.type == 3)
                    {
                        // Type 3 shoots a Guard in range only with the same line-of-sight check.
                        RaycastHit hitA;
                        if (Physics.Raycast(selected.position + Vector3.up, hit.transform.position - selected.position, out hitA))
                        {
                            if (hitA.transform == hit.transform)
                            {
                                ShootGuard(hit.transform, selected);
                            }
                            else
                            {
                                source.PlayOneShot(sounds[2]);
                            }
                        }
                        else
                        {
                            source.PlayOneShot(sounds[2]);
                        }
                    }
                }

                mouseDown = true;
            }
            else if (Physics.Raycast(ray.origin, ray.direction, out hit, 100, lm) && GameObject.FindObjectOfType<EventSystem>().IsPointerOverGameObject() == false)
            {
                if (selected != null)
                {
                    // Potisni raycast cursor

                    CharacterMovement sel = selected.GetComponent<CharacterMovement>();

                    // The cursor shows by default but hides over characters and guards, and over
                    // props for a type 1 character.
                    cursorTransform.SetActive(true);

                    if (hit.transform.tag == "Player" || hit.transform.tag == "Guard" || hit.transform.tag == "GuardDown")
                    {
                        cursorTransform.SetActive(false);
                    }

                    if (hit.transform.tag == "Prop" && sel.type == 1)
                    {
                        cursorTransform.SetActive(false);
                    }
                    else if(selected.tag == "Player" && sel.target == null)
                    {
                        // An idle player gets the cursor as target with movement off, so its agent
                        // plans a route that DrawPath shows without moving.
                        sel.target = cursorTransform.transform;
                        sel.canMove = false;
                    }
                    
                    float dist = Vector3.Distance(selected.position, hit.transform.position);

                    if (dist < sel.maxDist)
                    {
                        // Range-limited highlights use green; leaving a prop clears the outline.
                        if (hit.transform.tag == "Prop" && sel.type == 1 && hit.transform != hovered)
                        {
                            Hover(true, hit.transform, new Color(0f, 0.6f, 0f, 1f));
                        }
                        else if (hovered != null && hit.transform.tag != "Prop" && sel.type == 1)
                        {
                            Hover(false, hit.transform, new Color(0f, 0.6f, 0f, 1f));
                        }

                        bool guardHovered = false;
                        if (hit.transform.tag == "Guard" || (hit.transform.tag.Substring(0, 4) == "Guar" && sel.type == 2))
                        {
                            if (sel.type >= 2 && hit.transform != hovered)
                            {
                                // Hover uses the same rule as the click: type 3 on Guard, type 2
                                // on any "Guar" tag except "male02b" guards that are standing.
                                if (sel.type == 3 || hit.transform.Find("Guard01/H_Male").GetComponent<Renderer>().sharedMaterial.name.Substring(0, 7) != "male02b" || hit.transform.tag == "GuardDown")
                                {
                                    Hover(true, hit.transform, new Color(0f, 0.6f, 0f, 1f));
                                    guardHovered = true;
                                }
                            }
                        }

                        // guardHovered keeps a guard that was just lit from being cleared in the
                        // same frame.
                        if (!guardHovered && hovered != null && hit.transform.tag != "Guard" && hit.transform.tag != "GuardDown" && sel.type >= 2)
                        {
                            Hover(false, hit.transform, new Color(0f, 0.6f, 0f, 1f));
                        }
                    }
                    else
                    {
                        // Out of range, any highlight is cleared.
                        if (hovered != null)
                        {
                            Hover(false, hit.transform, new Color(0f, 0.6f, 0f, 1f));
                        }
                    }

                    cursorTransform.transform.position = hit.point;
                }
                else
                {
                    // Potisni player hover

                    if (hit.transform.tag == "Player" && hit.transform != hovered)
                    {
                        if (clickOnlyList == false || allPlayers.Contains(hit.transform.gameObject) == true)
                        {
                            // The outline is the average of the player's colour and white: red
                            // (1,0,0,1) gives (1,0.5,0.5,1).
                            Hover(true, hit.transform, CombineColors(new Color[2] { hit.transform.GetComponent<CharacterMovement>().myColor, Color.white }));
                        }
                    }
                    else if (hovered != null && hit.transform.tag != "Player")
                    {
                        Hover(false, hit.transform, new Color(0f, 0f, 0.7f, 1f));
                    }

                    cursorTransform.SetActive(false);
                }
            }
            else
            {
                // Potisni raycast cursor

                cursorTransform.SetActive(false);
            }

            // Releasing Fire1 rearms mouseDown; a value of -1 deselects the current character.
            if (Input.GetAxisRaw("Fire1") <= 0)
            {
            	mouseDown = false;
            }

            if (Input.GetAxisRaw("Fire1") == -1 && selected != null)
            {
        		// Deselect
            	Select(false, selected);
            }
    	}
    }

    // Find the control object, when shooting guard
    void ShootGuard(Transform item, Transform sel)
    {
        source.PlayOneShot(sounds[6]);
        // CharacterMovement.Shoot then waits before calling Kill on the guard.
        sel.GetComponent<CharacterMovement>().Shoot(false, item);
    }

    public void Kill(Transform item)
    {
        // Any selection ends before the effects play.
        if (selected != null)
            Select(false, selected);

        // Objects with Explode blow up with 30 particles each of fire and smoke, and return before
        // the cursor is hidden.
        if (item.GetComponent<Explode>() != null)
        {
            item.GetComponent<Explode>().ExplodeSelf();
            item.Find("Explosion").GetComponent<ParticleSystem>().Emit(30);
            item.Find("Explosion/ExplosionSmoke").GetComponent<ParticleSystem>().Emit(30);

            marker.gameObject.SetActive(false);
            return;
        }

        string partName = "Particles/Blood";
        // Only the exact tag "Guard" uses a direct "Blood" child; other objects use
        // "Particles/Blood".
        if (item.tag == "Guard")
            partName = "Blood";
        
        item.Find(partName).GetComponent<ParticleSystem>().Emit(30);
        
        marker.gameObject.SetActive(false);
        cursorTransform.SetActive(false);
    }

    // Shapeshift from prop and vice versa
    void Shapeshift(bool shift, Transform propSel, int type)
    {
        if (prop != null && type == 1)
        {
            // Return from prop to player

            selected.GetComponent<CharacterMovement>().canMove = true;

            if (shift == false)
            {
                // The puff plays only on a plain revert, since a new shift emits its own below.
                selected.Find("Particles").GetComponent<ParticleSystem>().Emit(20);
            }
            // prop is parented to the character, so its parent holds the hidden H_Male mesh.
            prop.parent.Find("Male01/H_Male").gameObject.SetActive(true);

            Destroy(prop.gameObject);
            prop = null;
        }

        if (guard != null && type == 2)
        {
            // GUARD - shift back to player

            if (shift == false)
            {
                selected.Find("Particles").GetComponent<ParticleSystem>().Emit(20);
            }

            selected.Find("Male01").GetComponentInChildren<SkinnedMeshRenderer>().material = guard;

            guard = null;
        }

        if (shift)
        {
            // Shift over to prop

            source.PlayOneShot(sounds[7]);

            GameObject mesh = null;

            if (type == 1)
            {
                // The copy takes the clicked prop's mesh and rotation, at the character's
                // position, and moves with it as a child.
                mesh = (GameObject)Instantiate(propObj, selected.position, propSel.rotation);
                mesh.GetComponent<SkinnedMeshRenderer>().sharedMesh = propSel.GetComponent<SkinnedMeshRenderer>().sharedMesh;
                mesh.transform.parent = selected;

                selected.Find("Male01").GetComponentInChildren<SkinnedMeshRenderer>().gameObject.SetActive(false);
            }

            if (type == 2)
            {
                // The own material is saved before the guard's replaces it, so a later revert can
                // put it back.
                guard = selected.Find("Male01").GetComponentInChildren<SkinnedMeshRenderer>().material;
                selected.Find("Male01").GetComponentInChildren<SkinnedMeshRenderer>().material = propSel.Find("Guard01").GetComponentInChildren<SkinnedMeshRenderer>().material;
            }

            selected.GetComponent<CharacterMovement>().canMove = false;
            selected.GetComponent<CharacterMovement>().target = null;
            selected.Find("Particles").GetComponent<ParticleSystem>().Emit(20);
            marker.gameObject.SetActive(false);
            if (type == 1)
                prop = mesh.transform;

            // Shifting ends the selection without Select(false), so no deselect sound plays and
            // the outline isn't reset.
            lastSelected = selected;
            selected = null;
        }
    }
    
    // Called when pressing the yellow button, when the member is already selected
    public void SelectChar(GameObject player)
    {
        if (selected != null)
        {
            Select(false, selected);
        }

        // Hover lights the outline and the silhouette camera; Select then sets the outline to the
        // character's own colour.
        Hover(true, player.transform, new Color(0f, 0f, 0.7f, 1f));
        Select(true, player.transform);
        hovered = null;
    }

    // Target player for movement
    void Select(bool sel, Transform hit)
    {
        // Callers only deselect while selected is set.
        if (sel == false)
        {
            // Deselect
            source.PlayOneShot(sounds[2]);

            if (selected.GetComponent<CharacterMovement>() != null)
                selected.GetComponent<CharacterMovement>().target = null;

            // Deselecting a type 2 character also removes its guard disguise.
            if (selected.GetComponent<CharacterMovement>().type == 2)
            {
                Shapeshift(false, selected, 2);
            }

            selected.GetComponentInChildren<SkinnedMeshRenderer>().material.SetColor("_OutlineColor", Color.black);

            lastSelected = selected;
            selected = null;

            marker.gameObject.SetActive(false);
        }
        else
        {
            // Select

            source.PlayOneShot(sounds[0]);
            selected = hit;

            selected.GetComponentInChildren<SkinnedMeshRenderer>().material.SetColor("_OutlineColor", selected.GetComponent<CharacterMovement>().myColor);
        }
    }

    // Display a bright outline around the object on mouse over, and display the Camera30 object
    void Hover(bool sel, Transform hit, Color col)
    {
        // The first child camera is switched on with the "Silhouette Only" shader, loaded from
        // Resources on each call.
        if (sel)
        {
            transform.GetChild(0).GetComponent<Camera>().enabled = true;
            transform.GetChild(0).GetComponent<Camera>().SetReplacementShader(Resources.Load("Silhouette Only") as Shader, "");

            if (hovered != null)
            {
                hovered.GetComponentInChildren<SkinnedMeshRenderer>().material.SetColor("_OutlineColor", Color.black);
            }

            hovered = hit;

            hovered.GetComponentInChildren<SkinnedMeshRenderer>().material.SetColor("_OutlineColor", col);
        }
        else
        {
            // Hiding ignores hit and col and only resets the current hovered outline.
            if (hovered != null)
            {
                hovered.GetComponentInChildren<SkinnedMeshRenderer>().material.SetColor("_OutlineColor", Color.black);

                hovered = null;
            }
        }
    }

    // Music control
    public void Music(Text label)
    {
        if (GameObject.Find("_Music") != null)
        {
            bool on = true;
            // The label text holds the state: "♫" or "♪" means playing, so a click stops the music
            // and shows "ø"; any other text starts it.
            if (label.text == "♫" || label.text == "♪")
                on = false;
            
            if (on)
            {
                GameObject.Find("_Music").GetComponent<MusicScript>().PlayMusic();
                label.text = "♫";
            }
            else
            {
                GameObject.Find("_Music").GetComponent<MusicScript>().StopMusic();
                label.text = "ø";
            }
        }
    }

    public void CloseApp()
    {
        // Quit isn't called in a WebGL build.
        if (Application.platform != RuntimePlatform.WebGLPlayer)
            Application.Quit();
    }

    public void SetQuality(int lvl)
    {
        QualitySettings.SetQualityLevel(lvl, true);
    }

    /// <summary>
    /// Averages every channel, alpha included; an empty array divides by zero and gives NaN
    /// channels.
    /// </summary>
    private static Color CombineColors(params Color[] aColors)
    {
     Color colResult = new Color(0.0f, 0.0f, 0.0f, 0.0f);
 
     foreach (Color col in aColors)
     {
      colResult += col;
     }
 
     colResult /= aColors.Length;
 
     return colResult;
    }

    /// <summary>
    /// Draws the current message in a 200x100 box at the top left while it isn't empty.
    /// </summary>
    void OnGUI()
    {
        // Temporary message
        if (gameMessage != "")
        {
            GUI.skin = skin;
            GUI.Label(new Rect(10, 10, 200, 100), gameMessage);
        }
    }

    /// <summary>
    /// WaitForSeconds uses scaled time, so at time scale 0.3 a 3-second message lasts 10 real
    /// seconds.
    /// </summary>
    IEnumerator Message(string msg, float sec)
    {
        gameMessage = msg;
        yield return new WaitForSeconds(sec);
        gameMessage = "";
    }

}
