/*
 * Pressing the test key during play instantiates the assigned prefab, placed under a canvas that
 * is either assigned or found in Start. Before that, it destroys the previous instance it created,
 * and it resets the new instance's anchored position and scale. Update polls the key each frame.
 */
using UnityEngine;

/// <summary>
/// FreestyleSequence_Prefab を単体でテスト再生するためのデバッグスポナー
/// ゲーム本体の判定ロジック・キー入力の干渉から完全に隔離し、
/// エディタ上でキー入力ひとつで一発テスト再生するポータブル演出ランチャーです。
/// </summary>
public class FreestyleTestSpawner : MonoBehaviour
{
    [Header("テスト対象設定")]
    [Tooltip("再生テストを行う演出プレハブ (FreestyleSequence_Prefab)")]
    public GameObject freestylePrefab;
    [Tooltip("生成先となるUIのCanvas (未設定の場合は自動でシーン内のCanvasを検索)")]
    public Transform targetCanvas;

    [Header("キー設定")]
    [Tooltip("テスト再生を実行するショートカットキー")]
    public KeyCode testKey = KeyCode.F1;

    /// <summary>
    /// Holds only the latest instance; once the prefab destroys itself, Unity's overloaded null
    /// check reports it as null, so it is not destroyed again.
    /// </summary>
    private GameObject currentInstance;

    private void Start()
    {
        // Only the first Canvas found is used; if the scene has several, which one that is cannot
        // be chosen here.
        if (targetCanvas == null)
        {
            // シーン内のCanvasコンポーネントを自動取得
            Canvas sceneCanvas = UnityEngine.Object.FindFirstObjectByType<Canvas>();
            if (sceneCanvas != null)
            {
                targetCanvas = sceneCanvas.transform;
            }
            else
            {
                Debug.LogWarning("[FreestyleTestSpawner] シーン内に Canvas が見つかりません。UIプレハブが正しく表示されない可能性があります。");
            }
        }
    }

    private void Update()
    {
        // 指定したテストキーが押された瞬間に演出をテスト再生
        if (Input.GetKeyDown(testKey))
        {
            PlayTestSequence();
        }
    }

    /// <summary>
    /// 演出プレハブを生成し、本体のゲームループに一切干渉せずテスト再生を開始する
    /// </summary>
    public void PlayTestSequence()
    {
        if (freestylePrefab == null)
        {
            Debug.LogError("[FreestyleTestSpawner] freestylePrefab がセットされていません。インスペクターでプレハブを割り当ててください。");
            return;
        }

        // 既に再生中のテスト用インスタンスがあれば破棄
        if (currentInstance != null)
        {
            // Destroy takes effect at the end of the frame, so the old and new instances exist
            // together for the rest of this frame.
            Destroy(currentInstance);
        }

        // 演出プレハブを生成（Canvas内であればそのCanvasの子に、なければルートに生成）
        if (targetCanvas != null)
        {
            // Parented this way, the prefab keeps its local position, which the following lines
            // then overwrite.
            currentInstance = Instantiate(freestylePrefab, targetCanvas);
        }
        else
        {
            currentInstance = Instantiate(freestylePrefab);
        }

        // UI座標を画面原点（中央固定基準）に合わせる
        RectTransform rt = currentInstance.GetComponent<RectTransform>();
        if (rt != null)
        {
            rt.anchoredPosition = Vector2.zero;
            // Forces local scale to 1 whatever scale the prefab was saved with.
            rt.localScale = Vector3.one;
        }

        Debug.Log($"[FreestyleTestSpawner] {testKey} が押されました。演出プレハブをテスト再生します。");
    }
}
