/*
 * Gives the game one shared player for short interface sounds. The first instance to start becomes
 * Instance, and each Play method fires its clip through PlayOneShot, so overlapping sounds do not
 * cut each other off.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SystemAudio : MonoBehaviour
{
    public static SystemAudio Instance;

    public AudioSource Audio;

    public AudioClip Cursor;
    public AudioClip Cancel;
    public AudioClip Success;
    public AudioClip Buzzer;
    public AudioClip Cash;

    // Use this for initialization
    void Start()
    {
        if (Instance != null)
        {
            // Only this extra component is destroyed; its game object and AudioSource stay.
            Destroy(this);
            return;
        }

        Instance = this;
        Audio = GetComponent<AudioSource>();
    }

    public void PlayCursor()
    {
        Audio.PlayOneShot(Cursor);
    }

    public void PlayCancel()
    {
        Audio.PlayOneShot(Cancel);
    }

    public void PlaySuccess()
    {
        Audio.PlayOneShot(Success);
    }

    public void PlayBuzzer()
    {
        Audio.PlayOneShot(Buzzer);
    }

    public void PlaySuccessBuy()
    {
        Audio.PlayOneShot(Cash);
    }

    public void PlayOneShot(AudioClip clip)
    {
        Audio.PlayOneShot(clip);
    }
}
