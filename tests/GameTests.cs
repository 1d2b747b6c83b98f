/*
 * Each test starts the game fresh, drives it with text commands passed one by one to Game.Command,
 * and checks the outcome in two ways: by the lines Engine.log collects (sounds, particles, scenes,
 * screens, music) and by scene objects looked up by name. Game and Engine are used through static
 * members, so every test shares that state, which is why parallel runs are turned off. The helpers
 * build on each other: Level must run before any level command, and Blast and Disguise are
 * scripted setups that several tests start from.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the game as a player does and drives it with the start's commands.
public class GameTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so each one gets its own prefs file. A save made
	/// in one test therefore cannot make Continue load a later level in another; the save test
	/// counts on this when its first Continue loads nothing.
	/// </summary>
	public GameTests()
	{
		PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "prefs-" + System.Guid.NewGuid());
		Game.Start();
	}

	/// <summary>
	/// Commands run strictly in the given order, so a click right after a "button Select" acts for
	/// the character that button picked.
	/// </summary>
	static void Run(params string[] commands)
	{
		foreach (string c in commands)
			Game.Command(c);
	}

	/// <summary>
	/// Presses Start and then waits long enough for level 01 to load, so later commands act on the
	/// level rather than on the menu.
	/// </summary>
	static void Level() => Run("button Start", "wait 1.1");
	/// <summary>
	/// Matches a whole logged line exactly, not a substring.
	/// </summary>
	static bool Said(string line) => Engine.log.Contains(line);
	/// <summary>
	/// Returns only the newest screen line, so assertions see the current UI text. LINQ's Last
	/// throws if no screen line has been logged yet.
	/// </summary>
	static string Screen() => Engine.log.Last(l => l.StartsWith("screen:"));
	/// <summary>
	/// Tests that expect an object to be gone call GameObject.Find directly and compare the result
	/// with null, instead of using this helper.
	/// </summary>
	static Transform Find(string name) => GameObject.Find(name).transform;
	static Material Body(string name) => Find(name).GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterial;
	/// <summary>
	/// Shows selection state: blue (0,0,1,1) while Blue is selected, black once it is not, and an
	/// all-zero colour on Yellow before it is handed over.
	/// </summary>
	static Color Outline(string name) => Body(name).GetColor("_OutlineColor");
	/// <summary>
	/// Characters keep their animated model under "Male01" and guards under "Guard01", so the
	/// lookup tries both names.
	/// </summary>
	static string Clip(string name) => (Find(name).Find("Male01") ?? Find(name).Find("Guard01")).GetComponent<Animation>().playing;
	static bool Dead(string name) => Clip(name) == "Death";
	static ControlManager Control() => GameObject.Find("Main Camera").GetComponent<ControlManager>();

	/// <summary>
	/// Steps single frames until the line appears or the time runs out, so a test does not depend
	/// on the exact frame a guard reacts. It does not fail on timeout, which is why callers still
	/// assert afterwards.
	/// </summary>
	static void WaitFor(string line, float seconds)
	{
		for (int i = 0; i < seconds / Engine.frameTime && !Said(line); i++)
			Engine.Frame();
	}

	// Blue walks up to the barrel, out of Guard1's sight, and Red blows it up.
	static void Blast() => Run("click -2 0", "click -5 6", "wait 2.2", "button Select Red", "click -5 7.5", "wait 1.6");

	// Red shoots Guard1 down while Green walks up to it; Green takes its clothes.
	static void Disguise() => Run("button Select Green", "click -7 7", "button Select Red", "click -6 10", "wait 3", "button Select Green", "click -6 10");

	[Fact]
	public void ClickSelectsAListedCharacterAndClickingAgainOrCancelDeselects()
	{
		Level();
		Run("click -2 0");
		Assert.True(Said("sound: select"));
		Assert.Equal(new Color(0, 0, 1, 1), Outline("Blue"));
		// A second click on the selected Blue logs the fail sound. Blue only shows black after the
		// pointer moves away and 0.1 s passes.
		Run("click -2 0");
		Assert.True(Said("sound: fail"));
		Run("point 0 0", "wait 0.1");
		Assert.Equal(Color.black, Outline("Blue"));
		Assert.Equal(new Color(0.5f, 1, 0.5f, 1), Outline("Green"));
		// Clicking Yellow before it is handed over selects nothing.
		Run("point 7 0", "wait 0.1", "click 7 0");
		Assert.Equal(new Color(), Outline("Yellow"));
		Run("button Select Red");
		Assert.Equal(new Color(1, 0, 0, 1), Outline("Red"));
		Run("cancel");
		Assert.Equal(Color.black, Outline("Red"));
	}

	[Fact]
	public void ClickOnTheGroundWalksTheSelectedCharacterThereAndPointingDrawsThePath()
	{
		Level();
		Run("click -2 0", "click -6 2", "wait 0.3");
		Assert.True(Said("sound: click"));
		// The marker lands within 0.3 of the clicked ground point, and the path line holds just
		// two points, start and end.
		Assert.True(Vector3.Distance(Find("Marker").position, new Vector3(-6, 0, 2)) < 0.3f);
		Assert.Equal("Walk", Clip("Blue"));
		Assert.Equal(2, Find("Blue").GetComponent<LineRenderer>().positionCount);
		Run("wait 2.5");
		Assert.True(Vector3.Distance(Find("Blue").position, new Vector3(-6, 0, 2)) <= 1);
		Assert.Equal("Idle", Clip("Blue"));
		Vector3 stood = Find("Blue").position;
		// Pointing while idle redraws the path to the pointed spot but leaves Blue where it stood.
		Run("point -6 6", "wait 1");
		var line = Find("Blue").GetComponent<LineRenderer>();
		Assert.Equal(2, line.positionCount);
		Assert.True(Vector3.Distance(line.GetPosition(1), new Vector3(-6, 0, 6)) < 1);
		Assert.Equal(stood, Find("Blue").position);
	}

	[Fact]
	public void TypeOneTurnsIntoAPropInReachAndBackWhenWalked()
	{
		Level();
		// The prop at (-4,3) is in Blue's reach from (-2,0). The shift hides the head mesh, swaps
		// the body mesh to "crate" and emits 20 particles.
		Run("click -2 0", "click -4 3");
		Assert.True(Said("sound: shift"));
		Assert.True(Said("particles: Blue/Particles x20"));
		Assert.False(Find("Blue").Find("Male01/H_Male").gameObject.activeSelf);
		Assert.Equal("crate", Find("Blue").GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh.name);
		Run("click -2 0", "click -2 2");
		Assert.True(Find("Blue").Find("Male01/H_Male").gameObject.activeSelf);
		Assert.Equal("H_Male", Find("Blue").GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh.name);
	}

	[Fact]
	public void TypeTwoTakesADownedOrCopyableGuardsClothesAndDeselectingDropsThem()
	{
		Level();
		// Guard1 is still standing here, so clicking it gives no shift; only after Red downs it
		// does Green take the male02b clothes.
		Run("button Select Green", "click -7 7", "wait 3", "click -6 10");
		Assert.False(Said("sound: shift"));
		Run("button Select Red", "click -6 10", "wait 1.6", "button Select Green", "click -6 10");
		Assert.True(Said("sound: shift"));
		Assert.StartsWith("male02b", Body("Green").name);
		Run("button Select Green", "cancel");
		Assert.StartsWith("male01b", Body("Green").name);
	}

	[Fact]
	public void TypeThreeShootsAGuardInSightAndMovesAgainAfterTheShot()
	{
		Level();
		// For about half a second Red holds the aim clip "Idle2" while Guard1 is still tagged
		// Guard. By 1.6 s the shot has landed.
		Run("button Select Red", "click -6 10", "wait 0.5");
		Assert.Equal("Idle2", Clip("Red"));
		Assert.Equal("Guard", Find("Guard1").tag);
		Run("wait 1.1");
		Assert.Equal("GuardDown", Find("Guard1").tag);
		Assert.Equal("Death", Clip("Guard1"));
		Assert.True(Said("particles: Guard1/Blood x30"));
		Assert.True(Said("sound: death"));
		Assert.Equal("Shoot", Clip("Red"));
		Assert.True(Said("particles: Red/Male01/metarig/Flash x1"));
		Assert.True(Said("particles: Red/Male01/metarig/Flash/Smoke x5"));
		// Reselecting and moving after the shot shows Red is free to walk again.
		Run("wait 1.1", "button Select Red", "click 2 4", "wait 1");
		Assert.True(Find("Red").position.z > 2);
	}

	[Fact]
	public void ShotExplosiveBlowsUpAndKillsGuardsAndCharactersInItsSphere()
	{
		Level();
		Blast();
		Assert.True(Said("sound: explosion"));
		Assert.True(Said("particles: Barrel/Explosion x30"));
		Assert.True(Said("particles: Barrel/Explosion/ExplosionSmoke x30"));
		// The barrel's renderer and collider are both switched off. In this setup Blue stands
		// inside the blast and dies, while Red, further off, lives.
		Assert.False(Find("Barrel").GetComponent<SkinnedMeshRenderer>().enabled);
		Assert.False(Find("Barrel").GetComponent<MeshCollider>().enabled);
		Assert.Equal("GuardDown", Find("Guard1").tag);
		Assert.True(Dead("Blue"));
		Assert.False(Dead("Red"));
	}

	[Fact]
	public void GuardsPatrolBetweenNodesWaitingAtEachAndTurnBackAndForth()
	{
		Level();
		float stood = 0;
		// Stops after 3000 frames, or once Guard3 has stood at x == 6 for 1.4 s and frame 500 has
		// passed. The timer resets to zero whenever Guard3 leaves that x, so only one unbroken
		// wait counts.
		for (int i = 0; i < 3000 && (stood < 1.4f || i <= 500); i++)
		{
			Engine.Frame();
			stood = Find("Guard3").position.x == 6 ? stood + Engine.frameTime : 0;
			// Guard1 faces about 270° at frame 300 and about 90° at frame 500, which shows it
			// turning between its nodes.
			if (i == 300)
				Assert.InRange(Find("Guard1").eulerAngles.y, 260, 280);
			if (i == 500)
				Assert.InRange(Find("Guard1").eulerAngles.y, 80, 100);
		}
		Assert.True(stood >= 1.4f);
	}

	[Fact]
	public void GuardThatSeesACharacterChasesStopsAndShootsIt()
	{
		Level();
		// (0,14) lies in Guard2's sight. Guard2's post is (0,0,20), so z below 19.5 later means it
		// has left the post to chase.
		Run("click -2 0", "click 0 14");
		WaitFor("sound: alert", 6);
		Assert.True(Said("sound: alert"));
		Run("wait 0.5");
		Assert.Contains("[timer back] | [timer]", Screen());
		Run("wait 4");
		Assert.True(Find("Guard2").position.z < 19.5f);
		Assert.True(Vector3.Distance(Find("Guard2").position, Find("Blue").position) < 5);
		Assert.True(Dead("Blue"));
		// After the death the game slows to 0.3, turns on colour correction, takes control away
		// and shows the restart prompt.
		Assert.Equal(0.3f, Time.timeScale);
		Assert.True(Control().GetComponent<ColorCorrectionCurves>().enabled);
		Assert.False(Control().control);
		Assert.Contains("Press 'R' to restart", Screen());
	}

	[Fact]
	public void GuardThatLosesSightWaitsWalksBackAndFacesAsAtTheStart()
	{
		Level();
		Run("click -2 0", "click 0 14");
		WaitFor("sound: alert", 6);
		// Blue retreats to (0,3) out of sight. Guard2 first stands off its post, then walks back
		// and settles within 0.1 of (0,0,20), facing about 180°.
		Run("click 0 3", "wait 2.5");
		float away = Find("Guard2").position.z;
		Assert.True(away < 19.8f);
		Run("wait 2.5");
		Assert.True(Find("Guard2").position.z > away);
		Run("wait 2");
		Assert.True(Vector3.Distance(Find("Guard2").position, new Vector3(0, 0, 20)) <= 0.1f);
		Assert.InRange(Find("Guard2").eulerAngles.y, 175, 185);
		Assert.False(Dead("Blue"));
	}

	[Fact]
	public void ResetRestoresTimeAndReloadsTheLevelWithNewMusic()
	{
		Level();
		Blast();
		// The music object is taken before the restart. Unity's == reports a destroyed object as
		// null, so the check shows the reload replaced it.
		var music = GameObject.Find("_Music");
		Assert.Equal(0.3f, Time.timeScale);
		Run("key R");
		Assert.Equal(1, Time.timeScale);
		Assert.True(Said("sound: restart"));
		// Two "scene: 01" entries: the first load and the reload.
		Assert.Equal(2, Engine.log.Count(l => l == "scene: 01"));
		Assert.True(music == null);
		Assert.NotNull(GameObject.Find("_Music"));
		Assert.False(Dead("Blue"));
	}

	[Fact]
	public void CameraFollowsTheSelectedCharacterDriftsBackAndPansWithRightDrag()
	{
		Level();
		Run("button Select Red", "click 2 8", "wait 4");
		Assert.Equal(0, Find("Main Camera").position.x);
		// The precision argument of 0 compares after rounding to whole units. The camera trails 6
		// units behind Red in z.
		Assert.Equal(Find("Red").position.z - 6, Find("Main Camera").position.z, 0);
		// With nothing selected the camera drifts back below z -5, and a right drag moves it
		// further.
		Run("cancel", "button Select Blue", "cancel", "wait 3");
		Assert.True(Find("Main Camera").position.z < -5);
		Run("drag 0 -10 1");
		Assert.True(Find("Main Camera").position.z < -7.5f);
	}

	[Fact]
	public void ExitLoadsTheNextSceneOnceEveryCharacterIsInside()
	{
		Level();
		Run("button Select Red", "click 3 9", "wait 3", "click 0 20", "wait 2.6");
		Run("button Select Red", "click 2 22", "wait 4.5");
		Vector3 g = Find("Guard3").position;
		// Guard3 is shot where it happens to stand. Invariant formatting keeps '.' as the decimal
		// mark whatever the machine's culture.
		Run(System.FormattableString.Invariant($"click {g.x} {g.z}"), "wait 2.6");
		Assert.Equal("GuardDown", Find("Guard3").tag);
		Run("button Select Blue", "click 4 42", "button Select Green", "click 0 42", "button Select Yellow", "click 0 42", "button Select Red", "click 0 42", "wait 10");
		// Ten seconds after the orders the next scene has not loaded and control is still on. It
		// loads within the next 4 seconds.
		Assert.False(Said("scene: 02"));
		Assert.True(Control().control);
		Run("wait 4");
		Assert.True(Said("scene: 02"));
	}

	[Fact]
	public void PlateOpensItsGateForAGuardsClothesAndClosesWhenLeft()
	{
		Level();
		Disguise();
		Run("button Select Green", "click 6 14", "wait 6");
		Assert.True(Said("sound: gate open"));
		Assert.Equal("plate lit", Find("Plate").GetComponent<Renderer>().sharedMaterial.name);
		// While the gate is open the Gate object cannot be found at all, and the plate shows its
		// lit material.
		Assert.Null(GameObject.Find("Gate"));
		Run("click 6 10", "wait 2");
		Assert.True(Said("sound: gate close"));
		Assert.Equal("plate", Find("Plate").GetComponent<Renderer>().sharedMaterial.name);
		Assert.NotNull(GameObject.Find("Gate"));
	}

	[Fact]
	public void LevelSavesOnLoadAndContinueLoadsTheSaveThroughLevelOne()
	{
		// With a fresh prefs file there is no save, so Continue loads nothing.
		Run("button Continue", "wait 1.1");
		Assert.False(Said("scene: 01"));
		Level();
		Assert.True(Said("screen: Level: 01 (Saved) | ♫"));
		Run("wait 3");
		Assert.Equal("screen: ♫", Screen());
		// Saving "02" before restarting makes the next Continue load a later level.
		Control().GetComponent<SaveLoad>().Save("02");
		Game.Start();
		Run("button Continue");
		Assert.False(GameObject.Find("Main Camera").GetComponent<Button>().interactable);
		Run("wait 1.1");
		Assert.True(Said("screen: Loading level: 02 | ♫"));
		// Continue passes through scene 01 before the saved scene.
		Assert.Equal(new[] { "scene: menu", "scene: 01", "scene: 02" }, Engine.log.Where(l => l.StartsWith("scene:")));
		Assert.True(Said("screen: Level: 02 (Saved) | ♫"));
	}

	[Fact]
	public void MenuMusicPlaysTogglesAndLevelOneMusicLivesOnIntoLaterLevels()
	{
		Assert.True(Said("music: menu music plays"));
		Run("button Music");
		Assert.True(Said("music: menu music paused"));
		// The button text shows "ø" while paused and "♫" while playing; turning it back on logs a
		// second play.
		Assert.Equal("ø", Find("Canvas/Music").GetComponent<Text>().text);
		Run("button Music");
		Assert.Equal("♫", Find("Canvas/Music").GetComponent<Text>().text);
		Assert.Equal(2, Engine.log.Count(l => l == "music: menu music plays"));
		Control().GetComponent<SaveLoad>().Save("02");
		Run("button Continue", "wait 1.1");
		Assert.Equal("level music", GameObject.Find("_Music").GetComponent<AudioSource>().clip.name);
		Assert.Single(Engine.log, "music: level music plays");
		Control().GetComponent<SaveLoad>().Save("01");
		Game.Start();
		Run("button Continue", "wait 1.1");
		// Even with a save of 01, Continue loads 01 twice.
		Assert.Equal(new[] { "scene: menu", "scene: 01", "scene: 01" }, Engine.log.Where(l => l.StartsWith("scene:")));
		// The level music is logged as starting just once.
		Assert.Single(Engine.log, "music: level music plays");
	}

	[Fact]
	public void QualityButtonSetsTheLevelAndQuitEndsTheRun()
	{
		Run("button Quality 3");
		Assert.True(Said("quality: 3"));
		Run("button Quit");
		Assert.True(Engine.quit);
	}

	[Fact]
	public void RadioZoneHandsOverYellowAndDialogueShowsEachMessageInItsPanel()
	{
		Level();
		// Red reaches the radio zone at (5,2). After that, clicking Yellow selects it.
		Run("button Select Red", "click 5 2", "wait 2", "cancel", "click 7 0");
		Assert.True(Said("sound: radio"));
		Assert.Equal(new Color(1, 1, 0, 1), Outline("Yellow"));
		Run("wait 1");
		// Each message lands in its own numbered panel slot and is removed after a delay: slot 0
		// goes before slot 2.
		Assert.Equal("Yellow here. I'll follow you.", Find("Canvas/Panel/2_Dialouge").GetComponent<Text>().text);
		Run("button Select Green", "click 0 7", "wait 5");
		Assert.Equal("Guards ahead. Keep out of their sight.", Find("Canvas/Panel/0_Dialouge").GetComponent<Text>().text);
		Run("wait 2");
		Assert.Null(GameObject.Find("Canvas/Panel/0_Dialouge"));
		Assert.Equal("Green can pass for one of them.", Find("Canvas/Panel/1_Dialouge").GetComponent<Text>().text);
		Run("wait 6");
		Assert.Null(GameObject.Find("Canvas/Panel/2_Dialouge"));
		Assert.Equal(3, Engine.log.Count(l => l == "sound: voice"));
		// Three voices in all, and no error line logged.
		Assert.DoesNotContain(Engine.log, l => l.StartsWith("error:"));
	}

	// The rules the jobs rest on.

	[Fact]
	public void PropBehindAWallFailsAndAPropOutOfReachIsIgnored()
	{
		Level();
		// The prop at (-5,-2) sits behind a wall, so the fail sound plays and Blue keeps its head
		// mesh. Clicking the earlier prop from (3,-3) is out of reach and does nothing.
		Run("click -2 0", "click -5 -2");
		Assert.True(Said("sound: fail"));
		Assert.True(Find("Blue").Find("Male01/H_Male").gameObject.activeSelf);
		Run("click 3 -3", "wait 2.5", "click -4 3");
		Assert.False(Said("sound: shift"));
	}

	[Fact]
	public void ShooterKilledWhileAimingDoesNotFire()
	{
		Level();
		// Red walks into sight at (-3,9.5). The guard kills it before its shot lands, so Guard1
		// stays tagged Guard and no muzzle flash is logged.
		Run("button Select Red", "click -3 9.5");
		WaitFor("sound: alert", 8);
		Run("wait 1", "button Select Red", "click -6 10", "wait 3");
		Assert.True(Dead("Red"));
		Assert.Equal("Guard", Find("Guard1").tag);
		Assert.False(Said("particles: Red/Male01/metarig/Flash x1"));
	}

	[Fact]
	public void GuardDoesNotSeeACharacterOutsideItsConeBeyondItsRangeOrInDisguise()
	{
		Level();
		Disguise();
		int alerts = Engine.log.Count(l => l == "sound: alert");
		Run("button Select Blue", "click 0 11", "button Select Red", "click 7.5 10", "wait 3", "click 7.5 18.5");
		Run("button Select Green", "click 0 15", "wait 6");
		// Red ends within 8 units of Guard2 with no new alert, so neither Red nor the disguised
		// Green was seen.
		Assert.True(Vector3.Distance(Find("Red").position, Find("Guard2").position) < 8);
		Assert.Equal(alerts, Engine.log.Count(l => l == "sound: alert"));
	}

	[Fact]
	public void SetEnabledFiresOnceAndDoorsFilterByTypeAndMaterial()
	{
		Level();
		// Neither Blue nor undisguised Green on the plate opens the gate.
		Run("button Select Blue", "click 6.5 15", "button Select Green", "click 6 14", "wait 5");
		Assert.NotNull(GameObject.Find("Gate"));
		Assert.Equal("plate", Find("Plate").GetComponent<Renderer>().sharedMaterial.name);
		Run("click 0 5.5", "wait 3", "click 0 3", "wait 1.5", "click 0 6.5", "wait 12");
		// Walking back and forth through the dialogue zones still gives only three voices, so each
		// message plays once.
		Assert.Equal(3, Engine.log.Count(l => l == "sound: voice"));
	}
}
