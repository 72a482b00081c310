using UnityEngine;

/// <summary>
/// Persistent singleton that owns one looping music source and one source for one-shot effects.
/// </summary>
public class AudioController : MonoBehaviour
{
    // Singleton
    public static AudioController Instance { get; private set; }

    [Header("Настройки аудио")]
    [SerializeField] private AudioSource musicSource;
    [SerializeField] private AudioSource sfxSource;
    [SerializeField] private float musicFadeDuration = 1.5f;
    [SerializeField] private float sfxVolume = 1.0f;
    [SerializeField] private float musicVolume = 1.0f;

    private AudioClip currentMusic;
    private Coroutine currentFadeCoroutine;

    private void Awake()
    {
        // Singleton pattern
        if (Instance == null)
        {
            // Only the first instance is kept, and it survives scene loads.
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
            // The duplicate returns before it can add AudioSources to an object that is being
            // destroyed.
            return;
        }

        // Создаем AudioSources если не назначены
        if (musicSource == null)
        {
            // A source is created only when none is assigned in the inspector.
            musicSource = gameObject.AddComponent<AudioSource>();
            musicSource.loop = true;
            musicSource.playOnAwake = false;
        }

        if (sfxSource == null)
        {
            sfxSource = gameObject.AddComponent<AudioSource>();
            sfxSource.loop = false;
            sfxSource.playOnAwake = false;
        }

        // Начальные громкости
        musicSource.volume = 0f;
        sfxSource.volume = sfxVolume;
    }

    public void PlayPhaseMusic(AudioClip musicClip)
    {
        if (musicClip == null)
        {
            return;
        }

        // Если такая же музыка уже играет
        if (currentMusic == musicClip && musicSource.isPlaying)
        {
            // Asking for the clip that is already playing does not restart it.
            return;
        }

        currentMusic = musicClip;

        // Останавливаем предыдущее затухание
        if (currentFadeCoroutine != null)
        {
            // Stop the old fade first, or two coroutines would write the volume in the same
            // frames.
            StopCoroutine(currentFadeCoroutine);
        }

        // Начинаем плавное затухание и новую музыку
        currentFadeCoroutine = StartCoroutine(FadeMusic(musicClip));
    }

    public void PlaySFX(AudioClip clip, float volumeScale = 1.0f)
    {
        if (clip == null)
        {
            return;
        }

        // volumeScale multiplies the stored sfxVolume, e.g. 0.8 * 0.5 = 0.4.
        sfxSource.PlayOneShot(clip, sfxVolume * volumeScale);
    }

    public void PlaySFXAtPosition(AudioClip clip, Vector3 position, float volumeScale = 1.0f)
    {
        if (clip == null)
        {
            return;
        }

        // Создаем временный источник звука в позиции
        GameObject tempAudio = new GameObject("TempAudio");
        tempAudio.transform.position = position;
        AudioSource tempSource = tempAudio.AddComponent<AudioSource>();
        
        tempSource.clip = clip;
        tempSource.volume = sfxVolume * volumeScale;
        // Fully 3D with linear rolloff, so the sound is silent beyond 50 units.
        tempSource.spatialBlend = 1f; // 3D звук
        tempSource.rolloffMode = AudioRolloffMode.Linear;
        tempSource.maxDistance = 50f;
        tempSource.Play();

        // Удаляем после воспроизведения
        Destroy(tempAudio, clip.length);
    }

    public void StopMusic()
    {
        if (currentFadeCoroutine != null)
        {
            StopCoroutine(currentFadeCoroutine);
        }
        currentFadeCoroutine = StartCoroutine(FadeOutMusic());
    }

    public void SetMusicVolume(float volume)
    {
        // A running fade keeps writing the volume every frame, and a fade-in ends at this value.
        musicVolume = Mathf.Clamp01(volume);
        musicSource.volume = musicVolume;
    }

    public void SetSFXVolume(float volume)
    {
        // Only later PlaySFX and PlaySFXAtPosition calls use the new value.
        sfxVolume = Mathf.Clamp01(volume);
    }

    public bool IsMusicPlaying => musicSource.isPlaying;
    public AudioClip GetCurrentMusic => currentMusic;

    /// <summary>
    /// Fade-out lowers the volume by startVolume per musicFadeDuration, so it lasts about
    /// musicFadeDuration. Fade-in raises it by 1 per musicFadeDuration up to musicVolume. With
    /// startVolume 0.6, musicVolume 0.6 and a duration of 1.5, fade-out runs at 0.4/s for 1.5 s and
    /// fade-in at about 0.67/s for 0.9 s.
    /// </summary>
    private System.Collections.IEnumerator FadeMusic(AudioClip newClip)
    {
        float startVolume = musicSource.volume;

        // Затухание текущей музыки
        while (musicSource.volume > 0)
        {
            musicSource.volume -= startVolume * Time.deltaTime / musicFadeDuration;
            yield return null;
        }

        // Останавливаем и меняем клип
        musicSource.Stop();
        musicSource.clip = newClip;
        musicSource.Play();

        // Нарастание новой музыки
        while (musicSource.volume < musicVolume)
        {
            musicSource.volume += Time.deltaTime / musicFadeDuration;
            yield return null;
        }

        // The last step can overshoot, so the volume is snapped back to exactly musicVolume.
        musicSource.volume = musicVolume;
    }

    private System.Collections.IEnumerator FadeOutMusic()
    {
        float startVolume = musicSource.volume;

        while (musicSource.volume > 0)
        {
            musicSource.volume -= startVolume * Time.deltaTime / musicFadeDuration;
            yield return null;
        }

        musicSource.Stop();
        musicSource.volume = 0;
    }

    private void OnDestroy()
    {
        // Only the registered instance clears the reference, so destroying a duplicate leaves the
        // live singleton in place.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
