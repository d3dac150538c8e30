/*
 * Shapes the opening burst of the particle system on the same object by rescaling every live
 * particle's velocity each frame until a second has passed.
 */
using UnityEngine;

public class ConfettiBehaviour : MonoBehaviour
{
    public AnimationCurve speedCurve;

    private ParticleSystem confetti;
    private float time;


    // Start is called before the first frame update
    void Start()
    {
        confetti = GetComponent<ParticleSystem>();
    }

    // Update is called once per frame
    void Update()
    {
        if (time < 1)
        {
            time += Time.deltaTime;
            int count = confetti.particleCount;
            ParticleSystem.Particle[] particles = new ParticleSystem.Particle[count];
            confetti.GetParticles(particles);
            for (int i = 0; i < particles.Length; i++)
            {
                // Each frame multiplies the already scaled velocity, so the factor compounds,
                // while the curve input runs from 0 to 5 over that second.
                particles[i].velocity = particles[i].velocity * speedCurve.Evaluate(time*5);
            }
            confetti.SetParticles(particles, count);
        }
    }
}
