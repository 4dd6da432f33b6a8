/*
 * Keeps one persistent audio manager that plays sound effects through a rotating pool of
 * AudioSources and looping music chosen by scene name. The first Awake claims the static instance,
 * builds the pool and survives scene loads, while later copies destroy their GameObject. Play
 * looks up a SoundEvent by the SoundType's integer value and applies its mixer, spatial blend,
 * volume and pitch before a one-shot.
 */
using UnityEngine;
using UnityEngine.Audio;

[RequireComponent (typeof(AudioSource))]
public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;

    [SerializeField] private SoundsSO SO;
    [SerializeField] private AudioSource musicSource;
    
    /// <summary>
    /// Pool size is read once in Awake. Pitch and volume set on a source also affect one-shots
    /// still sounding on it, so rotating through several sources keeps recent sounds from being
    /// changed.
    /// </summary>
    [SerializeField] int poolSize = 10;
    private AudioSource[] pool;
    private int poolIndex;
    private float musicVolume = 1f;
    private float sfxVolume = 1f;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            CreatePool();
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnEnable()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        // Scene names select clips from the MUSIC event: the menu uses 0, the main scene 1 and the
        // end scene 2. Any other scene leaves the current music playing.
        if (scene.name == "MainMenu")
        {
            PlayMusic(SoundType.MUSIC, 0);
        }
        else if (scene.name == "MainScene")
        {
            PlayMusic(SoundType.MUSIC, 1);
        }
        else if (scene.name == "EndScene")
        {
            PlayMusic(SoundType.MUSIC, 2);
        }
    }
  

    private void CreatePool()
    {
        pool = new AudioSource[poolSize];

        for (int i = 0; i < poolSize; i++)
        {
            AudioSource s = gameObject.AddComponent<AudioSource>();
            s.playOnAwake = false;
            pool[i] = s;
        }
    }

    private AudioSource GetSource()
    {
        // The index advances before it is read, so with 10 sources the first call returns pool[1]
        // and the tenth wraps to pool[0].
        poolIndex = (poolIndex + 1) % pool.Length;
        return pool[poolIndex];
    }

    public static void Play(SoundType type, int index = 0, bool random = true, AudioSource customSource = null, float volume = 1f)
    {
        // Missing setup or an out-of-range type plays nothing and reports no error.
        if (Instance == null || Instance.SO == null || Instance.SO.sounds == null) return;


        int id = (int)type;
        if (id < 0 || id >= Instance.SO.sounds.Length) return;

        SoundEvent s = Instance.SO.sounds[id];

        if (s == null || s.clips == null || s.clips.Length == 0) return;

        // When random is true, index is ignored and the integer Random.Range excludes the upper
        // bound.
        AudioClip clip = s.clips[random? Random.Range(0, s.clips.Length): index];

        // A caller-supplied source bypasses the pool and gets its settings overwritten.
        AudioSource src = customSource ?? Instance.GetSource();

        src.outputAudioMixerGroup = s.mixer;

        src.spatialBlend = s.spatialBlend;

        // An event volume of 0.8 with a call volume of 0.5 and sfxVolume 1 gives 0.4.
        src.volume = s.volume * volume * Instance.sfxVolume;

        src.pitch = s.randomPitch? Random.Range(s.pitchMin, s.pitchMax) : 1f;

        src.PlayOneShot(clip);
    }

    public static void PlayMusic(SoundType type, int index = 0)
    {
        SoundEvent s = Instance.SO.sounds[(int)type];
        if (s.clips.Length == 0) return;

        AudioClip clip = s.clips[index];

        Instance.musicSource.outputAudioMixerGroup = s.mixer;

        Instance.musicSource.clip = clip;
        Instance.musicSource.loop = true;
        Instance.musicSource.volume = s.volume * Instance.musicVolume;
        Instance.musicSource.Play();
    }

    public void SetMusicVolume(float value)
    {
        musicVolume = value;
        // This uses the same formula as PlayMusic, so the new volume is heard at once.
        if (musicSource != null) musicSource.volume = SO.sounds[(int)SoundType.MUSIC].volume * value;
    }

    public void SetSFXVolume(float value)
    {
        // Only later Play calls pick this up.
        sfxVolume = value;
    }
}
