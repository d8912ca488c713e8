// The scene's part, built in code: the level, the player, the camera, the game manager and an NPC.
using System.Collections;
using RootMotion.Dynamics;
using UnityEngine;

public static class Level
{
    // Each platform: x and y of its top, its width, and its extra children.
    static readonly (float x, float y, float width, string[] extras)[] _platforms =
    {
        (0, 0, 3, new[] { "SpawnPoint" }), (8, 1, 3, new string[0]), (16, 1, 3, new[] { "SpawnPoint", "NewJumpForce/8" }),
        (22, 0, 2, new[] { "JumpForce/9" }), (30, 2, 3, new string[0]), (38, 2, 4, new[] { "LevelEnd" }),
    };

    // Makes the objects of a path, each under the one before, and places the first.
    static GameObject Make(string path, Transform parent, float x = 0, float y = 0, float z = 0)
    {
        GameObject first = null;
        // Each name becomes an object under the one before it, and the first is returned, so
        // "Level/JumpPlaces" yields Level holding JumpPlaces.
        foreach (var name in path.Split('/'))
        {
            var made = new GameObject(name);
            made.transform.SetParent(parent, false);
            parent = made.transform;
            first = first ?? made;
        }
        first.transform.localPosition = new Vector3(x, y, z);
        return first;
    }

    static GameObject Box(GameObject made, float width, float depth)
    {
        var box = made.AddComponent<BoxCollider>();
        // Centre −0.5 and height 1 put the box's top at its object's y: platform 1 at (8, 1) with
        // width 3 gets a box over x 6.5 to 9.5 and y 0 to 1.
        box.center = new Vector3(0, -0.5f, 0);
        box.size = new Vector3(width, 1, depth);
        return made;
    }

    // Builds the scene in a fresh engine and returns the player.
    public static PlayerControllerScript Build()
    {
        // Reset marks every earlier object destroyed and zeroes time, log and mouse, so Build can
        // run again.
        Engine.Reset();
        var jumpPlaces = Make("Level/JumpPlaces", null).transform.GetChild(0);
        for (int i = 0; i < _platforms.Length; i++)
        {
            var (x, y, width, extras) = _platforms[i];
            // Platforms are named by index, 0 to 5, under JumpPlaces, which lets Program find the
            // current one from _currentJumpPlace.
            var platform = Make(i.ToString(), jumpPlaces, x, y).transform;
            var landing = Box(Make("Landing", platform), width, 2);
            // Both Landing layers, 11 and 9, are in _whatIsGround below; the Ground slab's layer 0
            // is not.
            landing.layer = i == 0 ? 11 : 9;
            // The tag is the event the hips' FSM gets on landing here: Finish on platform 0,
            // LevelEnd on platform 5 and DeathCollider on the four between.
            landing.tag = i == 0 ? "Finish" : i == _platforms.Length - 1 ? "LevelEnd" : "DeathCollider";
            if (i > 0) Make("Zone", platform).AddComponent<ParticleSystem>();
            // The child of CameraPos is named 60 minus the index, so platform 0 gets 60 and
            // platform 5 gets 55.
            Make("CameraPos/" + (60 - i), platform, 0, 3, -12);
            foreach (var extra in extras) Make(extra, platform);
        }
        // Its top at y −6 and its span of x −80 to 120 lie below every platform.
        Box(Make("Ground", null, 20, -6), 200, 20).tag = "DeathCollider";

        var camera = Make("Main Camera", null, 0, 3, -12);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraControllerScript>();
        var gifButton = Make("GifButton", null);
        gifButton.SetActive(false);
        Make("GameManager", null).AddComponent<GameManager>()._gifButton = gifButton;
        var npc = Make("NPC", null, -3, 0);
        npc.AddComponent<Animator>();
        npc.AddComponent<NormalNPCScript>()._statesCount = 3;

        // The player faces +x; its puppet is turned back so that the hips spin about the world's z.
        var root = Make("Player", null, 0, 0.5f);
        root.transform.eulerAngles = new Vector3(0, 90, 0);
        var character = Make("Character", root.transform);
        var throwingPoints = Make("ThrowingPoints/Arrow", character.transform, 0, 1).transform;
        throwingPoints.GetChild(0).localPosition = new Vector3(0, 1, 0);
        throwingPoints.GetChild(0).gameObject.AddComponent<SpriteRenderer>();
        var puppetMaster = Make("PuppetMaster/Hips", root.transform).AddComponent<PuppetMaster>();
        puppetMaster.transform.localEulerAngles = new Vector3(0, -90, 0);
        var hips = puppetMaster.transform.GetChild(0);
        hips.localEulerAngles = new Vector3(0, 0, 270);
        hips.gameObject.AddComponent<CapsuleCollider>();
        puppetMaster.targetRoot = character.transform;
        // In this host the puppet holds the hips' body at HipsTarget, half a unit above the
        // character, while it is active and fully pinned.
        puppetMaster.muscles = new[] { new Muscle { rigidbody = hips.gameObject.AddComponent<Rigidbody>(), target = Make("HipsTarget", character.transform, 0, 0.5f).transform } };

        character.AddComponent<Animator>();
        character.AddComponent<AudioSource>();
        character.AddComponent<Rigidbody>();
        character.AddComponent<CapsuleCollider>();
        var player = character.AddComponent<PlayerControllerScript>();
        // Each clip is 22050 samples at 44100 Hz, half a second, which is how long
        // AudioSource.isPlaying stays true after each one here.
        player._clips = System.Array.ConvertAll(new[] { "jump", "landing", "trick", "hit 1", "hit 2", "hit 3", "hit 4", "fall" },
            name => AudioClip.Create(name, 22050, 1, 44100, false));
        player._hips = puppetMaster.muscles[0].rigidbody;
        // Value 2560: exactly the two Landing layers.
        player._whatIsGround = (1 << 9) | (1 << 11);
        player._throwingPointsTransform = throwingPoints;
        player._puppetMaster = puppetMaster;
        player._jumpFX = Make("JumpFX", character.transform).AddComponent<ParticleSystem>();
        player._landingFX = Make("LandingFX", character.transform).AddComponent<ParticleSystem>();
        player._maxThrowingForce = 10;
        player._torqueForce = 12;

        // The hips' FSM graph: a fall or a tipped platform kills the player, who respawns a second later.
        var fsm = hips.gameObject.AddComponent<PlayMakerFSM>();
        // Physics sends OnCollisionEnter only when the hips enter a box they were not already on,
        // so resting on a box fires its event once.
        fsm.actions["ALWAYS DEATH"] = fsm.actions["DeathCollider"] = () =>
        {
            player._isDead = true;
            player.HideJumpArrow();
            player.SetParentToNull();
            player.PlayHitSound(true);
            // The coroutine belongs to the FSM, so deactivating the hips or anything above them
            // within the second stops it, and Death is then never called.
            fsm.StartCoroutine(DeathAfter(player, 1f));
        };
        fsm.actions["Finish"] = () => player.PlayHitSound();
        fsm.actions["LevelEnd"] = player.PlayLandingSound;
        return player;
    }

    static IEnumerator DeathAfter(PlayerControllerScript player, float seconds)
    {
        // Each frame is 1/60 s, so this resumes on the 60th frame after the death action.
        yield return new WaitForSeconds(seconds);
        player.Death();
    }
}
