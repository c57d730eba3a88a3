using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The engine stand-in and the managers' singletons are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the example's scenes through the stand-in player loop. The tests read the offered piece and
/// choose their box by it, so that none rests on luck.
/// </summary>
public class GameTests
{
    /// <summary>
    /// xUnit makes a new instance for every test, so Heard counts only the lines of the running
    /// test.
    /// </summary>
    readonly StringWriter output = new StringWriter();

    public GameTests()
    {
        Console.SetOut(output);
    }

    static GameManage Play(params string[] pieces)
    {
        // Without names the box scene uses the default 20 templates of kinds 1 to 5.
        Scenes.BuildBoxScene(pieces);
        Player.Run();
        return GameManage.Instance;
    }

    static GamesManage Shape(int n, int angle)
    {
        var games = Scenes.BuildShapeScene(n);
        // Wakes the managers before CreateLevel, in the same order Main uses.
        Player.Step();
        LevelManage.Instance.CreateLevel(n, angle);
        return games;
    }

    /// <summary>
    /// GetChild(0) throws when nothing is offered, so call this only while a piece waits.
    /// </summary>
    static string Offered => GameManage.Instance.BoxCook.transform.GetChild(0).name;

    static Transform Part(int box, string name) => GameManage.Instance.BoxCookList[box].transform.Find(name);

    static Sprite Normal(int box) => Part(box, "Normal").GetComponent<SpriteRenderer>().sprite;

    static void Tap(int box)
    {
        Player.Tap(GameManage.Instance.BoxCookList[box].transform.position);
        // Running to quiet lets the piece's tweens and any clearing finish before the test
        // asserts.
        Player.Run();
    }

    /// <summary>
    /// Counts every "sound &lt;clip&gt;" line written so far. The move sound of one tap therefore
    /// counts 1.
    /// </summary>
    int Heard(string clip) => Regex.Matches(output.ToString(), "sound " + clip).Count;

    void StepUntilHeard(string clip)
    {
        // 500 frames of 0.02 s cap the wait at 10 simulated seconds. This stops as soon as the
        // clip is heard, leaving later animation steps unrun.
        for (int frame = 0; frame < 500 && Heard(clip) == 0; frame++)
        {
            Player.Step();
        }
    }

    [Fact]
    public void StartOffersALevelZeroPieceAndANewerManagerDestroysTheOlder()
    {
        var game = Play();
        var level = LevelManage.Instance;
        // The test expects all 20 default templates under LevelManage, and 19 kind-1 pieces in the
        // pool while one is offered.
        Assert.Equal(20, level.transform.childCount);
        Assert.Equal(new Vector3(2001, 1, 1), level.transform.Find("a_1").position);
        Assert.Equal(19, level.levelList.Count);
        Assert.All(level.levelList, p => Assert.EndsWith("_1", p.name));
        Assert.EndsWith("_1", Offered);
        Assert.Equal(level.levelList[level.nextRangeLevel].name, level.NextLeve.GetComponent<SpriteRenderer>().sprite.name);
        Assert.True(game.isClick);

        // The newer manager wakes on the next step. It is expected to take Instance and destroy
        // the older manager's object.
        var newer = new GameObject("GameManage").AddComponent<GameManage>();
        Player.Step();
        Assert.Same(newer, GameManage.Instance);
        Assert.True(game.gameObject.destroyed);
    }

    [Fact]
    public void AnEmptyBoxTakesTheOfferedPieceAndScoresOne()
    {
        var game = Play();
        var piece = Offered;
        Tap(0);
        Assert.Equal(piece, Part(0, "BoxCookBtn").GetChild(0).name);
        // A boxed piece is recorded as its name followed by "|". One piece in the box gives one
        // point.
        Assert.Equal(piece + "|", game.BoxCookBtnList[0]);
        Assert.Equal("normal1", Normal(0).name);
        Assert.Equal(1, Heard("move"));
        Assert.Equal("1", game.TimeText.text);
        Assert.Equal("+1", Part(0, "AddSourcText").GetComponent<TextMesh>().text);
        Assert.Equal(1, game.BoxCook.transform.childCount);
        Assert.True(game.isClick);
    }

    [Fact]
    public void ABoxRefusesAnotherKindAndASecondCopyOfItsPiece()
    {
        // Two templates of different kinds, so the first box takes one and must refuse the other.
        var game = Play("a_1", "a_2");
        var first = Offered;
        Tap(0);
        // The pool held one of each template, so the second piece is the other kind.
        var second = Offered;
        Tap(0);
        Assert.Equal(first + "|", game.BoxCookBtnList[0]);
        Assert.Equal(second, Offered);
        // A refused piece goes back to the offer, one unit nearer on z, and the score stays at 1.
        Assert.Equal(game.BoxCook.transform.position - Vector3.forward, game.BoxCook.transform.GetChild(0).position);
        Assert.Equal(1, Heard("error"));
        Assert.Equal("1", game.TimeText.text);
        Assert.True(game.isClick);

        Tap(1);
        // The rebuilt pool offers a copy of the piece in box 1 or box 2.
        Tap(game.BoxCookBtnList.IndexOf(Offered + "|"));
        Assert.Equal(new[] { first + "|", second + "|", "", "" }, game.BoxCookBtnList);
        Assert.Equal(2, Heard("error"));
        Assert.Equal("2", game.TimeText.text);
    }

