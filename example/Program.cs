// Does Unity's part for the game: builds its scenes in code, steps the player loop and turns lines
// typed on standard input into taps.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The two scenes, built as the scene files would lay them out, with the managers' fields set as their
/// inspectors would. Art, sounds, materials and textures are blank placeholders with names.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The box game: 4 boxes, the offer area with the NextLeve preview, and the piece templates, by
    /// default kinds 1 to 5 ("a_1", "b_1", "a_2", "b_2", "c_2", ...).
    /// </summary>
    public static void BuildBoxScene(params string[] pieces)
    {
        if (pieces.Length == 0)
        {
            // With no names given, kind k gets k + 1 templates lettered from a. Kinds 1 to 5
            // therefore give 2 + 3 + 4 + 5 + 6 = 20 templates: a_1, b_1, then a_2, b_2, c_2 and so
            // on.
            pieces = Enumerable.Range(1, 5).SelectMany(k => Enumerable.Range(0, k + 1).Select(c => (char)('a' + c) + "_" + k)).ToArray();
        }
        // BuildManagers clears the player loop first, so it must run before any scene object is
        // made. An object made earlier would be dropped from Player.objects, where no tap could
        // find it, and from the waking list, so it would never get Awake.
        var (game, level) = BuildManagers();
        game.BoxCookBG = new Sprite { name = "boxbg" };
        // One sprite for each kind 1 to 5, named normal1 to normal5.
        game.normalList = Enumerable.Range(1, 5).Select(k => new Sprite { name = "normal" + k }).ToList();
        game.BoxCookList = new List<GameObject>();
        // Holds one string per box, matched to BoxCookList by index, and each box starts as the
        // empty string.
        game.BoxCookBtnList = new List<string>();
        for (int n = 1; n <= 4; n++)
        {
            var box = new GameObject("BoxCook" + n);
            var button = Child(box, "BoxCookBtn");
            button.tag = "boxcook";
            button.AddComponent<Collider2D>().size = new Vector2(150, 150);
            Child(box, "Normal").AddComponent<SpriteRenderer>();
            Child(box, "BoxCookBG").AddComponent<SpriteRenderer>().sprite = game.BoxCookBG;
            Child(box, "BoxCookBG1").AddComponent<SpriteRenderer>();
            var explore = Child(box, "Explore");
            explore.AddComponent<ParticleSystem>();
            explore.AddComponent<ParticleSystemRenderer>();
            explore.SetActive(false);
            Child(box, "AddSourcText").AddComponent<TextMesh>().gameObject.SetActive(false);
            // Gives x = -300, -100, 100 and 300 at y = -300. Boxes stand 200 apart but are only
            // 150 wide, so a tap at one box's centre can hit only that box's button.
            box.transform.position = new Vector3(n * 200 - 500, -300, 0);
            game.BoxCookList.Add(box);
            game.BoxCookBtnList.Add("");
        }
        // Each name becomes a template whose sprite has the same name. Templates get no collider,
        // so a tap never lands on one.
        foreach (var name in pieces)
        {
            var piece = new GameObject(name);
            piece.AddComponent<SpriteRenderer>().sprite = new Sprite { name = name };
            level.levelList.Add(piece);
        }
        level.NextLeve = new GameObject("NextLeve");
        level.NextLeve.AddComponent<SpriteRenderer>();
    }

    /// <summary>
    /// The shape level: LevelManage holds the template "level<n>" of n + 1 parts, and GamesManage lifts
    /// the tapped bottom pieces under UPBoxCook.
    /// </summary>
    public static GamesManage BuildShapeScene(int n)
    {
        var (game, level) = BuildManagers();
        // Parts are made while the template is still at the origin, so every part sits at the
        // world origin.
        var template = Child(level.gameObject, "level" + n);
        for (int j = 0; j <= n; j++)
        {
            var part = Child(template, "part" + j);
            part.AddComponent<SpriteRenderer>().sprite = new Sprite { name = "shape" + j };
            var collider = part.AddComponent<PolygonCollider2D>();
            collider.isTrigger = true;
            collider.size = new Vector2(150, 150);
        }
        // One slot per part, so n = 3 gives four slots. ShowPieces skips the slots that stay null.
        game.cookupList = new GameObject[n + 1];
        game.cookList = new GameObject[n + 1];
        var games = new GameObject("GamesManage").AddComponent<GamesManage>();
        games.UPBoxCook = new GameObject("UPBoxCook");
        return games;
    }

    static (GameManage, LevelManage) BuildManagers()
    {
        // Resets the time and every queue, so each build (once per test) starts with an empty
        // world.
        Player.Clear();
        var sound = new GameObject("SoundManager").AddComponent<SoundManager>();
        sound.gameObject.AddComponent<AudioSource>();
        sound.move = new AudioClip { name = "move" };
        sound.explode = new AudioClip { name = "explode" };
        sound.error = new AudioClip { name = "error" };
        sound.miao = new AudioClip { name = "miao" };
        sound.levelup = new AudioClip { name = "levelup" };

        var ui = new GameObject("UIManage").AddComponent<UIManage>();
        ui.SettingUI = new GameObject("SettingUI");
        ui.SettingUI.SetActive(false);
        ui.GameOverUI = new GameObject("GameOverUI");
        ui.GameOverUI.SetActive(false);
        ui.NumericalText = new GameObject("Numerical").AddComponent<Text>();

        // With 10 points a level is reached, and SetLevelNumber(12) raises the level and returns
        // 2.
        new GameObject("ScoreManage").AddComponent<ScoreManage>().nextLevelScore = 10;

        var offer = new GameObject("Offer");
        var game = new GameObject("GameManage").AddComponent<GameManage>();
        // GameManage and LevelManage share this offer holder. ShowBoxes reads its first child as
        // the offered piece.
        game.BoxCook = Child(offer, "BoxCook");
        Child(offer, "BoxCookBG").AddComponent<SpriteRenderer>();
        Child(offer, "AddSourcText").AddComponent<TextMesh>();
        game.Explore = Child(offer, "Explore");
        game.Explore.AddComponent<ParticleSystem>();
        game.TimeText = new GameObject("TimeText").AddComponent<Text>();
        // TimeText holds the score as ShowBoxes prints it, starting from "0".
        game.TimeText.text = "0";

        var level = new GameObject("LevelManage").AddComponent<LevelManage>();
        level.BoxCook = game.BoxCook;
        level.levelList = new List<GameObject>();
        level.materialList = new List<Material> { new Material(Shader.Find("Sprites/Default")) };
        level.textureList = new List<Texture> { new Texture { name = "explore" } };
        return (game, level);
    }

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        // Setting the parent keeps the child's world position, which is the origin. Every parent
        // here is still at the origin when its children are added, so each child's local position
        // is zero and it moves with its parent once the parent is placed.
        child.transform.parent = parent.transform;
        return child;
    }
}

