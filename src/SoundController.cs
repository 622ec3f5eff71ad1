/*
 * Keeps one persistent SoundController that fades its AudioSource volume toward MusicVolume each
 * frame and plays sound effects as one-shots at SFXVolume. Both volumes are read from stored
 * preferences, defaulting to 0.5, and written back whenever they are set. Static helpers go
 * through Instance, which creates the object on first use if none is in the scene.
 */
using System.Collections;
using UnityEngine;
using Object = System.Object;

[RequireComponent(typeof(AudioSource))]
public class SoundController : MonoBehaviour
{
    private const float kFadeRate = 0.5f;

    private float _targetMusicVolume;
    private float _sfxVolume;

	private static SoundController instance = null;

	public static SoundController Instance
	{
		get {
			if (instance == null)
			{
				// AddComponent runs Awake at once, which registers this instance and keeps it
				// across scene loads.
				instance = new GameObject("_SoundController").AddComponent<SoundController>();
				instance.audio.volume = 0.0f;
				
                instance.MusicVolume = CryptoPlayerPrefs.GetFloat("USER_PREF_MUSIC_VOLUME", 0.5f);
                instance.SFXVolume = CryptoPlayerPrefs.GetFloat("USER_PREF_SFX_VOLUME", 0.5f);
			}

			return instance;
		}
	}

    public float MusicVolume
    {
        get
        {
            return this._targetMusicVolume;
        }
        set
        {
            this._targetMusicVolume = value;
            // Every set is saved immediately, including the loads done in Awake.
            CryptoPlayerPrefs.SetFloat("USER_PREF_MUSIC_VOLUME", value);
        }
    }

    public float SFXVolume
    {
        get
        {
            return this._sfxVolume;
        }
        set
        {
            this._sfxVolume = value;
            CryptoPlayerPrefs.SetFloat("USER_PREF_SFX_VOLUME", value);
        }
    }

    void Update()
    {
        // kFadeRate is in volume per second: 0 to 0.5 takes one second.
        // The 0.01 dead band stops jitter around the target.
        float volumeDiffernece = _targetMusicVolume - SoundController.instance.audio.volume;

        if (volumeDiffernece > 0.01f)
        {
            SoundController.instance.audio.volume += Time.deltaTime * kFadeRate;
        }
        else if (volumeDiffernece < -0.01f)
        {
            SoundController.instance.audio.volume -= Time.deltaTime * kFadeRate;
        }
    }

    void Awake()
    {
        // A second copy destroys its own GameObject and leaves the first in place.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;

        // Music starts silent so that Update fades it in.
        instance.audio.volume = 0.0f;
        instance.MusicVolume = CryptoPlayerPrefs.GetFloat("USER_PREF_MUSIC_VOLUME", 0.5f);
        instance.SFXVolume = CryptoPlayerPrefs.GetFloat("USER_PREF_SFX_VOLUME", 0.5f);
        DontDestroyOnLoad(this.gameObject);
    }

	public static void PlayMusic(string file){
		
	}

	public static void PlayFile(string file){
        // The path is relative to a Resources folder; PlaySFX adds the Audio/SFX/ prefix.
        Instance.audio.PlayOneShot((AudioClip)Resources.Load(file), Instance.SFXVolume);
	}

    public static void PlayClip(AudioClip clip) {
        Instance.audio.PlayOneShot(clip, Instance.SFXVolume);
    }

    public static void PlaySFX(string castSfx) {
        Instance.audio.PlayOneShot((AudioClip)Resources.Load("Audio/SFX/" + castSfx), Instance.SFXVolume);
    }

    public static IEnumerator PlaySFXAfterDelay(string sfxFileName, float delay)
    {
        // The clip is loaded before the wait so the lookup happens at call time, while the volume
        // is read after it. This must be run through StartCoroutine, and the delay is in scaled
        // seconds.
        var justMakingSureAudioClipCanBeFound = (AudioClip)Resources.Load("Audio/SFX/" + sfxFileName);

        yield return new WaitForSeconds(delay);

        Instance.audio.PlayOneShot(justMakingSureAudioClipCanBeFound, Instance.SFXVolume);
    }
}
