using UnityEngine;

/// <summary>
/// Singleton that keeps the score and the level. A level is reached at nextLevelScore points.
/// </summary>
public class ScoreManage : MonoBehaviour
{
    public int score;
    public int levelNumber;
    public int nextLevelScore;

    public static ScoreManage Instance { get; private set; }

    void Awake()
    {
        if (Instance != null)
        {
            DestroyImmediate(Instance.gameObject);
        }
        Instance = this;

        DontDestroyOnLoad(this.gameObject);
    }

    /// <summary>
    /// When score reaches nextLevelScore, raises the level by one and returns the rest of the score.
    /// Otherwise returns -1 and the level stays.
    /// </summary>
    public int SetLevelNumber(int score)
    {
        if (score >= nextLevelScore)
        {
            levelNumber++;
            return score - nextLevelScore;
        }

        return -1;
    }
}
