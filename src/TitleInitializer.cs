/*
 * On reaching the title, destroys every root object in the DontDestroyOnLoad scene except those
 * carrying a SaveManager or BGMPlayer component, then writes two log messages.
 */
using UnityEngine;

public class TitleInitializer : MonoBehaviour
{
    void Start()
    {
        DestroyAllDontDestroyOnLoadExceptEssentialManagers();
        ResetStaticValues();
        StartTitleSequence();
    }

    void DestroyAllDontDestroyOnLoadExceptEssentialManagers()
    {
        // A temporary object is moved into the DontDestroyOnLoad scene so that its scene reference
        // can list that scene's roots. It is excluded from the loop and destroyed at the end.
        GameObject temp = new GameObject("TempRoot");
        DontDestroyOnLoad(temp);
        GameObject[] roots = temp.scene.GetRootGameObjects();

        foreach (var go in roots)
        {
            bool isEssential = go.GetComponent<SaveManager>() != null
                            || go.GetComponent<BGMPlayer>() != null;

            if (!isEssential && go != temp)
            {
                Destroy(go);
            }
        }

        Destroy(temp);
    }

    void ResetStaticValues()
    {
        Debug.Log("Game values have been reset.");
    }

    void StartTitleSequence()
    {
        Debug.Log("Title Initializer: Sequence started.");
    }
}
