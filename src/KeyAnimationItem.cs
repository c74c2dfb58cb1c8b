/*
 * Describes what a key triggers: VideoClipItem pairs a video with a sound effect, and
 * KeyAnimationItem binds a key to a list of those videos or, by its tooltips, to looping sprite
 * frames with their own sound. The hidden fields at the end hold per-key playback state and the
 * linked FreestyleButton.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Video;

[System.Serializable]
public class VideoClipItem
{
    [Tooltip("再生する動画クリップ")]
    public VideoClip videoClip;

    [Tooltip("動画開始時に再生する効果音 (AudioClip)")]
    public AudioClip soundEffect;
}

[System.Serializable]
public class KeyAnimationItem
{
    [Header("キー設定")]
    [Tooltip("割り当てるキー (単一押しのみ)")]
    public KeyCode key = KeyCode.Q;

    [Header("演出アセット（動画リスト）")]
    [Tooltip("ボタンを押す毎、または順番にループ再生される動画とSEのペアリスト")]
    public List<VideoClipItem> videoItems = new List<VideoClipItem>();

    [Header("演出アセット（PNGスプライト）")]
    [Tooltip("動画リストが空の場合に使用される、ループ再生用PNG連番スプライトの配列")]
    public Sprite[] animationFrames;

    [Tooltip("サムネイル画像（UI表示用。未設定の場合はスプライトの1枚目を使用）")]
    public Sprite thumbnailSprite;

    [Tooltip("アニメーションの基本フレームレート")]
    public float frameRate = 16f;

    [Tooltip("1コマ目に同期してループ再生する効果音 (動画リストが空の場合に使用)")]
    public AudioClip soundEffect;

    [Header("実行時管理用（自動設定）")]
    [HideInInspector] public float timer = 0f;
    [HideInInspector] public int currentFrameIndex = 0;
    [HideInInspector] public int currentVideoIndex = -1;
    [HideInInspector] public int selectedVideoIndex = 0;
    [HideInInspector] public bool isPlaying = false;
    [HideInInspector] public FreestyleButton linkedUiButton;
}
