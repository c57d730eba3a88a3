/*
 * Runs the drop-and-score loop of the box puzzle. When isClick is set, a click on a box collider
 * tests the waiting piece under BoxCook against the pieces already in that box and animates the
 * box. Only after the box's punch finishes does it call ApplyDrop, which either keeps the piece
 * and scores or bounces it back. Scoring goes through ShowAddIE, whose last step has LevelManage
 * create the next piece, and that in turn runs CheckGameOver. BoxCookBtnList mirrors each box's
 * contents as text and is what CheckGameOver reads, so it must stay in step with the box children.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameManage : MonoBehaviour
{
    /// <summary>
    /// Holds the waiting piece: its first child is treated as the current piece everywhere, and its
    /// parent must have a child named BoxCookBG.
    /// </summary>
    public GameObject BoxCook;
    /// <summary>
    /// Particle effect that ClearALLLevel plays when it removes a waiting piece.
    /// </summary>
    public GameObject Explore;

    /// <summary>
    /// Every box root; each needs children named Normal, BoxCookBtn, Explore and BoxCookBG for
    /// ClearALLLevel and GameOverER.
    /// </summary>
    public List<GameObject> BoxCookList;

    public static GameManage Instance { get; private set; }

    public Text TimeText;

    /// <summary>
    /// Filled by slot index in LevelManage.CreateLevel, so their length must exceed the largest
    /// slot index it uses.
    /// </summary>
    public GameObject[] cookupList;
    public GameObject[] cookList;
    /// <summary>
    /// LevelManage.CreateLevel appends sprite names to these strings; nothing in these files resets
    /// them.
    /// </summary>
    public string cookupListString;
    public string cookListString;
    public string movingString;


    /// <summary>
    /// One entry per box, indexed by the number in the box name minus one.
    /// </summary>
    public List<string> BoxCookBtnList;
    /// <summary>
    /// Indexed by a piece's kind number minus one, so kind 1 uses element 0.
    /// </summary>
    public List<Sprite> normalList;
    public GameObject AddSourcText;

    /// <summary>
    /// Gates input in Update; LevelManage sets it once the next piece finishes its entry punch.
    /// </summary>
    public bool isClick;

    /// <summary>
    /// Result of the last fit test, handed to ApplyDrop when the box animation ends.
    /// </summary>
    private bool isOk;

    /// <summary>
    /// Box background put back after the game-over sequence blanks it.
    /// </summary>
    public Sprite BoxCookBG;

    /// <summary>
    /// A second instance replaces the first: the older instance's whole GameObject is destroyed at
    /// once, and the newest one survives scene loads.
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
    }

    // Use this for initialization
    void Start()
    {
        isClick = false;
        isOk = false;
    }

    // Update is called once per frame
    void Update()
    {
        // Clicks are ignored while the settings or game-over screens are showing.
        if (isClick && !UIManage.Instance.SettingUI.activeSelf && !UIManage.Instance.GameOverUI.activeSelf)
        {
            if (Input.GetMouseButtonDown(0))
            {
                RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
                if (hit.collider != null && hit.collider.transform.tag == "boxcook")
                {
                    // Input is locked from here until the piece either lands
                    // (LevelManage.CreateLevels re-enables it after the next piece appears) or
                    // bounces back in ApplyDrop.
                    isClick = false;
                    isOk = true;

                    // The piece moves onto the box, one unit further along z, before the fit test
                    // is known; ApplyDrop moves it back if the test fails.
                    BoxCook.transform.GetChild(0).transform.DOMove(hit.collider.transform.position + Vector3.forward * 1f, 0.1f);
                    // A drop fits only if every piece already in the box has the same kind (the
                    // text after '_') and none has exactly the same name. For example, if a box
                    // holds a_2 and b_2, c_2 fits, but c_3 or a second a_2 does not.
                    if (hit.collider.transform.childCount > 0)
                    {
                        for (int i = 0; i < hit.collider.transform.childCount; i++)
                        {
                            hit.collider.transform.GetChild(i).DOScale(Vector3.one * 0.8f, 0.1f);
                            if (hit.collider.transform.GetChild(i).name.Split('_')[1] !=
                                BoxCook.transform.GetChild(0).name.Split('_')[1])
                            {
                                isOk = false;
                                continue;
                            }
                            else if (hit.collider.transform.GetChild(i).name ==
                                     BoxCook.transform.GetChild(0).name)
                            {
                                isOk = false;
                            }
                        }
                    }
                    else
                    {
                        // An empty box always accepts the piece and shows that kind's marker
                        // sprite; a piece named x_3 picks normalList[2].
                        int normalListID = int.Parse(BoxCook.transform.GetChild(0).name.Split('_')[1]) - 1;
                        hit.collider.transform.parent.Find("Normal").GetComponent<SpriteRenderer>().sprite =
                            normalList[normalListID];
                    }

                    // ApplyDrop runs only after the punch finishes, so the piece is reparented and
                    // scored once the box animation settles.
                    hit.collider.transform.parent.DOPunchScale(Vector3.one * 0.2f, 0.2f, 10, 1).OnComplete(delegate ()
                    {
                        // Restores the box to unit scale and brings its pieces from the 0.8 shrink
                        // above to 0.9.
                        hit.transform.parent.localScale = Vector3.one;

                        for (int i = 0; i < hit.transform.childCount; i++)
                        {
                            hit.transform.GetChild(i).localScale = Vector3.one * 0.9f;
                        }

                        ApplyDrop(isOk, hit.collider.transform);
                    }
                    );

                    // The highlight sprite flashes to 20% opacity and then fades out fully.
                    hit.collider.transform.parent.Find("BoxCookBG1").
                         GetComponent<SpriteRenderer>().DOFade(0.2f, 0.2f).OnComplete(delegate ()
                         {
                             hit.collider.transform.parent.Find("BoxCookBG1").
                             GetComponent<SpriteRenderer>().DOFade(0f, 0.2f);
                         });

                    hit.collider.transform.parent.Find("BoxCookBG1").DOPunchScale(Vector3.one * 0.2f, 0.1f, 10,
                        1).OnComplete(delegate ()
                        {
                            hit.collider.transform.parent.Find("BoxCookBG1").
                        DOPunchScale(Vector3.one, 0.1f, 10, 1);
                        });

                    BoxCook.transform.parent.Find("BoxCookBG").
                        GetComponent<SpriteRenderer>().DOFade(0f, 0.1f).OnComplete(delegate ()
                        {
                            BoxCook.transform.parent.Find("BoxCookBG").
                            GetComponent<SpriteRenderer>().DOFade(1f, 0.2f);
                        });

                }
            }
        }
    }

    /// <summary>
    /// Settles a drop once Update's animation ends. On success the piece joins the box and scores,
    /// and the scoring path spawns the next piece. On failure the piece shakes and returns, and
    /// input reopens here.
    /// </summary>
    public void ApplyDrop(bool isOk, Transform hit)
    {
        if (isOk)
        {
            SoundManager.Instance.PlaySound(SoundManager.Instance.move, true, 2f);

            // Box roots must be named BoxCook plus a 1-based number, so BoxCook3 gives index 2; a
            // name with no number makes int.Parse throw.
            var boxIndex = int.Parse(hit.parent.name.Replace("BoxCook", "")) - 1;

            // Each box's entry in BoxCookBtnList is a '|'-separated list of piece names, for
            // example "a_3|b_3|". CheckGameOver reads this list.
            BoxCookBtnList[boxIndex] = BoxCookBtnList[boxIndex] + BoxCook.transform.GetChild(0).name+"|";

            // A new material is built from the texture LevelManage chose for the next piece, and
            // the previous particle material is destroyed before it is replaced.
            var exploreMaterial = new Material(Shader.Find("Mobile/Particles/Alpha Blended"));
            exploreMaterial.mainTexture = LevelManage.Instance.textureList[LevelManage.Instance.levelNextMaterial];
            var explore = hit.transform.parent.Find("Explore").gameObject.GetComponent<ParticleSystemRenderer>();
            Destroy(explore.material);
            explore.material = exploreMaterial;

            // The piece is reparented before the count below, so the count includes it.
            BoxCook.transform.GetChild(0).transform.parent = hit;

            // The box is full when it holds one more piece than its kind number. For kind 3, the
            // fourth piece makes childCount 4, so i is 3 and the box clears; the kind is read from
            // the first child.
            int i = hit.childCount - 1;
            if (i.ToString() == hit.transform.GetChild(0).name.Split('_')[1])
            {
                SoundManager.Instance.PlaySound(SoundManager.Instance.explode, true, 0.5f);
                // An empty record lets CheckGameOver treat this box as free again.
                BoxCookBtnList[boxIndex] = "";
                StartCoroutine(ShowAddIE(5));
                ShowAddST(hit.gameObject, 5);
                // Each cleared piece's template, found under LevelManage by the same name, goes
                // back into the draw pool. The delayed Destroy leaves the children in place while
                // this loop indexes them.
                for (int j = 0; j < hit.transform.childCount; j++)
                {
                    GameObject addObjectLevelList = LevelManage.Instance.transform.Find(
                        hit.transform.GetChild(j).gameObject.name).gameObject;
                    LevelManage.Instance.addLevelOne(addObjectLevelList);


                    Destroy(hit.transform.GetChild(j).gameObject, 0.1f);



                }

                hit.transform.parent.Find("Normal").GetComponent<SpriteRenderer>().sprite = null;


                // The first clear only activates the effect; later clears replay it, because it
                // stays active.
                if (hit.transform.parent.Find("Explore").gameObject.activeSelf)
                {
                    hit.transform.parent.Find("Explore").gameObject.GetComponent<ParticleSystem>().Play();
                }
                else
                {
                    hit.transform.parent.Find("Explore").gameObject.SetActive(true);
                }

            }
            else
            {
                // A piece that fits without filling the box scores 1; a full clear scores 5.
                StartCoroutine(ShowAddIE(1));
                ShowAddST(hit.gameObject, 1);
            }
        }
        else
        {
            SoundManager.Instance.PlaySound(SoundManager.Instance.error, true, 2f);
            // A misfit shakes, then moves back to the waiting slot one unit nearer along -z; input
            // reopens only after the shake ends.
            BoxCook.transform.GetChild(0).transform.DOPunchRotation(Vector3.forward * 30, 0.3f, 10, 1).
                OnComplete(delegate ()
                {
                    BoxCook.transform.GetChild(0).transform.DORotate(Vector3.zero, 0.1f);
                    isClick = true;
                });
            BoxCook.transform.GetChild(0).transform.DOMove(BoxCook.transform.position - Vector3.forward * 1f, 0.1f).
                OnComplete(delegate ()
                {
                });
        }
    }

    /// <summary>
    /// Returns true, and starts the game-over sequence, only when every box is non-empty and none
    /// can take levelObject. Any empty box, or a box of the same kind that lacks this exact piece,
    /// returns false.
    /// </summary>
    public bool CheckGameOver(GameObject levelObject)
    {
        // Each box is judged by the kind of its first recorded entry, and the name test is a
        // substring search over the whole record. With boxes "a_2|" and "b_3|b_1|" and new piece
        // c_2, box 0 has kind 2 and no c_2, so the result is false. If BoxCookBtnList is empty,
        // the loop never runs and the game ends.
        var levelName = levelObject.name.Split('_')[1];

        for (int i = 0; i < BoxCookBtnList.Count; i++)
        {

            if (BoxCookBtnList[i] == "")
            {
                return false;
            }
            else if (BoxCookBtnList[i].Split('|')[0].Split('_')[1] == levelName
                     && BoxCookBtnList[i].IndexOf(levelObject.name) <= -1)
            {
                return false;
            }
        }


        StartCoroutine(GameOverER());

        return true;
    }

    /// <summary>
    /// Blanks each box background in turn with a sound, 0.2 s apart, waits another 0.5 s, shows the
    /// game-over screen, then restores every background at once. With four boxes the screen appears
    /// about 1.3 s after the call.
    /// </summary>
    IEnumerator GameOverER()
    {
        for (int i = 0; i < BoxCookList.Count; i++)
        {
            SoundManager.Instance.PlaySound(SoundManager.Instance.miao, true, 2f);
            BoxCookList[i].transform.Find("BoxCookBG").GetComponent<SpriteRenderer>().sprite = null;
            yield return new WaitForSeconds(0.2f);
        }
        yield return new WaitForSeconds(0.5f);
        UIManage.Instance.GameOver();

        for (int i = 0; i < BoxCookList.Count; i++)
        {
            BoxCookList[i].transform.Find("BoxCookBG").GetComponent<SpriteRenderer>().sprite = BoxCookBG;
        }
    }

    /// <summary>
    /// Floats the AddSourcText label found beside hit 3 units up over 0.3 s, wobbles it, then hides
    /// it and moves it back down for reuse.
    /// </summary>
    public void ShowAddST(GameObject hit, int addScore)
    {
        var addST = hit.transform.parent.Find("AddSourcText").gameObject;

        addST.GetComponent<TextMesh>().text = "+" + addScore;
        addST.SetActive(true);
        addST.transform.DOMoveY(hit.transform.position.y + 3, 0.3f).
            OnStepComplete(delegate ()
            {
                addST.transform.DOPunchRotation(Vector3.forward * 5, 0.5f).
                    OnStepComplete(delegate ()
                    {
                        addST.SetActive(false);
                        addST.transform.DOMoveY(hit.transform.position.y, 0.3f);
                    });
            });
        // Scores above 1 also show in yellow and grow to 0.3 over 1 s, then snap to 0.2 and white,
        // so a later +1 looks plain.
        if (addScore > 1)
        {
            addST.GetComponent<TextMesh>().color = Color.yellow;
            addST.transform.DOScale(Vector3.one * 0.3f, 1).
                OnStepComplete(
                    delegate ()
                {
                    addST.transform.DOScale(Vector3.one * 0.2f, 0);
                    addST.GetComponent<TextMesh>().color = Color.white;
                });
        }
    }



    /// <summary>
    /// Adds to the score, then after 0.1 s asks ScoreManage for a level result. A non-negative
    /// result counts as a level-up and replaces the score. It always ends by updating the progress
    /// display and creating the next piece, which is what lets play go on after a good drop.
    /// </summary>
    public IEnumerator ShowAddIE(int addScore)
    {
        TimeText.transform.DOPunchScale(Vector3.one * 0.1f, 1, 10, 1).
            OnComplete(delegate ()
            {
                TimeText.transform.DOScale(Vector3.one, 0.1f);
            });
        ScoreManage.Instance.score += addScore;
        TimeText.text = ScoreManage.Instance.score.ToString();
        yield return new WaitForSeconds(0.1f);

        var score = ScoreManage.Instance.SetLevelNumber(ScoreManage.Instance.score);

        if (score >= 0)
        {
            // From level 4 on, a level-up shows an interstitial ad when the ad displayer allows
            // one.
            if (
            ScoreManage.Instance.levelNumber >= 4 &&
            ZENBEVAN.PremiumFeatures.AdDisplayer.Instance.CanShowInterstitialAd()
)
            {
                ZENBEVAN.PremiumFeatures.AdDisplayer.Instance.ShowInterstitialAd(null);
            }

            SoundManager.Instance.PlaySound(SoundManager.Instance.levelup, true, 2f);
            ScoreManage.Instance.score = score;
            TimeText.text = ScoreManage.Instance.score.ToString();
        }
        UIManage.Instance.ShowNumerical(ScoreManage.Instance.nextLevelScore, ScoreManage.Instance.score);
        LevelManage.Instance.CreateLevels();
    }

    /// <summary>
    /// Empties the board and the draw pool together: each box with pieces shows its effect and a
    /// +1, every piece and the waiting piece is destroyed, and all text records are reset. It
    /// returns the number of holders that had something, so three filled boxes plus a waiting piece
    /// give 4. The score itself is not changed here.
    /// </summary>
    public int ClearALLLevel()
    {
        var num = 0;
        LevelManage.Instance.levelList.Clear();
        for (int i = 0; i < BoxCookList.Count; i++)
        {
            BoxCookList[i].transform.Find("Normal").GetComponent<SpriteRenderer>().sprite = null;
            if (BoxCookList[i].transform.Find("BoxCookBtn").childCount > 0)
            {
                if (BoxCookList[i].transform.Find("Explore").gameObject.activeSelf)
                {
                    BoxCookList[i].transform.Find("Explore").gameObject.GetComponent<ParticleSystem>().Play();
                }
                else
                {
                    BoxCookList[i].transform.Find("Explore").gameObject.SetActive(true);
                }
                ShowAddST(BoxCookList[i].transform.Find("BoxCookBtn").gameObject, 1);
                num++;
            }

            // Destroy is deferred, so childCount stays fixed during this loop and every child is
            // reached; the sound plays once per piece.
            for (int j = 0; j < BoxCookList[i].transform.Find("BoxCookBtn").childCount; j++)
            {
                SoundManager.Instance.PlaySound(SoundManager.Instance.explode, true, 0.5f);
                Destroy(BoxCookList[i].transform.Find("BoxCookBtn").GetChild(j).gameObject);
            }
        }

        if (BoxCook.transform.childCount > 0)
        {
            Explore.gameObject.GetComponent<ParticleSystem>().Play();
            ShowAddST(BoxCook.gameObject, 1);
            num++;
            Destroy(BoxCook.transform.GetChild(0).gameObject);
        }

        for (int i = 0; i < BoxCookBtnList.Count; i++)
        {
            BoxCookBtnList[i] = "";
        }

        return num;
    }

    public void Se(bool isOk, GameObject cookM)
    {
    }

    public void InitLevel()
    {
    }

    /// <summary>
    /// Writes RRGGBBAA in upper-case hex with no leading #; Color(1, 0.5, 0, 1) becomes FF8000FF,
    /// because 127.5 rounds to 128.
    /// </summary>
    public static string ColorToHex(Color color)
    {
        int r = Mathf.RoundToInt(color.r * 255.0f);
        int g = Mathf.RoundToInt(color.g * 255.0f);
        int b = Mathf.RoundToInt(color.b * 255.0f);
        int a = Mathf.RoundToInt(color.a * 255.0f);
        string hex = string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", r, g, b, a);
        return hex;
    }

    /// <summary>
    /// Reads the first eight characters as RRGGBBAA, so FF8000FF gives about (1, 0.502, 0, 1). A
    /// shorter string makes Substring throw, and a # or any non-hex character makes byte.Parse
    /// throw.
    /// </summary>
    public Color HexToColor(string hex)
    {
        byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        byte a = byte.Parse(hex.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);

        float rF = r / 255f;
        float gF = g / 255f;
        float bF = b / 255f;
        float aF = a / 255f;

        Color color = new Color(rF, gF, bF, aF);

        return color;
    }
}