public static class Program
{
    public static void Main(string[] args)
    {
        // "shape n angle" builds the shape level; any other arguments play the box game. int.Parse
        // throws when n or the angle is not a number.
        if (args.Length == 3 && args[0] == "shape")
        {
            Scenes.BuildShapeScene(int.Parse(args[1]));
            // One step runs Awake and then Start on the new behaviours, so the managers'
            // singletons are set before LevelManage.Instance is used.
            Player.Step();
            LevelManage.Instance.CreateLevel(int.Parse(args[1]), int.Parse(args[2]));
            Console.WriteLine("cookup " + GameManage.Instance.cookupListString + ", cook " + GameManage.Instance.cookListString);
            // Every tap lands at (0, -300), where the tests expect the bottom pieces to lie.
            Play(TapShape, ShowPieces, "usage: tap lifts a bottom piece");
            return;
        }

        Scenes.BuildBoxScene();
        Play(TapBox, ShowBoxes, "usage: 1 to 4 taps that box, settings opens or closes the settings, clear empties the boxes");
    }

    /// <summary>Shows the scene, then acts on each line until the end of input. act is false where a line means nothing.</summary>
    static void Play(Func<string, bool> act, Action show, string usage)
    {
        // Run steps until nothing waits, for at most 10 simulated seconds, so the scene shown is
        // the settled one.
        Player.Run();
        show();
        string line;
        // ReadLine returns null at the end of input, which ends the game.
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // A line that means nothing prints the usage and skips the run, so the scene is not
            // shown again.
            if (!act(line))
            {
                Console.WriteLine(usage);
                continue;
            }
            Player.Run();
            show();
        }
    }

    static bool TapShape(string line)
    {
        if (line == "tap")
        {
            Player.Tap(new Vector3(0, -300, 0));
        }
        return line == "tap";
    }

    static bool TapBox(string line)
    {
        var game = GameManage.Instance;
        // The number is 1-based and checked against the box count, so "0" or "5" falls through to
        // the usage.
        if (int.TryParse(line, out var box) && box >= 1 && box <= game.BoxCookList.Count)
        {
            Player.Tap(game.BoxCookList[box - 1].transform.position);
        }
        else if (line == "settings")
        {
            // Toggles the panel. The tests expect box taps to be ignored while it is open.
            UIManage.Instance.SettingUI.SetActive(!UIManage.Instance.SettingUI.activeSelf);
        }
        else if (line == "clear")
        {
            // Prints the count that ClearALLLevel returns. After one tap the tests expect 2.
            Console.WriteLine("cleared " + game.ClearALLLevel());
        }
        else
        {
            return false;
        }
        return true;
    }

    static void ShowBoxes()
    {
        var game = GameManage.Instance;
        // "-" stands for an empty offer, as after clear.
        var offered = game.BoxCook.transform.childCount > 0 ? game.BoxCook.transform.GetChild(0).name : "-";
        Console.WriteLine("offered " + offered + ", next " + LevelManage.Instance.NextLeve.GetComponent<SpriteRenderer>().sprite.name);
        // An empty box prints as "[]", and a filled one as its piece names, each followed by "|".
        Console.WriteLine("boxes " + string.Join(" ", game.BoxCookBtnList.Select(b => "[" + b + "]")));
        Console.WriteLine("score " + game.TimeText.text + ", level " + ScoreManage.Instance.levelNumber + ", progress " + UIManage.Instance.NumericalText.text);
        if (UIManage.Instance.GameOverUI.activeSelf)
        {
            Console.WriteLine("game over");
        }
    }

    static void ShowPieces()
    {
        // Skips the slots that hold no piece, in both arrays.
        foreach (var piece in GameManage.Instance.cookupList.Concat(GameManage.Instance.cookList).Where(p => p != null))
        {
            Console.WriteLine(piece.name + " " + piece.tag + " under " + piece.transform.parent.name + " at " + piece.transform.position + " turned " + piece.transform.localEulerAngles.z);
        }
    }
}
