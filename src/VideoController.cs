/*
 * Plays the OP or ED clip through a VideoPlayer from two buttons. The clip is assigned and
 * prepared first, playback starts once preparation completes, and the UI container is hidden
 * during playback. The container is restored when the video reaches its end. The end handler is
 * attached in Start and a prepare handler on each request, and OnDestroy detaches both.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI; // ← UI(Button)を使うために必要！

public class VideoController : MonoBehaviour
{
    [Header("参照の設定")]
    [SerializeField]
    [Tooltip("動画を再生するためのVideoPlayer")]
    private VideoPlayer videoPlayer;

    [SerializeField]
    [Tooltip("再生時に非表示にしたいUI（ボタン群など）を入れる親オブジェクト")]
    private GameObject uiContainer;

    [Header("動画ファイル (VideoClip)")]
    [SerializeField]
    private VideoClip opVideoClip;

    [SerializeField]
    private VideoClip edVideoClip;

    [Header("ボタンの参照")]
    [SerializeField]
    private Button opButton;

    [SerializeField]
    private Button edButton;


    void Start()
    {
        // 動画再生が終わったときのイベントを登録
        if (videoPlayer != null)
        {
            // loopPointReached fires when playback reaches the end of the clip, and OnVideoEnd
            // then hides the player and shows the UI again.
            videoPlayer.loopPointReached += OnVideoEnd;
        }

        // ボタンのクリックイベントを登録
        if (opButton != null)
        {
            opButton.onClick.AddListener(PlayOP);
        }

        if (edButton != null)
        {
            edButton.onClick.AddListener(PlayED);
        }
    }

    void OnDestroy()
    {
        if (videoPlayer != null)
        {
            videoPlayer.loopPointReached -= OnVideoEnd;
            videoPlayer.prepareCompleted -= OnVideoPrepared;
        }
    }

    /// <summary>
    /// OPボタンが押された時の処理
    /// </summary>
    public void PlayOP()
    {
        PlayVideo(opVideoClip);
    }

    /// <summary>
    /// EDボタンが押された時の処理
    /// </summary>
    public void PlayED()
    {
        PlayVideo(edVideoClip);
    }

    /// <summary>
    /// 指定されたVideoClipを再生する
    /// </summary>
    private void PlayVideo(VideoClip clip)
    {
        if (videoPlayer == null || clip == null)
        {
            Debug.LogWarning("VideoPlayer または VideoClip がセットされていません。");
            return;
        }

        // 先読み完了時のイベントを登録
        videoPlayer.prepareCompleted -= OnVideoPrepared; // 重複登録防止
        videoPlayer.prepareCompleted += OnVideoPrepared;

        // クリップをセットして、裏側で先読み処理（Prepare）を始める
        videoPlayer.clip = clip;
        // 非アクティブなVideoPlayerはPrepareできないため、先にオブジェクトを有効にする
        videoPlayer.gameObject.SetActive(true);
        // Prepare completes asynchronously, and OnVideoPrepared starts Play at that point, so the
        // UI stays visible until the clip is ready.
        videoPlayer.Prepare();
    }

    /// <summary>
    /// 先読み（Prepare）が完了した時に呼ばれる処理
    /// </summary>
    private void OnVideoPrepared(VideoPlayer source)
    {
        // イベント登録解除
        source.prepareCompleted -= OnVideoPrepared;

        // 全部の準備ができた状態でここに来る（カクつき解消！）
        videoPlayer.gameObject.SetActive(true);

        // UIコンテナを非表示にする
        if (uiContainer != null)
        {
            // The UI is hidden only here, so it stays on screen and usable while the clip loads.
            uiContainer.SetActive(false);
        }

        // 再生を「開始」する
        videoPlayer.Play();
    }

    /// <summary>
    /// 動画が最後まで再生されたときに呼ばれる処理
    /// </summary>
    private void OnVideoEnd(VideoPlayer vp)
    {
        // Stopping before deactivating the player object leaves no playback running when the UI is
        // shown again.
        videoPlayer.Stop();
        videoPlayer.gameObject.SetActive(false);

        if (uiContainer != null)
        {
            uiContainer.SetActive(true);
        }
    }
}