    [Fact]
    public void AFullBoxClearsScoresFiveAndReturnsItsPiecesToThePool()
    {
        // Kind 1 has two templates, so a_1 and b_1 fill a box. The expected score is 1 for the
        // first piece plus 5 for the clear, which makes 6.
        var game = Play("a_1", "b_1");
        Tap(0);
        // The other kind-1 piece fills the box.
        Player.Tap(game.BoxCookList[0].transform.position);
        StepUntilHeard("explode");
        Assert.Equal(Color.yellow, Part(0, "AddSourcText").GetComponent<TextMesh>().color);
        Player.Run();
        Assert.Equal("+5", Part(0, "AddSourcText").GetComponent<TextMesh>().text);
        Assert.Equal("6", game.TimeText.text);
        Assert.Equal("", game.BoxCookBtnList[0]);
        Assert.Equal(0, Part(0, "BoxCookBtn").childCount);
        Assert.Null(Normal(0));
        // Both pieces came back beside the rebuilt pair, and one of the four is offered.
        Assert.Equal(3, LevelManage.Instance.levelList.Count);
        var explore = Part(0, "Explore").gameObject;
        Assert.True(explore.activeSelf);
        Assert.Same(LevelManage.Instance.textureList[0], explore.GetComponent<ParticleSystemRenderer>().material.mainTexture);
    }

    [Fact]
    public void ReachingTheNextLevelScoreRaisesTheLevelAndFromLevelFourShowsAnAd()
    {
        var game = Play();
        // At level 3 with a target of 1 point, the first tap reaches level 4. SetLevelNumber(1)
        // returns 0, which shows as "0/1".
        ScoreManage.Instance.levelNumber = 3;
        ScoreManage.Instance.nextLevelScore = 1;
        Tap(0);
        Assert.Equal(4, ScoreManage.Instance.levelNumber);
        Assert.Equal("0", game.TimeText.text);
        Assert.Equal("0/1", UIManage.Instance.NumericalText.text);
        Assert.Equal(1, Heard("levelup"));
        Assert.Contains("ad: interstitial", output.ToString());

        LevelManage.Instance.levelList.Clear();
        // Rebuilding the pool at level 4 is expected to bring in all five kinds.
        LevelManage.Instance.addLevelList();
        Assert.Equal(5, LevelManage.Instance.levelList.Select(p => p.name.Split('_')[1]).Distinct().Count());
    }

    [Fact]
    public void WhenNoBoxCanTakeTheOfferedPieceTheGameEnds()
    {
        // a_1 is the only template, so each tap fills another box with a copy. After the fourth
        // tap every box holds a_1 and refuses one more, so the offered piece has nowhere to go.
        var game = Play("a_1");
        for (int box = 0; box < 3; box++)
        {
            Tap(box);
        }
        Player.Tap(game.BoxCookList[3].transform.position);
        StepUntilHeard("miao");
        Assert.Null(Part(0, "BoxCookBG").GetComponent<SpriteRenderer>().sprite);
        Assert.False(UIManage.Instance.GameOverUI.activeSelf);
        Player.Run();
        // One miao per box is expected, and only then does the game-over panel open.
        Assert.Equal(4, Heard("miao"));
        Assert.True(UIManage.Instance.GameOverUI.activeSelf);
        Assert.All(game.BoxCookList, b => Assert.Same(game.BoxCookBG, b.transform.Find("BoxCookBG").GetComponent<SpriteRenderer>().sprite));

        // Box 1 would refuse this copy of its piece, but the tap is not taken at all.
        Tap(0);
        Assert.Equal(0, Heard("error"));
    }

    [Fact]
    public void ClearAllLevelEmptiesTheBoxesAndTheOfferAndCountsThem()
    {
        var game = Play();
        Tap(0);
        // The boxed piece plus the offered one give the expected count of 2.
        Assert.Equal(2, game.ClearALLLevel());
        Player.Run();
        Assert.Equal(new[] { "", "", "", "" }, game.BoxCookBtnList);
        Assert.Equal(0, Part(0, "BoxCookBtn").childCount);
        Assert.Null(Normal(0));
        Assert.Equal(0, game.BoxCook.transform.childCount);
        Assert.Empty(LevelManage.Instance.levelList);
    }

    [Fact]
    public void ColoursGoToRrggbbaaAndBackAndBadTextThrows()
    {
        var game = Play();
        // Colours go to uppercase RRGGBBAA, with 1 as FF. The value 80 for 0x80 survives the round
        // trip.
        Assert.Equal("FF0000FF", GameManage.ColorToHex(new Color(1, 0, 0, 1)));
        Assert.Equal("FF800040", GameManage.ColorToHex(game.HexToColor("FF800040")));
        // Six digits throw ArgumentOutOfRangeException, and a non-hex digit such as G throws
        // FormatException.
        Assert.Throws<ArgumentOutOfRangeException>(() => game.HexToColor("FF8000"));
        Assert.Throws<FormatException>(() => game.HexToColor("FF80004G"));
    }

