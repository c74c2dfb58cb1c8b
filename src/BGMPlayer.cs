/*
 * Plays one looping music track, chosen from an inspector list, through an AudioSource that can be
 * routed to a mixer group. Awake prepares the source before Start fills the dropdown and hooks the
 * dropdown and slider to SelectTrack and SetVolume. Options are added in list order, so a dropdown
 * index is also the trackList index. Play loads the current track on first use, and SelectTrack
 * swaps the clip while keeping the play state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using System.Collections.Generic;

[System.Serializable]
public class BGMTrack
{
    [Tooltip("UI上に表示する曲名")]
    public string trackName;

    [Tooltip("再生する楽曲ファイル (AudioClip)")]
    public AudioClip audioClip;
}

[RequireComponent(typeof(AudioSource))]
public class BGMPlayer : MonoBehaviour
{
    [Header("楽曲リスト")]
    [Tooltip("自作曲と表示名のリスト")]
    public List<BGMTrack> trackList = new List<BGMTrack>();

    [Header("オーディオ設定")]
    [Tooltip("出力先の AudioMixerGroup（インスペクターでアタッチ）")]
    public AudioMixerGroup outputMixerGroup;

    [Header("UIコンポーネント（uGUI）")]
    [Tooltip("曲選択用ドロップダウン（Dropdownコンポーネント）")]
    public Dropdown trackDropdown;

    [Tooltip("音量調整用スライダー（Sliderコンポーネント）")]
    public Slider volumeSlider;

    private AudioSource audioSource;
    private int currentTrackIndex = 0;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        audioSource.loop = true; // ループ再生を有効化

        // Inspectorで設定されたMixer Groupを適用
        if (outputMixerGroup != null)
        {
            audioSource.outputAudioMixerGroup = outputMixerGroup;
        }
    }

    void Start()
    {
        InitializeUI();
    }

    // --- UI の初期化 ---
    private void InitializeUI()
    {
        // ドロップダウン（楽曲選択）
        if (trackDropdown != null)
        {
            trackDropdown.ClearOptions();

            List<string> options = new List<string>();
            foreach (var track in trackList)
            {
                // Entries without a display name show the clip's asset name instead.
                options.Add(string.IsNullOrEmpty(track.trackName) ? track.audioClip.name : track.trackName);
            }
            trackDropdown.AddOptions(options);

            trackDropdown.onValueChanged.AddListener(SelectTrack);
        }

        // スライダー（音量調整）
        if (volumeSlider != null)
        {
            volumeSlider.minValue = 0f;
            volumeSlider.maxValue = 1f;
            // The slider starts at the source's current volume so the handle matches what is
            // heard, and its 0–1 range is the range of AudioSource.volume.
            volumeSlider.value = audioSource.volume;
            volumeSlider.onValueChanged.AddListener(SetVolume);
        }
    }

    // --- 再生 / 停止 ---
    public void Play()
    {
        if (trackList.Count == 0) return;

        // Until a track is selected the clip is empty, so the first Play loads currentTrackIndex,
        // which starts at 0.
        if (audioSource.clip == null)
        {
            ChangeTrack(currentTrackIndex);
        }
        audioSource.Play();
    }

    public void Stop()
    {
        audioSource.Stop();
    }

    // --- 楽曲切り替え ---
    public void SelectTrack(int index)
    {
        if (index < 0 || index >= trackList.Count) return;

        currentTrackIndex = index;
        // The play state is read before the clip changes so that only music that was already
        // playing restarts on the new track; a stopped player stays stopped.
        bool wasPlaying = audioSource.isPlaying;

        ChangeTrack(currentTrackIndex);

        if (wasPlaying)
        {
            audioSource.Play();
        }
    }

    public void SetVolume(float volume)
    {
        audioSource.volume = volume;
    }

    private void ChangeTrack(int index)
    {
        if (index >= 0 && index < trackList.Count)
        {
            audioSource.clip = trackList[index].audioClip;
        }
    }
}
