using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Singleton that holds the settings and game-over panels and shows the progress to the next level.
/// </summary>
public class UIManage : MonoBehaviour
{
    public GameObject SettingUI;
    public GameObject GameOverUI;

    public Text NumericalText;

    public static UIManage Instance { get; private set; }

    void Awake()
    {
        if (Instance != null)
        {
            DestroyImmediate(Instance.gameObject);
        }
        Instance = this;

        DontDestroyOnLoad(this.gameObject);
    }

    public void GameOver()
    {
        GameOverUI.SetActive(true);
    }

    /// <summary>
    /// Shows the score against the score the next level needs, for example "3/10".
    /// </summary>
    public void ShowNumerical(int nextLevelScore, int score)
    {
        NumericalText.text = score + "/" + nextLevelScore;
    }
}
