/*
 * Builds the game's scene in code: it resets the engine, gives fresh pads, then adds the camera,
 * sound, disc, four camera edges, four player slots with labels, the game manager and two goals.
 * Each AddComponent callback sets inspector values before Awake runs. Build order matters: the
 * disc's body exists before players take it as realFrisbee, the players array is filled before the
 * manager gets it, and the manager exists before the goals link to it. Wait, Press, Enter and
 * PutDisc do the host's share of a frame: they run frames or send the messages physics would.
 */
using UnityEngine;
using UnityEngine.UI;
using XInputDotNetPure;

// The game's scene, made in code as Unity would load it, with inspector values that let the game be played.
// The example and the tests share it.
public class Scene
{
    /// <summary>
    /// Wait counts whole frames of this length.
    /// </summary>
    public const float FrameTime = 0.02f;
    public readonly GameManager game;
    public readonly FrisbeeBehaviour disc;
    public readonly PlayerController[] players = new PlayerController[4];
    public readonly FollowPlayer[] labels = new FollowPlayer[4];
    public readonly GoalBehaviour[] goals = new GoalBehaviour[2];

    public Scene()
    {
        // Clears objects and keys left by an earlier Scene, so each test or run starts from an
        // empty world; the next line gives four disconnected pads.
        Engine.Reset();
        GamePad.pads = new GamePadState[4];
        new GameObject("Gamepads").AddComponent<GamepadManager>();
        GameObject cameraObject = new GameObject("Main Camera");
        cameraObject.AddComponent<Camera>();

        GameObject sound = new GameObject("Sound");
        // PlaySFX finds a clip by comparing names, so these strings are the names the game plays
        // effects by.
        SoundMan soundMan = sound.AddComponent<SoundMan>(s => s.clips = new[] { "catch", "throw", "score", "startRound", "endRound", "win" }.Select(Clip).ToArray());
        soundMan.bgm = sound.AddComponent<AudioSource>(a => a.clip = Clip("music"));
        soundMan.sfx = sound.AddComponent<AudioSource>();

        GameObject discObject = new GameObject("Frisbee");
        Rigidbody body = discObject.AddComponent<Rigidbody>();
        disc = discObject.AddComponent<FrisbeeBehaviour>(f =>
        {
            f.rb = body;
            f.outTimerLimit = 1;
            // 1 << 8 selects layer 8 only, the layer Edge puts its boxes on, so a Raycast with
            // this mask sees nothing but the camera edges.
            f.cameraEdges = new LayerMask { value = 1 << 8 };
            f.SFXSource = discObject.AddComponent<AudioSource>();
            f.BGSSource = discObject.AddComponent<AudioSource>(a => a.clip = Clip("flight"));
            f.groundedSFX = Clip("ground");
            f.impactSFX = Clip("impact");
        });

        // Just inside the game view, which is 32 by 18 around (-11.5, 0.5) in x and z.
        Edge(new Vector3(-27, 0, 0.5f), new Vector3(0.5f, 10, 18));
        // The right edge spans x 3.75 to 4.25, so a ray cast back from beyond it stops at x 4.25.
        Edge(new Vector3(4, 0, 0.5f), new Vector3(0.5f, 10, 18));
        Edge(new Vector3(-11.5f, 0, -8), new Vector3(32, 10, 0.5f));
        Edge(new Vector3(-11.5f, 0, 9), new Vector3(32, 10, 0.5f));

        string[] teams = { "RED", "BLUE" };
        for (int i = 0; i < 4; i++)
        {
            GameObject slot = new GameObject("Player " + (i + 1));
            // Even slots stand at x -20 and odd ones at -3; the first two are at z -4 and the last
            // two at z 4, so slot 0 starts at (-20, 0, -4). Teams alternate by i % 2, making slots
            // 0 and 2 RED.
            slot.transform.position = new Vector3(i % 2 == 0 ? -20 : -3, 0, i < 2 ? -4 : 4);
            slot.AddComponent<BoxCollider>();
            GameObject held = new GameObject("Held frisbee");
            held.transform.parent = slot.transform;
            held.SetActive(false);
            players[i] = slot.AddComponent<PlayerController>(p =>
            {
                p.teamName = teams[i % 2];
                // Awake runs after this callback and copies 6 into originSpeed.
                p.moveSpeed = 6;
                p.fakeFrisbee = held;
                p.realFrisbee = body;
            });
            // The label is a UI object, so its transform is a RectTransform.
            labels[i] = new GameObject("Label " + (i + 1), true).AddComponent<FollowPlayer>(f =>
            {
                f.target = slot.transform;
                f.offset = new Vector3(0, 0.05f, 0);
            });
        }

        game = cameraObject.AddComponent<GameManager>(g =>
        {
            g.teamOneName = teams[0];
            g.teamTwoName = teams[1];
            g.scoreLimit = 3;
            g.players = players;
            g.frisbee = discObject.transform;
            g.goodSpawn = new GameObject("Red spawn").transform;
            g.goodSpawn.position = new Vector3(-20, 0, 0);
            g.badSpawn = new GameObject("Blue spawn").transform;
            g.badSpawn.position = new Vector3(-3, 0, 0);
            g.maxPlayers = 4;
            g.scoreText = Text("Score", true);
            g.goalText = Text("Goal", false);
            g.setupText = Text("Setup", false);
            // Rises linearly from 0 at 0 s to 1 at 0.3 s and stays flat after; at 0.1 s it gives
            // 0.333.
            g.scaleCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.3f, 1));
            g.soundMan = soundMan;
            g.cameraTopPosition = new Vector3(-11.5f, 40.5f, 60.5f);
            g.cameraTutorialPosition = new Vector3(-11.5f, 40.5f, 30.5f);
            g.cameraGamePosition = new Vector3(-11.5f, 20.5f, 0.5f);
            g.cameraLerpSpeed = 0.1f;
            g.startTexts = new[] { Text("DISC", true), Text("Two teams, one disc", true), Text("Press Start", true) };
            g.sandboxTime = 2;
            g.AIFillNotice = new GameObject("AI fill notice").AddComponent<TextMesh>(t => t.text = "AI fill is disabled");
        });

        for (int i = 0; i < 2; i++)
        {
            GameObject goal = new GameObject(teams[i] + " goal");
            ParticleSystem confetti = new GameObject(teams[i] + " confetti").AddComponent<ParticleSystem>(p =>
            {
                // Each Play replaces the particles with 3 that all move at 10 straight up.
                p.burstCount = 3;
                p.burstVelocity = new Vector3(0, 10, 0);
            });
            // Runs from 0.9 at 0 s to 1 at 5 s; at 0.1 s it is 0.9 + 0.1 × 0.1 / 5 = 0.902.
            confetti.gameObject.AddComponent<ConfettiBehaviour>(c => c.speedCurve = new AnimationCurve(new Keyframe(0, 0.9f), new Keyframe(5, 1)));
            // Playing now means particles exist before the first frame.
            confetti.Play();
            goals[i] = goal.AddComponent<GoalBehaviour>(g =>
            {
                g.goalOwner = teams[i];
                g.gameMan = game;
                g.soundMan = soundMan;
                g.confetti = confetti;
            });
        }
    }

    /// <summary>
    /// Builds a new array on each read: score, goal and setup texts, then the start texts in order.
    /// </summary>
    public Text[] Texts => new[] { game.scoreText, game.goalText, game.setupText }.Concat(game.startTexts).ToArray();

    public void Wait(float seconds)
    {
        // The half-frame margin absorbs drift from adding 0.02 repeatedly: Wait(0.1) runs 5
        // frames, Wait(1) runs 50, and Wait(0) runs none.
        for (float t = 0; t < seconds - FrameTime / 2; t += FrameTime)
        {
            Engine.Frame(FrameTime);
        }
    }

    // A button held down for one frame, then let go for one.
    public void Press(int pad, string button)
    {
        // The pressed frame lets GetButtonDown see the change. The released frame clears it, so a
        // later Press counts again.
        SetButton(pad, button, ButtonState.Pressed);
        Engine.Frame(FrameTime);
        SetButton(pad, button, ButtonState.Released);
        Engine.Frame(FrameTime);
    }

    // The physics reports triggers for active bodies only.
    public void Enter(int player, int goal)
    {
        if (players[player].gameObject.activeSelf)
        {
            // The goal receives the player's box collider as the trigger's argument.
            goals[goal].gameObject.SendMessage("OnTriggerEnter", players[player].GetComponent<BoxCollider>());
        }
    }

    public void PutDisc(Vector3 position, Vector3 velocity)
    {
        disc.transform.position = position;
        disc.rb.velocity = velocity;
        // One frame lets the scripts react to the new position and velocity.
        Engine.Frame(FrameTime);
    }

    private static void SetButton(int pad, string button, ButtonState state)
    {
        // Any name other than "Start" sets Back.
        if (button == "Start") GamePad.pads[pad - 1].Buttons.Start = state;
        else GamePad.pads[pad - 1].Buttons.Back = state;
    }

    public static ParticleSystem.Particle[] Particles(ParticleSystem system)
    {
        // The array is sized to the current count, so GetParticles copies every particle.
        ParticleSystem.Particle[] particles = new ParticleSystem.Particle[system.particleCount];
        system.GetParticles(particles);
        return particles;
    }

    private static AudioClip Clip(string name) => new AudioClip { name = name };

    private static void Edge(Vector3 position, Vector3 size)
    {
        // Layer 8 is the layer selected by the disc's cameraEdges mask.
        GameObject edge = new GameObject("Camera edge") { layer = 8 };
        edge.transform.position = position;
        edge.AddComponent<BoxCollider>(b => b.size = size);
    }

    private static Text Text(string name, bool active)
    {
        // A UI object whose text is its own name; the active flag sets whether it starts visible.
        Text text = new GameObject(name, true).AddComponent<Text>(t => t.text = name);
        text.gameObject.SetActive(active);
        return text;
    }
}
