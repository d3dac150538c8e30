/*
 * Acts as a goal trigger. During Action, a player whose team name matches goalOwner who enters it
 * scores for their team, sets off a sound and confetti, and has their move speed doubled.
 */
using UnityEngine;

public class GoalBehaviour : MonoBehaviour
{

    public string goalOwner;
    public GameManager gameMan;
    public SoundMan soundMan;
    public ParticleSystem confetti;

    private void OnTriggerEnter(Collider col)
    {
        if(gameMan.roundState == Rounds.Action)
        {
            PlayerController player = col.GetComponentInParent<PlayerController>();
            if (player != null)
            {
                if (player.teamName == goalOwner)
                {
                    gameMan.Score(player.teamName);
                    soundMan.PlaySFX("score");
                    player.moveSpeed = player.moveSpeed * 2;
                    confetti.Play();
                }
            }
        }
    }
}
