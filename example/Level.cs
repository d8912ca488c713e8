// The scene's part, built in code: the level, the player, the camera, the game manager and an NPC.
using System.Collections;
using RootMotion.Dynamics;
using UnityEngine;

public static class Level
{
    // Each platform: x and y of its top, its width, and its extra children ("NewJumpForce/8", "JumpForce/9").
    // Make builds a path of objects and places the first of them.
    static readonly (float x, float y, float width, string[] extras)[] _platforms =
    {
        (0, 0, 3, new[] { "SpawnPoint" }),
        (8, 1, 3, new string[0]),
        (16, 1, 3, new[] { "SpawnPoint", "NewJumpForce/8" }),
        (22, 0, 2, new[] { "JumpForce/9" }),
        (30, 2, 3, new string[0]),
        (38, 2, 4, new[] { "LevelEnd" }),
    };

    static GameObject Make(string path, Transform parent, float x = 0, float y = 0, float z = 0)
    {
        GameObject first = null;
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

    // Builds the scene in a fresh engine and returns the player.
    public static PlayerControllerScript Build()
    {
        Engine.Reset();
        var jumpPlaces = Make("Level/JumpPlaces", null).transform.Find("JumpPlaces");
        for (int i = 0; i < _platforms.Length; i++)
        {
            var (x, y, width, extras) = _platforms[i];
            var platform = Make(i.ToString(), jumpPlaces, x, y).transform;
            var landing = Make("Landing", platform);
            var box = landing.AddComponent<BoxCollider>();
            box.center = new Vector3(0, -0.5f, 0);
            box.size = new Vector3(width, 1, 2);
            landing.layer = i == 0 ? 11 : 9;
            landing.tag = i == 0 ? "Finish" : i == _platforms.Length - 1 ? "LevelEnd" : "DeathCollider";
            if (i > 0) Make("Zone", platform).AddComponent<ParticleSystem>();
            Make("CameraPos/" + (60 - i), platform, 0, 3, -12);
            foreach (var extra in extras) Make(extra, platform);
        }
        var ground = Make("Ground", null, 20, -6);
        ground.tag = "DeathCollider";
        var groundBox = ground.AddComponent<BoxCollider>();
        groundBox.center = new Vector3(0, -0.5f, 0);
        groundBox.size = new Vector3(200, 1, 20);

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

        var root = Make("Player", null, 0, 0.5f);
        root.transform.eulerAngles = new Vector3(0, 90, 0);
        var character = Make("Character", root.transform);
        var throwingPoints = Make("ThrowingPoints", character.transform, 0, 1);
        Make("Arrow", throwingPoints.transform, 0, 1).AddComponent<SpriteRenderer>();
        var hipsTarget = Make("HipsTarget", character.transform, 0, 0.5f);
        var puppetObject = Make("PuppetMaster", root.transform);
        puppetObject.transform.localEulerAngles = new Vector3(0, -90, 0);
        var hips = Make("Hips", puppetObject.transform, 0, 0.5f);
        hips.transform.localEulerAngles = new Vector3(0, 0, 270);
        hips.AddComponent<CapsuleCollider>();
        var puppetMaster = puppetObject.AddComponent<PuppetMaster>();
        puppetMaster.targetRoot = character.transform;
        puppetMaster.muscles = new[] { new Muscle { rigidbody = hips.AddComponent<Rigidbody>(), target = hipsTarget.transform } };

        character.AddComponent<Animator>();
        character.AddComponent<AudioSource>();
        character.AddComponent<Rigidbody>();
        character.AddComponent<CapsuleCollider>();
        var player = character.AddComponent<PlayerControllerScript>();
        player._clips = new AudioClip[8];
        string[] clipNames = { "jump", "landing", "trick", "hit 1", "hit 2", "hit 3", "hit 4", "fall" };
        for (int i = 0; i < clipNames.Length; i++) player._clips[i] = AudioClip.Create(clipNames[i], 22050, 1, 44100, false);
        player._hips = puppetMaster.muscles[0].rigidbody;
        player._whatIsGround = (1 << 9) | (1 << 11);
        player._throwingPointsTransform = throwingPoints.transform;
        player._puppetMaster = puppetMaster;
        player._jumpFX = Make("JumpFX", character.transform).AddComponent<ParticleSystem>();
        player._landingFX = Make("LandingFX", character.transform).AddComponent<ParticleSystem>();
        player._maxThrowingForce = 10;
        player._torqueForce = 12;

        // The hips' FSM graph: a fall or a tipped platform kills the player, who respawns a second later.
        var fsm = hips.AddComponent<PlayMakerFSM>();
        System.Action death = () =>
        {
            player._isDead = true;
            player.HideJumpArrow();
            player.SetParentToNull();
            player.PlayHitSound(true);
            fsm.StartCoroutine(DeathAfter(player, 1f));
        };
        fsm.actions["ALWAYS DEATH"] = death;
        fsm.actions["DeathCollider"] = death;
        fsm.actions["Finish"] = () => player.PlayHitSound();
        fsm.actions["LevelEnd"] = player.PlayLandingSound;
        return player;
    }

    static IEnumerator DeathAfter(PlayerControllerScript player, float seconds)
    {
        yield return new WaitForSeconds(seconds);
        player.Death();
    }
}
