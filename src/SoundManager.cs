using UnityEngine;

/// <summary>
/// Singleton that holds the game's clips and plays them through the AudioSource on its GameObject.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public AudioClip move;
    public AudioClip explode;
    public AudioClip error;
    public AudioClip miao;
    public AudioClip levelup;

    public static SoundManager Instance { get; private set; }

    private AudioSource audioSource;

    void Awake()
    {
        if (Instance != null)
        {
            DestroyImmediate(Instance.gameObject);
        }
        Instance = this;

        DontDestroyOnLoad(this.gameObject);

        audioSource = GetComponent<AudioSource>();
    }

    /// <summary>
    /// Plays the clip once at the volume given, when isPlay is set.
    /// </summary>
    public void PlaySound(AudioClip clip, bool isPlay, float volume)
    {
        if (isPlay)
        {
            audioSource.PlayOneShot(clip, volume);
        }
    }
}
