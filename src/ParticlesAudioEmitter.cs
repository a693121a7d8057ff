/*
 * Plays sounds when the attached particle system's count changes between frames: a drop plays the
 * death clip and a rise plays the birth clip.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(ParticleSystem))]
public class ParticlesAudioEmitter : MonoBehaviour
{
    public AudioClip OnBirthSound;
    public AudioClip OnDeathSound;
    private int _numberOfParticles;
    /// <summary>
    /// -1 means unlimited; a positive value counts down with each sound played, and 0 silences that
    /// clip.
    /// </summary>
    public int MaxDeathSounds = -1;
    public int MaxBirthSounds = -1;
    private ParticleSystem emitter;
    private AudioSource audioSource;


    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        emitter = GetComponent<ParticleSystem>();
    }

    // Update is called once per frame
    void Update()
    {
        if (OnBirthSound == null && OnDeathSound == null)
            return;

        int numberOfParticles = emitter.particleCount;
        // At most one sound plays per frame however many particles changed, so going from 10 to 4
        // plays a single death sound.
        if (numberOfParticles < _numberOfParticles && OnDeathSound != null)
        {
            if(MaxDeathSounds == -1)
                audioSource.PlayOneShot(OnDeathSound);
            else if(MaxDeathSounds > 0)
            {
                audioSource.PlayOneShot(OnDeathSound);
                MaxDeathSounds--;
            }
        }
        else if (numberOfParticles > _numberOfParticles && OnBirthSound != null)
        {
            if (MaxBirthSounds == -1)
                audioSource.PlayOneShot(OnBirthSound);
            else if (MaxBirthSounds > 0)
            {
                audioSource.PlayOneShot(OnBirthSound);
                MaxBirthSounds--;
            }
        }
        // The count is stored every frame, even when no sound plays, so the next comparison uses
        // the latest count.
        _numberOfParticles = numberOfParticles;
    }
}
