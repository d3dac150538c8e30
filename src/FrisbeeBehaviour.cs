/*
 * Runs the disc's per-frame behaviour. While the disc moves, it faces along its velocity and a
 * looping flight sound follows its speed. When it comes to rest, one landing or impact sound
 * plays. If it leaves the camera view, it is snapped back along its rear direction onto a collider
 * in the cameraEdges layers, and snapping pauses until a coroutine sees it in view again. If it
 * stays out of view longer than outTimerLimit, the GameManager on the main camera resets the
 * round.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FrisbeeBehaviour : MonoBehaviour {
    private GameManager gameMan;
    private Vector3 viewPos;
    public LayerMask cameraEdges;

    public Rigidbody rb;
    public float outTimerLimit;
    private float outTimer;

    [Space]
    [Header("Sound")]
    public AudioSource SFXSource;
    public AudioSource BGSSource;
    public AudioClip groundedSFX;
    public AudioClip impactSFX;
    private bool grounded=false;

    private bool shouldCheck = true;
    private bool firstFrame=true;

    void Start()
    {
        rb.velocity = Vector3.zero;
        gameMan = Camera.main.GetComponent<GameManager>();
    }

    void Update()
    {
        // Sums the absolute components instead of taking the length: velocity (3, 0, -4) gives 7,
        // not 5.
        float speed = Mathf.Abs(rb.velocity.x) + Mathf.Abs(rb.velocity.y) + Mathf.Abs(rb.velocity.z);

        if (rb.velocity != Vector3.zero && speed>0.1f)
        {
            transform.rotation = Quaternion.LookRotation(rb.velocity);
            grounded = false;
            if (!BGSSource.isPlaying)
            {
                BGSSource.Play();
            }
            // Pitch and volume both cap at 1 from speed 40 upward, so a speed of 20 gives 0.5.
            BGSSource.pitch = Mathf.Min(1f, speed/40);
            BGSSource.volume = Mathf.Min(1f, speed / 40);
        }
        else if (!firstFrame)
        {
            // grounded lets the stop sound play once per halt, and firstFrame keeps it silent when
            // the disc starts at rest.
            if (!grounded)
            {
                if(transform.position.y < -1)
                {
                    SFXSource.PlayOneShot(groundedSFX);
                }
                else
                {
                    SFXSource.PlayOneShot(impactSFX);
                }
                BGSSource.Stop();
                grounded = true;
            }
        }

        firstFrame = false;


        viewPos = Camera.main.WorldToViewportPoint(transform.position);
        if (shouldCheck)
        {
            if (viewPos.x < 0 || viewPos.x > 1 || viewPos.y < 0 || viewPos.y > 1)
            {
                Debug.DrawLine(transform.position, - transform.forward * 500, Color.red);
                RaycastHit hit;

                if (Physics.Raycast(transform.position, - transform.forward, out hit, 500, cameraEdges))
                {
                    transform.position = new Vector3(hit.point.x, transform.position.y, hit.point.z);
                    StartCoroutine(WaitUntilInScreen());
                    shouldCheck = false;
                }
            }
        }


        // If the disc stays off screen for more than outTimerLimit seconds without a break, the
        // round resets with no scoring team, unless the game is won.
        if (viewPos.x < 0 || viewPos.x > 1 || viewPos.y < 0 || viewPos.y > 1)
        {
            outTimer += Time.deltaTime;
            if (outTimer > outTimerLimit && gameMan.roundState != Rounds.Win)
            {
                outTimer = 0;
                gameMan.ResetRound();
            }
        }
        else
        {
            outTimer = 0;
        }
    }

    private void OnCollisionEnter()
    {
        SFXSource.PlayOneShot(impactSFX);
    }

    /// <summary>
    /// Polls viewPos, which Update refreshes every frame, so snapping resumes only once the disc is
    /// on screen again.
    /// </summary>
    IEnumerator WaitUntilInScreen()
    {
        while (viewPos.x < 0 || viewPos.x > 1 || viewPos.y < 0 || viewPos.y > 1)
        {
            yield return null;
        }

        shouldCheck = true;
    }
}
