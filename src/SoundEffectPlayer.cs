using UnityEngine;

/**
 * Sound Effect Player class
 */
public class SoundEffectPlayer : MonoBehaviour {
    private const string GO_NAME = "se_01";
    private const string BACK_NAME = "se_02";
    private const string SELECT_NAME = "se_03";
    private AudioSource _Audio;
    private AudioClip _ClipGo;
    private AudioClip _ClipBack;
    private AudioClip _ClipSelect;
    private static SoundEffectPlayer _Instance;
    
    // Use this for initialization
    void Start () {
        // Uses the AudioSource on this GameObject; the Play methods need it, so they must not be
        // called before Start.
        _Audio = audio;
        _ClipGo = Resources.Load(GO_NAME) as AudioClip;
        _ClipBack = Resources.Load(BACK_NAME) as AudioClip;
        _ClipSelect = Resources.Load(SELECT_NAME) as AudioClip;
    }
    
    /// <summary>
    /// Each play swaps the single source's clip, so a new sound cuts off the one still playing.
    /// </summary>
    public void PlayOnGo(){
        _Audio.clip = _ClipGo;
        _Audio.Play();
    }
    
    public void PlayOnBack(){
        _Audio.clip = _ClipBack;
        _Audio.Play();
    }
    
    public void PlayOnSelect(){
        _Audio.clip = _ClipSelect;
        _Audio.Play();
    }
    
    public static SoundEffectPlayer Singleton(){
        if (_Instance == null)
        {
            _Instance = FindObjectOfType(typeof(SoundEffectPlayer)) as SoundEffectPlayer;
        }
        if (_Instance == null)
        {
            // Fallback when none is in the scene: an object of its own with an audio source,
            // started at once so that the Play methods can be called straight away.
            GameObject go = new GameObject(typeof(SoundEffectPlayer).Name);
            go.AddComponent<AudioSource>();
            _Instance = go.AddComponent<SoundEffectPlayer>();
            _Instance.Start();
        }
        return _Instance;
    }
}
