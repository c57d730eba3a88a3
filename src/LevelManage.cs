/*
 * Owns the pool of piece templates and creates the piece the player drops next. Awake copies each
 * prefab in levelList as a child of this object. Start then reuses levelList as a draw pool of
 * those children, picks the next index and spawns the first piece. Each CreateLevels places the
 * chosen template under BoxCook, removes it from the pool, picks and previews the following one,
 * and asks GameManage whether any box can still take it. The pool refills only when it is empty,
 * and GameManage.ApplyDrop returns cleared templates through addLevelOne.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class LevelManage : MonoBehaviour
{
    public GameObject level;

    public int levelCount;

    public static LevelManage Instance { get; private set; }

    public List<GameObject> levelList;

    public GameObject BoxCook;

    public List<Material> materialList;
    public List<Texture> textureList;

    public int nextRangeLevel;

    public GameObject NextLeve;

    public int levelNextMaterial;

    /// <summary>
    /// Uses the same replacement pattern as GameManage. The copies drop "(Clone)" from their names
    /// because GameManage.ApplyDrop finds them by a dropped piece's name.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            DestroyImmediate(Instance.gameObject);
            Instance = this;
        }


        DontDestroyOnLoad(this.gameObject);


        for (int j = 0; j < levelList.Count; j++)
        {
            GameObject copy = Instantiate(levelList[j], Vector3.one, Quaternion.identity);

            copy.transform.parent = gameObject.transform;

            copy.transform.name = copy.transform.name.Replace("(Clone)", "");
        }
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    // Use this for initialization
    void Start()
    {
        // The template copies are children of this object, so moving it 2000 units along x moves
        // all of them with it.
        gameObject.transform.position = new Vector3(2000, 0, 0);
        // From here on levelList is the draw pool of child templates rather than the prefab list
        // that Awake copied.
        levelList.Clear();
        addLevelList();
        RangeLevel();
        if (NextLeve != null)
        {
            CreateLevels();
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void RangeLevel()
    {
        // Integer Random.Range excludes the upper bound, so any pool index can be chosen; callers
        // refill the pool first so the preview lookup has an entry.
        nextRangeLevel = Random.Range(0, levelList.Count);
        if (NextLeve != null)
        {
            NextLeve.GetComponent<SpriteRenderer>().sprite = levelList[nextRangeLevel].GetComponent<SpriteRenderer>().sprite;
            NextLeve.transform.DOPunchRotation(Vector3.forward * 10, 1, 10, 1).OnComplete(delegate ()
            {
                NextLeve.transform.DORotate(Vector3.zero, 0.1f);
            });
        }
    }

    public void CreateLevels()
    {
        addLevelList();

        var rangeLevel = nextRangeLevel;
        var levelObject = levelList[rangeLevel];
        // The material is set on the template itself, so the copy made next inherits it.
        levelObject.GetComponent<SpriteRenderer>().material = materialList[levelNextMaterial];

        GameObject cookLevel = Instantiate(levelObject, Vector3.zero, Quaternion.identity);
        // Stripping "(Clone)" keeps the name equal to the template's, which the kind and name
        // tests in GameManage rely on.
        cookLevel.transform.name = cookLevel.transform.name.Replace("(Clone)", "");
        cookLevel.transform.parent = BoxCook.transform;
        BoxCook.transform.parent.Find("BoxCookBG").GetComponent<SpriteRenderer>().DOFade(1f, 0.5f);



        cookLevel.transform.DOPunchScale(Vector3.one * 0.1f, 0.3f, 10, 1).OnComplete(delegate ()
        {
            GameManage.Instance.isClick = true;
        });





        // The drawn entry leaves the pool before the next one is chosen; a template listed more
        // than once can still come up again.
        levelList.RemoveAt(rangeLevel);
        addLevelList();
        RangeLevel();

        // The check uses the template, whose name matches the new piece.
        if (GameManage.Instance.CheckGameOver(levelObject))
        {
            Debug.Log("Game Over");
        }
    }

    public void addLevelOne(GameObject levelOne)
    {
        levelList.Add(levelOne);
    }

    /// <summary>
    /// Refills only an empty pool, adding one entry per child and cycling through the first
    /// levelNextCount children. At level 0 that count is 2, so six children give templates
    /// 0,1,0,1,0,1; once the count reaches childCount, each child appears once.
    /// </summary>
    public void addLevelList()
    {
        if (levelList.Count == 0)
        {
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                var nextLevelChild = i % levelNextCount(ScoreManage.Instance.levelNumber);
                var template = this.gameObject.transform.GetChild(nextLevelChild).gameObject;
                levelList.Add(template);
            }
        }

    }

    /// <summary>
    /// Sums (n+2) down to 2, which equals (n+1)(n+4)/2: level 0 gives 2, level 1 gives 5 and level
    /// 2 gives 9. A negative level gives 0, and the modulo in addLevelList would then divide by
    /// zero.
    /// </summary>
    public int levelNextCount(int levelNumber)
    {
        var levelCount = 0;

        for (int i = 0; i < levelNumber + 1; i++)
        {
            levelCount += (levelNumber + 2) - i;
        }

        return levelCount;
    }

    /// <summary>
    /// Splits the levelNum+1 parts under child "level"+levelNum into an upper set at y 300 and a
    /// lower set at y -300. With levelNum 3 and random picks 1 and 2, cookup is 0,2,3 and cook
    /// starts as 1; the third cookup entry, 3, is added, giving 1,3, so part 3 is created in both
    /// sets. levelNum must be at least 1, because with 0 cookup stays empty and Substring(0, -1)
    /// throws.
    /// </summary>
    public void CreateLevel(int levelNum, int levelAngle)
    {
        int cookOrCookUPNum = Random.Range(0, levelNum + 1);
        int displayNum = Random.Range(0, levelNum);
        string cookup = string.Empty;
        string cook = string.Empty;

        for (int j = 0; j < levelNum + 1; j++)
        {
            if (cookOrCookUPNum != j)
            {
                cookup += j + ",";
            }
            else
            {
                cook += j + ",";
            }
        }
        Debug.Log(cookup);

        string[] cookupS = cookup.Substring(0, cookup.Length - 1).Split(',');

        for (int j = 0; j < cookupS.Length; j++)
        {
            if (displayNum == j)
            {
                cook += cookupS[j] + ",";
            }
        }
        Debug.Log(cook);

        for (int j = 0; j < levelNum + 1; j++)
        {
            // Each slot is matched as a whole entry of the comma list, so "1" does not match "10".
            if (("," + cookup).Contains("," + j + ","))
            {
                // The template part is renamed and retagged before copying, so the copy takes that
                // name and tag, and the template keeps them for later calls.
                var part = transform.Find("level" + levelNum).GetChild(j).gameObject;
                part.name = "cookup" + j + "_" + levelNum;
                part.tag = "cookup";
                var piece = Instantiate(part, new Vector3(0, 300, 0), Quaternion.identity);
                piece.transform.localEulerAngles = new Vector3(0, 0, levelAngle);
                piece.transform.parent = BoxCook.transform;
                GameManage.Instance.cookupList[j] = piece;
            }

            if (("," + cook).Contains("," + j + ","))
            {
                var part = transform.Find("level" + levelNum).GetChild(j).gameObject;
                part.name = "cook" + j + "_" + levelNum;
                part.tag = "cook";
                var piece = Instantiate(part, new Vector3(0, -300, -1), Quaternion.identity);
                piece.transform.localEulerAngles = new Vector3(0, 0, levelAngle);
                piece.transform.parent = BoxCook.transform;
                GameManage.Instance.cookList[j] = piece;
            }



        }



        // Sprite names are appended to the existing strings, which this method does not clear
        // first.
        for (int i = 0; i < GameManage.Instance.cookupList.Length; i++)
        {
            if (GameManage.Instance.cookupList[i] != null)
            {
                GameManage.Instance.cookupListString += GameManage.Instance.cookupList[i].GetComponent<SpriteRenderer>().sprite.name;
            }
        }

        for (int i = 0; i < GameManage.Instance.cookList.Length; i++)
        {
            if (GameManage.Instance.cookList[i] != null)
            {
                GameManage.Instance.cookListString += GameManage.Instance.cookList[i].GetComponent<SpriteRenderer>().sprite.name;
            }
        }
        GameManage.Instance.isClick = true;
    }
}