    [Fact]
    public void CreateLevelSplitsTheShapeIntoTopAndBottomPieces()
    {
        // n = 3 makes four parts, turned by 45 degrees.
        Shape(3, 45);
        var game = GameManage.Instance;
        var up = game.cookupList.Where(p => p != null).ToList();
        var down = game.cookList.Where(p => p != null).ToList();
        // All parts but one go up; that one and one of the others come down.
        Assert.Equal(3, up.Count);
        Assert.Equal(2, down.Count);
        Assert.All(Enumerable.Range(0, 4), j => Assert.True(game.cookupList[j] != null || game.cookList[j] != null));
        // Top pieces are expected at (0, 300, 0), and bottom pieces at (0, -300, -1).
        Assert.All(up, p => Assert.Equal(("cookup", new Vector3(0, 300, 0), 45f), (p.tag, p.transform.position, p.transform.localEulerAngles.z)));
        Assert.All(down, p => Assert.Equal(("cook", new Vector3(0, -300, -1), 45f), (p.tag, p.transform.position, p.transform.localEulerAngles.z)));
        Assert.All(up.Concat(down), p => Assert.Same(LevelManage.Instance.BoxCook.transform, p.transform.parent));
        // Each string joins the sprite names of the pieces in slot order.
        Assert.Equal(string.Concat(up.Select(p => p.GetComponent<SpriteRenderer>().sprite.name)), game.cookupListString);
        Assert.Equal(string.Concat(down.Select(p => p.GetComponent<SpriteRenderer>().sprite.name)), game.cookListString);
        Assert.True(game.isClick);
    }

    [Fact]
    public void TappedBottomPiecesRiseUnderUpBoxCookAndOnlyTheFirstTurnsSolid()
    {
        // With n = 2 there are two bottom pieces, and both lie at the tapped point.
        var games = Shape(2, 0);
        Player.Tap(new Vector3(0, -300, 0));
        Player.Run(1f);
        // mb is expected to hold the piece lifted by the latest tap.
        var first = games.mb;
        Player.Tap(new Vector3(0, -300, 0));
        Player.Run(1f);
        var second = games.mb;
        Assert.NotSame(first, second);
        foreach (var piece in new[] { first, second })
        {
            Assert.Equal(new Vector3(0, 300, -1), piece.transform.position);
            Assert.Same(games.UPBoxCook.transform, piece.transform.parent);
        }
        Assert.Equal(("cookup", false), (first.tag, first.GetComponent<PolygonCollider2D>().isTrigger));
        Assert.Equal(("cook", true), (second.tag, second.GetComponent<PolygonCollider2D>().isTrigger));
    }

    [Fact]
    public void CheckGameOverLooksForAnEmptyBoxOrOneOfTheKindThatLacksThePiece()
    {
        var game = Play();
        var piece = LevelManage.Instance.transform.Find("b_2").gameObject;
        // b_2 is of kind 2. One empty box is enough for the piece to have a place.
        game.BoxCookBtnList = new List<string> { "a_1|", "a_3|", "", "a_4|" };
        Assert.False(game.CheckGameOver(piece));
        // A kind-2 box that lacks b_2 can still take it.
        game.BoxCookBtnList = new List<string> { "a_1|", "a_2|", "a_3|", "a_4|" };
        Assert.False(game.CheckGameOver(piece));
        // The only kind-2 box already holds b_2 and no box is empty, so the game is over.
        game.BoxCookBtnList = new List<string> { "a_1|", "a_2|b_2|", "a_3|", "a_4|" };
        Assert.True(game.CheckGameOver(piece));
    }

    [Fact]
    public void TapsWaitWhileTheSettingsAreOpen()
    {
        var game = Play();
        UIManage.Instance.SettingUI.SetActive(true);
        Tap(0);
        Assert.Equal("", game.BoxCookBtnList[0]);
        UIManage.Instance.SettingUI.SetActive(false);
        Tap(0);
        Assert.NotEqual("", game.BoxCookBtnList[0]);
    }

    [Fact]
    public void LevelsWidenThePoolAndKeepTheRestOfTheScore()
    {
        Play();
        // Matches the default set's running totals of templates: 2, then 2 + 3 = 5, then 5 + 4 =
        // 9.
        Assert.Equal(new[] { 2, 5, 9 }, new[] { 0, 1, 2 }.Select(LevelManage.Instance.levelNextCount));
        var score = ScoreManage.Instance;
        // 9 falls short of 10, giving -1 with the level kept. 10 gives 0 with level 1.
        Assert.True(score.SetLevelNumber(9) < 0);
        Assert.Equal(0, score.levelNumber);
        Assert.Equal(0, score.SetLevelNumber(10));
        Assert.Equal(1, score.levelNumber);
    }
}
