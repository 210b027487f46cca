using System;
using System.IO;
using UnityEngine;
using Calbezo;

public class AudioPlayer4c : MonoBehaviour
{
	public static AudioPlayer4c Singleton()
	{
		if (_Instance == null) { _Instance = FindObjectOfType(typeof(AudioPlayer4c)) as AudioPlayer4c; }
		return _Instance;
	}

	private static AudioPlayer4c _Instance;

	private enum StepStatus { None, Pause, FadingIn, FadingOut, Play }

	private StepStatus _Step = StepStatus.None;
	private VConfig _Config = null;
	private AudioSource _Audio = null;
	private AudioClip _FileClip = null;
	private AudioClip _ResClip = null;
	private AudioDownload _Download = new AudioDownload();
	private float _FixedFrame = 30.0f;
	private float _DeltaVolumeIn = 0.05f;
	private float _DeltaVolumeOut = 0.05f;
	private VLog _Log = VLog.Singleton();

	/// <summary>
	/// Turns a fade time in seconds into a volume change per FixedUpdate. With a 0.02 s fixed
	/// timestep (50 frames a second) and SecIn set to 4, the step is 1/(50*4) = 0.005, so a fade
	/// from 0 to 1 takes 200 steps.
	/// </summary>
	public float SecIn { get { return 1.0f / (_FixedFrame * _DeltaVolumeIn); } set { _DeltaVolumeIn = 1.0f / (_FixedFrame * value); } }
	public float SecOut { get { return 1.0f / (_FixedFrame * _DeltaVolumeOut); } set { _DeltaVolumeOut = 1.0f / (_FixedFrame * value); } }

	public void SetConfig(VConfig config)
	{
		_Config = config;
		_Download.SetConfig(config);
	}

	void Start()
	{
		// This must run before SecIn and SecOut are assigned, so the steps use the real fixed rate
		// instead of the default of 30.
		_FixedFrame = 1.0f / (Time.fixedDeltaTime);
		_Audio = audio;
		SecIn = 4.0f;
		SecOut = 5.0f;
	}

	public string GetAudioFiles()
	{
		// Needs SetConfig first. Returns full paths of the mp3 files, joined by newlines after the
		// prefix.
		string[] files = Directory.GetFiles(_Config.TempDir, "*.mp3");
		return "audio_files=" + string.Join(Environment.NewLine, files);
	}

	public void Play(string path)
	{
		ArticleSound sound = null;
		// A null path becomes a null sound, which makes the private overload unload the current
		// clip.
		if (path != null) { sound = new ArticleSound(){ Name=path }; }
		Play(sound);
	}

	private void Play(ArticleSound sound)
	{
		try
		{
			if (_Config == null) { return; }

			if (sound == null)
			{
				Unload();
				return;
			}

			Load(sound);
			// Load returns false when the same clip is already attached. Volume and step are still
			// reset here, so playing the current name again only restores full volume.
			_Audio.volume = 1.0f;
			_Step = StepStatus.Play;
		}
		catch (Exception ex)
		{
			_Log.Error = "AudioPlayer.Play(): " + ex.Message + "@ " + ex.StackTrace;
		}
	}

	public void Unload()
	{
		_Audio.Stop();
		_FileClip = null;
		// Only a resource clip is released with UnloadAsset. A file clip is just dereferenced.
		if (_ResClip != null) { Resources.UnloadAsset(_ResClip); }
		_ResClip = null;
		_Audio.clip = null;
		// The None state keeps FixedUpdate idle until the next Play.
		_Step = StepStatus.None;
	}

	private bool Load(ArticleSound sound)
	{
		if (sound == null) { return false; }
		//	リソースでロードする為に拡張子は必ず消しておく
		string name = Path.GetFileNameWithoutExtension(sound.Name);
		// A file clip is renamed to the same stripped name below, so this comparison works for
		// clips from either source. A clip that is loaded but not yet attached does not count as a
		// match, so it is loaded again.
		if(_Audio.clip != null && _Audio.clip.name == name)
		{
			//	ひとつ前の奴と同じデータなので終了
			return false;
		}

		Unload();
		string memo = "Load(): " + sound.Name;

		// リソースの場合
		_ResClip = Resources.Load(name) as AudioClip;
		// A resource wins over a file of the same name. If neither exists, both fields stay null
		// and FixedUpdate keeps polling with nothing to attach.
		if (_ResClip == null)
		{
			// ファイルの場合
			_FileClip = _Download.Load(sound.Name);
			if (_FileClip != null) { _FileClip.name = name; }
		}

		// Logs and returns true even when neither source produced a clip.
		_Log.Info = memo;
		return true;
	}

	void FixedUpdate()
	{
		if (_Step == StepStatus.None) { return; }

		// While no clip is attached, each fixed step only checks readiness and skips the fading
		// logic.
		if (_Audio.clip == null)
		{
			if (_ResClip != null && _ResClip.isReadyToPlay) { _Audio.clip = _ResClip; }
			else if (_FileClip != null && _FileClip.isReadyToPlay) { _Audio.clip = _FileClip; }
			if (_Audio.clip != null) { _Audio.Play(); }
			return;
		}

		//	クロスフェードを再生する部分
		if (_Step == StepStatus.FadingOut)
		{
			// With SecOut at 5 and 50 fixed frames a second, the step is 0.004, so full volume
			// reaches zero after 250 steps, and Unload then resets everything.
			_Audio.volume -= _DeltaVolumeOut;
			if (_Audio.volume <= 0.0f) { Unload(); }
		}
		else if (_Step == StepStatus.FadingIn)
		{
			_Audio.volume += _DeltaVolumeIn;
			if (_Audio.volume >= 1.0f) { _Step = StepStatus.Play; }
		}
	}


	private class ArticleSound
	{
		public string Name;
	}

	/// <summary>
	/// Keeps only the latest WWW request and disposes the previous one before starting a new one.
	/// </summary>
	private class AudioDownload
	{
		private WWW _Www = null;
		private VConfig _Config = null;
		private VLog _Log = VLog.Singleton();

		public void SetConfig(VConfig config)
		{
			_Config = config;
		}

		public AudioClip Load(string name)
		{
			try
			{
				if (_Config == null) { return null; }
				if (_Www != null) { _Www.Dispose(); }

				string filename = Path.Combine(_Config.TempDir, name);
				// A missing file returns null without logging.
				if(!File.Exists(filename)) { return null; }

				//	path == "file:///foo/f1/hoge.mp3"
				string protocol = "file://";
				string path = protocol + filename;

				_Log.Info ="AudioDownload.Load(): path=" + path;
				_Www = new WWW(path);
				// The argument false requests a non-3D clip. The clip may not be ready yet, which
				// is why the player polls isReadyToPlay.
				return _Www.GetAudioClip(false);
			}
			catch (Exception ex)
			{
				_Log.Error = "AudioDownload.Load(): name=" + name
							+ " err=" + ex.Message
							+ " stack=" + ex.StackTrace;
				return null;
			}
		}
	}
}
