/*
 * Holds a player slot's team, speed and disc links. Awake copies the inspector's position and
 * speed into originPos and originSpeed, which keep the values the slot started with.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    public string teamName;
    public float moveSpeed;
    public float originSpeed;
    public Vector3 originPos;
    public GameObject fakeFrisbee;
    public Rigidbody realFrisbee;
    public bool AIControlled;

    void Awake()
    {
        originPos = transform.position;
        originSpeed = moveSpeed;
    }
}
