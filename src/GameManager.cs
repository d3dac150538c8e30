/*
 * Runs the match as a state machine on roundState and moves its own object between camera
 * positions. In PlayRead, a first Start press on any pad begins a warm-up in which FixedUpdate
 * fades the start texts and eases toward the tutorial view. A second press activates one player
 * per connected XInput pad, or AI players when AIFill is on, and heads for the game view. Once
 * there and sandboxTime has passed, ResetRound runs SetupCoroutine through Setup to Action. Goals
 * call Score, whose coroutines enter Score and reset the round, or enter Win, where Start restarts
 * the game.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XInputDotNetPure;

public class GameManager : MonoBehaviour {

    [Header("Teams")]
    public string teamOneName;
    public string teamTwoName;
    public Rounds roundState;
    public int scoreLimit;
    
    /// <summary>
    /// Score per team keyed by team name; only the two names added in Start exist, so every lookup
    /// needs one of them exactly.
    /// </summary>
    private Dictionary<string, int> teams = new Dictionary<string,int>();


    [Space]
    [Header("Players")]
    public PlayerController[] players;
    public Transform frisbee;
    public Transform goodSpawn;
    public Transform badSpawn;
    public int maxPlayers;


    [Space]
    [Header("Texts")]
    public Text scoreText;
    public Text goalText;
    public Text setupText;
    public AnimationCurve scaleCurve;


    [Space]
    [Header("Sound & Music")]
    public SoundMan soundMan;


    private GamepadManager manager;


    [Space]
    [Header("Startup")]
    public Vector3 cameraTopPosition;
    public Vector3 cameraTutorialPosition;
    public Vector3 cameraGamePosition; 
    public float cameraLerpSpeed;
    public Text[] startTexts;
    public bool starting = false;
    public float sandboxTime;
    private float startTimer = 0;
    private float startTextAlpha = 1;
    public bool isTutoring = true;
    public bool AIFill = false;
    public TextMesh AIFillNotice;

    // Use this for initialization
    void Start ()
    {
        // Dictionary.Add throws ArgumentException if both team names are the same.
        teams.Add(teamOneName, 0);
        teams.Add(teamTwoName, 0);
        manager = GamepadManager.Instance;
        transform.position = cameraTopPosition;
        scoreText.gameObject.SetActive(false);
        frisbee.gameObject.SetActive(false);
        isTutoring = true;

        // players must hold at least maxPlayers entries; all stay hidden until the second Start
        // press.
        for(int i = 0; i<maxPlayers; i++)
        {
            players[i].gameObject.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update ()
    {
        if(Input.GetKeyDown("escape"))
        {
            Application.Quit();
        }

        if (roundState == Rounds.PlayRead && !starting)
        {
            frisbee.gameObject.SetActive(false);
            // Pads are addressed from 1 up to ConnectedTotal inclusive, and a Start press on any
            // of them counts.
            for (int i = 1; i <= manager.ConnectedTotal(); i++)
            {
                if (manager.GetGamepad(i).GetButtonDown("Start"))
                {
                    starting = true;
                    soundMan.PlaySFX("catch");

                    if (!soundMan.bgm.isPlaying)
                    {
                        soundMan.bgm.Play();
                    }
                }
            }
        }
        else if( roundState == Rounds.PlayRead)
        {
            // With starting already set, this branch handles the second Start press, which ends
            // the tutorial, and Back, which toggles AI fill.
            for (int i = 1; i <= manager.ConnectedTotal(); i++)
            {
                if (manager.GetGamepad(i).GetButtonDown("Start"))
                {
                    soundMan.PlaySFX("catch");
                    isTutoring = false;
                    for (int j = 0; j < maxPlayers; j++)
                    {
                        // Maps slot j to its XInput index; for j past 3 the index stays
                        // PlayerIndex.One.
                        PlayerIndex index = PlayerIndex.One;
                        switch (j)
                        {
                            case 0:
                                index = PlayerIndex.One;
                                break;
                            case 1:
                                index = PlayerIndex.Two;
                                break;
                            case 2:
                                index = PlayerIndex.Three;
                                break;
                            case 3:
                                index = PlayerIndex.Four;
                                break;
                        }
                        // A slot is shown only if its own pad is connected; with AIFill on, empty
                        // slots are shown anyway and flagged AIControlled.
                        players[j].gameObject.SetActive(GamePad.GetState(index).IsConnected);
                        if (AIFill)
                        {
                            if (!GamePad.GetState(index).IsConnected)
                            {
                                players[j].gameObject.SetActive(true);
                                players[j].AIControlled = true;
                            }
                        }
                    }
                }

                if (manager.GetGamepad(i).GetButtonDown("Back"))
                {
                    AIFill = !AIFill;
                    soundMan.PlaySFX("throw");
                    if (AIFill) { AIFillNotice.text = "AI fill is enabled"; } else { AIFillNotice.text = "AI fill is disabled"; }
                }
            }
        }


        if (roundState == Rounds.Win)
        {
            // In Win, Start on any pad zeroes both scores and begins a fresh round.
            for (int i = 1; i <= manager.ConnectedTotal(); i++)
            {
                if (manager.GetGamepad(i).GetButtonDown("Start"))
                {
                    ResetGame();
                }
            }
        }
    }

    private void FixedUpdate()
    {
        if (roundState == Rounds.PlayRead && starting)
        {

            foreach(Text t in startTexts)
            {
                t.color = new Color(t.color.r, t.color.g, t.color.b, startTextAlpha);
                // The alpha drops once per text inside the loop, so later texts get a lower value
                // than earlier ones in the same call. With three texts it falls by three fixed
                // steps each call.
                startTextAlpha = Mathf.Clamp(startTextAlpha - Time.deltaTime, 0, 1);
            }


            if (isTutoring)
            {
                // Lerp with a fixed factor closes that fraction of the remaining gap per step: at
                // 0.1 the camera covers 10% of what is left and never lands exactly on the target.
                transform.position = Vector3.Lerp(transform.position, cameraTutorialPosition, cameraLerpSpeed);
            }
            else
            {

                transform.position = Vector3.Lerp(transform.position, cameraGamePosition, cameraLerpSpeed);


                // Arrival counts once every coordinate shares the target's whole-number floor or
                // ceiling, so a coordinate reached from below arrives too.
                if (Mathf.Floor(transform.position.x) == Mathf.Floor(cameraGamePosition.x) || Mathf.Ceil(transform.position.x) == Mathf.Ceil(cameraGamePosition.x))
                {
                    if (Mathf.Floor(transform.position.y) == Mathf.Floor(cameraGamePosition.y) || Mathf.Ceil(transform.position.y) == Mathf.Ceil(cameraGamePosition.y))
                    {
                        if (Mathf.Floor(transform.position.z) == Mathf.Floor(cameraGamePosition.z) || Mathf.Ceil(transform.position.z) == Mathf.Ceil(cameraGamePosition.z))
                        {
                            scoreText.gameObject.SetActive(true);
                            UpdateUI();
                            // Inside FixedUpdate Time.deltaTime is the fixed step, so startTimer
                            // counts seconds spent at the game view.
                            startTimer += Time.deltaTime;
                            if (startTimer > sandboxTime)
                            {
                                // Clearing starting ends this branch, and the start texts get full
                                // alpha back before they are hidden.
                                starting = false;
                                foreach (Text t in startTexts)
                                {
                                    t.color = new Color(t.color.r, t.color.g, t.color.b, 1);
                                    t.gameObject.SetActive(false);
                                }

                                frisbee.gameObject.SetActive(true);
                                startTimer = 0f;
                                // No team is passed, so the disc goes to the default spot.
                                ResetRound();
                            }

                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// A name missing from teams makes the indexer throw KeyNotFoundException, and the win branch
    /// fires only when the count equals scoreLimit exactly.
    /// </summary>
    public void Score(string _teamName)
    {
        teams[_teamName]++;
        if(teams[_teamName] == scoreLimit)
        {
            StartCoroutine(WinFeedback(_teamName));
        }
        else
        {

            StartCoroutine(GoalFeedback(_teamName));
        }
        // StartCoroutine runs each feedback coroutine up to its first yield at once, so roundState
        // is already Score or Win here and UpdateUI shows scores.
        UpdateUI();
    }

    void UpdateUI()
    {
        if (roundState == Rounds.PlayRead)
        {
            scoreText.text = "warming up";
        }
        else
        {
            string[] texts =new string[2];
            // A team at scoreLimit - 1 or above is wrapped in a rich-text color tag; with
            // scoreLimit 5, a score of 4 is highlighted.
            if (teams[teamOneName] >= (scoreLimit-1))
            {
                texts[0] = "<color=#FF9A9AFF>" + teams[teamOneName] + "</color>";
            }
            else
            {
                texts[0] = teams[teamOneName].ToString();
            }

            if (teams[teamTwoName] >= (scoreLimit-1))
            {
                texts[1] = "<color=#FF9A9AFF>" + teams[teamTwoName] + "</color>";
            }
            else
            {
                texts[1] = teams[teamTwoName].ToString();
            }
            // Team two's score is shown first, then team one's.
            scoreText.text =  texts[1] + " - " + texts[0];
        }
    }

    IEnumerator SetupCoroutine()
    {
        roundState = Rounds.Setup;
        yield return new WaitForSeconds(0.5f);
        setupText.gameObject.SetActive(true);
        setupText.rectTransform.localScale = new Vector3(0, 0, 1);
        setupText.text = "READY?";
        float scaleTime = 0;
        // The loop ends only when the scale reaches (1, 1, 1). Unity's Vector3 comparison allows a
        // tiny tolerance, but scaleCurve must still settle at 1 or this coroutine never leaves
        // Setup.
        while (setupText.rectTransform.localScale != new Vector3(1,1,1))
        {
            float scale = scaleCurve.Evaluate(scaleTime);
            setupText.rectTransform.localScale = new Vector3(scale, scale, 1);
            scaleTime += Time.deltaTime;
            yield return null;
        }
        yield return new WaitForSeconds(1);
        setupText.rectTransform.localScale = new Vector3(0, 0, 1);
        setupText.text = "GO!";
        scaleTime = 0;
        while (setupText.rectTransform.localScale != new Vector3(1, 1, 1))
        {
            float scale = scaleCurve.Evaluate(scaleTime);
            setupText.rectTransform.localScale = new Vector3(scale, scale, 1);
            scaleTime += Time.deltaTime;
            yield return null;
        }

        soundMan.PlaySFX("startRound");
        // Goals count only from here on, since GoalBehaviour checks for Action.
        roundState = Rounds.Action;
        yield return new WaitForSeconds(0.5f);
        setupText.gameObject.SetActive(false);
    }

    IEnumerator GoalFeedback(string _teamName)
    {
        // Leaving Action stops further goals counting until the next round reaches Action.
        roundState = Rounds.Score;
        yield return new WaitForSeconds(1f);
        goalText.gameObject.SetActive(true);
        goalText.rectTransform.localScale = new Vector3(0,0,1);
        goalText.text = _teamName +" SCORE !";
        float scaleTime = 0;
        while (goalText.rectTransform.localScale !=new Vector3(1,1,1))
        {
            float scale = scaleCurve.Evaluate(scaleTime);
            goalText.rectTransform.localScale = new Vector3(scale,scale,1);
            scaleTime += Time.deltaTime;
            yield return null;
        }
        soundMan.PlaySFX("endRound");
        yield return new WaitForSeconds(2f);
        goalText.gameObject.SetActive(false);
        // Passing the team name makes ResetRound place the disc at that team's spawn.
        ResetRound(_teamName);
    }
    IEnumerator WinFeedback(string _teamName)
    {
        // Win has no reset of its own: Update waits for Start, and FrisbeeBehaviour skips its
        // off-screen reset in this state.
        roundState = Rounds.Win;
        yield return new WaitForSeconds(1f);
        goalText.gameObject.SetActive(true);
        goalText.rectTransform.localScale = new Vector3(0,0,1);
        goalText.text = _teamName +" WIN !";
        soundMan.PlaySFX("win");
        float scaleTime = 0;
        while (goalText.rectTransform.localScale !=new Vector3(1,1,1))
        {
            float scale = scaleCurve.Evaluate(scaleTime);
            goalText.rectTransform.localScale = new Vector3(scale,scale,1);
            scaleTime += Time.deltaTime;
            yield return null;
        }
    }

    public void ResetRound(string _teamName = null)
    {
        // A player whose fakeFrisbee is active drops it, its realFrisbee regains gravity, and its
        // speed returns to originSpeed.
        foreach (PlayerController player in players)
        {
            player.transform.position = player.originPos;
            if (player.fakeFrisbee.activeSelf)
            {
                player.fakeFrisbee.SetActive(false);
                player.realFrisbee.useGravity = true;
                player.moveSpeed = player.originSpeed;
            }
        }

        frisbee.gameObject.SetActive(true);
        // Detaches the disc from any holder and stops it before placing it.
        frisbee.parent = null;
        frisbee.gameObject.GetComponent<Rigidbody>().velocity = new Vector3();
        // teamOneName maps to goodSpawn and teamTwoName to badSpawn, so after team two scores, the
        // disc appears at badSpawn.
        if (_teamName == teamOneName)
        {
            frisbee.position = goodSpawn.position;
        }
        else if (_teamName == teamTwoName)
        {
            frisbee.position = badSpawn.position;
        }
        else // On a un null si c'est envoyé par le frisbee
        {
            frisbee.position = new Vector3(-11.5f,0f,0f);
        }

        // The coroutine sets Setup before its first yield, so the UpdateUI below shows scores
        // rather than the warm-up text.
        StartCoroutine(SetupCoroutine());

        UpdateUI();
    }

    public void ResetGame()
    {
        goalText.gameObject.SetActive(false);
        // Scores are zeroed before ResetRound, so the refreshed UI shows 0 - 0.
        teams[teamTwoName] = 0;
        teams[teamOneName] = 0;
        ResetRound();
        UpdateUI();
    }
}
