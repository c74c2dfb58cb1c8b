using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class AudioSettings : MonoBehaviour
{
    public AudioMixer audioMixer;         // AudioMixerコンポーネントをアタッチ
    public Slider bgmSlider;              // BGM音量スライダー
    public Slider seSlider;               // 効果音音量スライダー
    public Slider voiceSlider;            // ボイス音量スライダー

    void Start()
    {
        // 各スライダーにリスナーを登録
        bgmSlider.onValueChanged.AddListener(SetBGMVolume);
        seSlider.onValueChanged.AddListener(SetSEVolume);
        voiceSlider.onValueChanged.AddListener(SetVoiceVolume);
    }

    // BGM音量を設定
    public void SetBGMVolume(float value)
    {
        // Converts the 0–1 slider value to decibels: 1 gives 0 dB, 0.5 about -6 dB, 0.1 gives -20
        // dB.
        // 0 is held at 0.0001 (-80 dB), since the log of 0 is not a volume.
        audioMixer.SetFloat("BGMVolume", Mathf.Log10(Mathf.Max(value, 0.0001f)) * 20);
    }

    // 効果音の音量を設定
    public void SetSEVolume(float value)
    {
        // "SEVolume" must match a parameter exposed on the mixer.
        audioMixer.SetFloat("SEVolume", Mathf.Log10(Mathf.Max(value, 0.0001f)) * 20);
    }

    // ボイスの音量を設定
    public void SetVoiceVolume(float value)
    {
        audioMixer.SetFloat("VoiceVolume", Mathf.Log10(Mathf.Max(value, 0.0001f)) * 20);
    }
}
