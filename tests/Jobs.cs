/*
 * Drives the game scene through Host and checks each gameplay job by its visible results: layout,
 * info screen, signal spawning and routing, drag steering, exits, collisions, positivity loss,
 * game over, winning, test keys, wobble and list shuffling. Every scene test starts from Play,
 * which clears stored prefs, fixes the random seed and starts the host, so layouts and signal
 * types repeat from run to run. The helpers find live objects, measure distances, read named
 * members and either fire a signal along a chosen link or drag from a neuron. Tests share static
 * engine state, so they must not run in parallel.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

// The engine is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One short test a job, through the scene that example/ builds.
public class Jobs
{
    // With the info screen shown nothing spawns and the clock stands: signals are the test's own.
    static GameManager Play(int day = 1, bool info = false)
    {
        // Clears prefs so a day stored by an earlier test cannot leak in; a missing "day" reads as
        // 1.
        PlayerPrefs.DeleteAll();
        if (day != 1)
        {
            PlayerPrefs.SetInt("day", day);
        }
        // The fixed seed makes the neuron layout and the order of signal types repeatable, which
        // the fixed positions and index picks below rely on.
        Random.InitState(7);
        // Set before Host.Start so the starting scene already knows whether to show the info
        // screen.
        GameManager.showInfo = info;
        Host.Start();
        return GameManager.instance;
    }

    /// <summary>
    /// Tests index into this array and expect a stable order, with index 0 being the start neuron
    /// at (0, 2).
    /// </summary>
    static Neuron[] Neurons => Object.FindObjectsOfType<Neuron>();
    static Signal[] Signals => Object.FindObjectsOfType<Signal>();
    static float Gap(Component a, Component b) => Vector2.Distance(a.transform.position, b.transform.position);
    /// <summary>
    /// Reads a member by its string name via MainScene.Field and casts it; a wrong T throws
    /// InvalidCastException.
    /// </summary>
    static T Get<T>(object target, string name) => (T)MainScene.Field(target, name).GetValue(target);

    static Signal Send(Neuron from, NeuronConnection link, SignalType type)
    {
        // The direction is set first so the signal initialized at `from` leaves along `link`.
        from.InitializeDirection(link);
        var signal = Object.Instantiate(GameManager.instance.signalPrefab);
        signal.Initialize(from, type);
        return signal;
    }

    static void DragAlong(Neuron from, Neuron toward, float length)
    {
        var p = from.transform.position;
        // Scales the direction vector to the wanted length: for neurons 2 apart and length 1.2 the
        // factor is 0.6.
        var d = (Vector2)(toward.transform.position - p) * (length / Gap(from, toward));
        Host.Drag(p.x, p.y, p.x + d.x, p.y + d.y);
    }

    [Fact]
    public void RoundStartsFromStoredDayWithNetwork()
    {
        var game = Play(day: 3);

        // Round length grows by 5 s a day: 60 on day 1, 65 on day 2, 70 on day 3.
        Assert.Equal("DAY 3", game.dayLabel.text);
        Assert.Equal(70, game.RoundDuration);
        Assert.Equal(4, game.Health);
        Assert.Equal(3.55f, game.difficulty.waitTime, 3);
        Assert.Equal(2.05f, game.difficulty.minTime, 3);
        var neurons = Neurons;
        Assert.Equal(12, neurons.Length);
        Assert.Equal(new Vector3(0, 2), neurons[0].transform.position);
        Assert.Equal(new Vector3(3.5f, -0.5f), neurons[1].transform.position);
        Assert.Equal(new Vector3(-3.5f, -0.5f), neurons[2].transform.position);
        foreach (var n in neurons)
        {
            var linked = n.connections.Select(c => Host.Other(c, n)).ToList();
            // Every pair of neurons is at least 1.3 apart, every neuron has at least two links,
            // and every neighbour closer than 2.5 is linked.
            Assert.True(neurons.All(o => o == n || Gap(n, o) >= 1.3f));
            Assert.True(linked.Count >= 2);
            Assert.Empty(neurons.Where(o => o != n && Gap(n, o) < 2.5f).Except(linked));
        }
        // Each link appears in the lists of both of its ends, so half the summed count equals the
        // number of link objects.
        Assert.Equal(neurons.Sum(n => n.connections.Count) / 2, Object.FindObjectsOfType<NeuronConnection>().Length);
    }

    [Fact]
    public void InfoScreenFadesOnAKeyThenTheRoundStartsAndAReloadSkipsIt()
    {
        var game = Play(info: true);
        var info = game.infoCanvas.gameObject;
        // After two seconds the info screen is still up, with no music, no signals and the clock
        // still at 60.
        Host.Wait(2);
        Assert.True(info.activeSelf);
        Assert.False(game.music.isPlaying);
        Assert.Equal(60, game.TimeLeft);
        Assert.Empty(Signals);

        Host.Key("space");
        Host.Wait(0.5f);
        // Half a second into the fade the alpha sits roughly midway.
        Assert.InRange(game.infoCanvas.GetComponent<CanvasGroup>().alpha, 0.3f, 0.6f);
        Host.Wait(0.6f);
        Assert.False(info.activeSelf);
        Assert.True(game.music.isPlaying);
        Host.Wait(0.6f);
        Assert.Single(Signals);
        Assert.True(game.TimeLeft < 60);

        // A reload must skip the info screen and start the music at once.
        game.ReloadScene();
        Host.Wait(0.1f);
        Assert.False(GameManager.instance.infoCanvas.gameObject.activeSelf);
        Assert.True(GameManager.instance.music.isPlaying);
    }

    [Fact]
    public void SignalsLeaveTheStartOnAShrinkingWaitAndSpeedTheLinkTheyArriveBy()
    {
        Play();
        var start = Neurons[0];
        var seen = new List<Signal>();
        var times = new List<float>();
        NeuronConnection sped = null;
        // Runs 20 s at 60 frames a second.
        for (int frame = 0; frame < 20 * 60; frame++)
        {
            Host.Wait(1 / 60f);
            foreach (var signal in Signals.Except(seen))
            {
                // Every new signal must appear at the start neuron.
                Assert.True(Gap(signal, start) < 0.01f);
                seen.Add(signal);
                times.Add(Time.time);
            }
            // Only a link a signal has arrived by is faster than the base 0.5. It must be a single
            // link at 0.55 that joins the start neuron to the neuron where the first signal now
            // sits.
            var faster = Object.FindObjectsOfType<NeuronConnection>().Where(c => c.speed > 0.5f);
            if (sped == null && faster.Any())
            {
                sped = faster.Single();
                Assert.Equal(0.55f, sped.speed, 3);
                var arrived = Neurons.Single(n => Gap(n, seen[0]) < 0.01f);
                Assert.Contains(sped, start.connections.Intersect(arrived.connections));
            }
        }
        Assert.NotNull(sped);
        Assert.Equal(6, times.Count);
        for (int i = 1; i < times.Count; i++)
        {
            // The wait between spawns shrinks by 0.1 s each time: 3.85, 3.75, 3.65, 3.55, 3.45,
            // within 0.02.
            Assert.Equal(3.95 - 0.1 * i, times[i] - times[i - 1], 0.02);
        }
        // Two distinct blue values show that both signal types were spawned.
        Assert.Equal(2, seen.Select(s => s.spriteRenderer.color.b).Distinct().Count());
    }

    [Fact]
    public void DragSetsTheArrowOnTheLinkNearestInAngleButNotOnExitsOrShortClicks()
    {
        Play();
        var neurons = Neurons;
        // neurons[1] is an exit. The others differ only in drag length: 1.2 and 0.5 set a
        // direction, while 0.2 counts as a click.
        var (held, released, clicked, exit) = (neurons[3], neurons[4], neurons[5], neurons[1]);
        DragAlong(held, Host.Other(held.connections[1], held), 1.2f);
        DragAlong(released, Host.Other(released.connections[0], released), 0.5f);
        DragAlong(clicked, Host.Other(clicked.connections[0], clicked), 0.2f);
        DragAlong(exit, Host.Other(exit.connections[0], exit), 1.2f);

        Assert.Same(held.connections[1], held.preferredConnection);
        Assert.True(held.arrowTransform.gameObject.activeSelf);
        Assert.Same(released.connections[0], released.preferredConnection);
        Assert.Null(clicked.preferredConnection);
        Assert.Null(exit.preferredConnection);
    }

    [Fact]
    public void ArrowSteersUntilDirectionTimeThenBlinksAndTheNextSignalClearsIt()
    {
        Play();
        var start = Neurons[0];
        var link = start.connections[0];
        var target = Host.Other(link, start);
        DragAlong(start, target, 1.2f);
        Host.Wait(1.5f);
        // After 1.5 s the signal has moved closer to the dragged-toward neighbour.
        Assert.True(Gap(Signals.Single(), target) < Gap(start, target));

        Host.Wait(3.7f);
        Assert.Same(link, start.preferredConnection);
        // Near the end of the direction time the arrow is still set but blinking, with alpha below
        // 1.
        Assert.True(start.arrowRenderer.color.a < 1);
        Host.Wait(3);
        Assert.Null(start.preferredConnection);
        Assert.False(start.arrowTransform.gameObject.activeSelf);
        // The later signal is still steered toward the same neighbour before the arrow clears.
        Assert.True(Gap(Signals.Last(), target) < Gap(start, target));
    }

    [Fact]
    public void ExitsTakeSignalsAndOnlyTheWrongTypeCostsAndTheBubbleComesAndGoes()
    {
        // The info screen keeps spawning and the clock off, so only the test's own signals move.
        var game = Play(info: true);
        var exit = Neurons[1];
        var link = exit.connections[0];
        var wrong = Send(Host.Other(link, exit), link, SignalType.Negative);
        // Waits up to 600 frames (10 s) for the bubble to appear.
        for (int frame = 0; frame < 10 * 60 && !game.bubbleGO.activeSelf; frame++)
        {
            Host.Wait(1 / 60f);
        }
        var shown = Time.time;
        Assert.DoesNotContain(wrong, Signals);
        // A wrong-type signal absorbed by the exit costs one positivity, 4 to 3.
        Assert.Equal(3, game.Health);
        Assert.True(game.bubbleGO.activeSelf);
        Assert.Contains(game.bubbleGO.GetComponentInChildren<TMPro.TextMeshProUGUI>().text, Get<string[]>(game, "texts"));

        var right = Send(Host.Other(link, exit), link, SignalType.Positive);
        // Travel time at speed 0.5 plus a 0.1 s margin.
        Host.Wait(Gap(exit, Host.Other(link, exit)) / 0.5f + 0.1f);
        Assert.DoesNotContain(right, Signals);
        Assert.Equal(3, game.Health);
        // The bubble hides about 10 s after it was shown. It cannot show again until about 15 s
        // after, which the checks at 4.9 s and 5 s past hiding bracket.
        Host.Wait(shown + 10.05f - Time.time);
        Assert.False(game.bubbleGO.activeSelf);
        Host.Wait(4.9f);
        Assert.False(game.canShowBubble);
        Host.Wait(0.1f);
        Assert.True(game.canShowBubble);
    }

    [Fact]
    public void OppositeSignalsThatMeetBothVanishForOnePositivityAndSameTypesPass()
    {
        var game = Play(info: true);
        // Neither end is an exit, so no signal is absorbed before the two meet.
        var link = Neurons.SelectMany(n => n.connections).First(c => !c.from.isExit && !c.to.isExit);
        // At 0.5 per second from both ends the signals meet after Gap seconds; the half second is
        // slack.
        var meet = Gap(link.from, link.to) + 0.5f;
        var blue = Send(link.from, link, SignalType.Positive);
        var red = Send(link.to, link, SignalType.Negative);
        Host.Wait(meet);
        Assert.Empty(Signals);
        Assert.Equal(3, game.Health);

        Send(link.from, link, SignalType.Positive);
        Send(link.to, link, SignalType.Positive);
        Host.Wait(meet);
        Assert.Equal(2, Signals.Length);
        Assert.Equal(3, game.Health);
    }

    [Fact]
    public void PositivityLossShowsOnTheLabelTheCameraAndTheHand()
    {
        var game = Play();
        var camera = game.mainCamera.transform;
        var rest = camera.localPosition;
        var hand = Object.FindObjectsOfType<UI_HandMeter>()[0];
        // Key "2" costs one positivity, 4 to 3, and the hand shows sprite 3.
        Host.Key("2");
        Assert.Equal("POSITIVITY: 3", game.healthLabel.text);
        Assert.Same(hand.handSprites[3], Get<Image>(hand, "handImage").sprite);
        // The camera shake lasts between 1.9 and 2.1 s.
        Host.Wait(1.9f);
        Assert.NotEqual(rest, camera.localPosition);
        Host.Wait(0.2f);
        Assert.Equal(rest, camera.localPosition);
    }

    [Fact]
    public void GameOverFreezesTimeAndAClickAfterItsDelayReloadsTheDay()
    {
        var game = Play(day: 2);
        // Four losses take positivity from 4 to 0, which ends the round.
        for (int i = 0; i < 4; i++)
        {
            Host.Key("2");
        }
        var panel = Get<GameObject>(Object.FindObjectsOfType<UI_GameOverScreen>()[0], "screen");
        Assert.True(panel.activeSelf);
        Assert.Equal(0, Time.timeScale);
        var left = game.TimeLeft;
        Host.Wait(1.1f);
        // With timeScale at 0 the clock does not advance.
        Assert.Equal(left, game.TimeLeft);

        Host.Run("click");
        // The click reloads the scene: a new manager on the same day, full positivity and normal
        // time.
        Assert.NotSame(game, GameManager.instance);
        Assert.Equal("DAY 2", GameManager.instance.dayLabel.text);
        Assert.Equal("POSITIVITY: 4", GameManager.instance.healthLabel.text);
        Assert.Equal(1, Time.timeScale);

        // Scaled time now lags by the frozen second; the next panel still waits its own.
        game = GameManager.instance;
        for (int i = 0; i < 4; i++)
        {
            Host.Key("2");
        }
        // A click sent at once, before the panel's delay, must not reload.
        Host.Run("click");
        Assert.Same(game, GameManager.instance);
    }

    [Fact]
    public void TheTimerDrainsToAWinThatStoresTheNextDayAndQuotesByPositivity()
    {
        var game = Play();
        var timer = Get<Image>(Object.FindObjectsOfType<UI_PlayTimeMeter>()[0], "timer");
        var won = Object.FindObjectsOfType<UI_GameWonScreen>()[0];
        // Drops positivity to 3 so the expected quote is picked for that value.
        Host.Key("2");
        // A perfect player: no signal ever reaches an exit or another signal.
        while (game.TimeLeft > 0)
        {
            foreach (var signal in Signals)
            {
                Object.Destroy(signal.gameObject);
            }
            Host.Wait(1 / 60f);
            // The fill tracks the remaining fraction of the 60 s round.
            Assert.Equal(game.TimeLeft / 60, timer.fillAmount, 4);
        }
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(2, PlayerPrefs.GetInt("day", 1));
        Assert.True(won.label.gameObject.activeInHierarchy);
        // The slice [4..6] holds entries 4 and 5, the quotes allowed at 3 positivity.
        Assert.Contains(won.label.text, Get<string[]>(won, "victoryText")[4..6]);

        // Waits out the panel's click delay.
        Host.Wait(1.1f);
        Host.Run("click");
        Assert.Equal("DAY 2", GameManager.instance.dayLabel.text);
        Assert.Equal(65, GameManager.instance.RoundDuration);
        var next = GameManager.instance;
        // Key "1" shows the win panel again; an immediate click must not reload.
        Host.Key("1");
        Host.Run("click");
        Assert.Same(next, GameManager.instance);
    }

    [Fact]
    public void TheDayAWinStoresStartsTheNextLaunch()
    {
        // Winning on day 4 stores day 5.
        Play(day: 4).SendGameWonEvent();

        // A fresh process must read the stored day. Closing its input lets it finish, and its
        // output must report DAY 5.
        var launch = Process.Start(new ProcessStartInfo("dotnet", "example.dll") { RedirectStandardInput = true, RedirectStandardOutput = true });
        launch.StandardInput.Close();
        Assert.Contains("DAY 5 |", launch.StandardOutput.ReadToEnd());
    }

    [Fact]
    public void TestKeysMoveTheStoredDayWithinZeroToTenAndCostOrShowPanels()
    {
        var game = Play(day: 10);
        // Day 10 is the ceiling, so "0" changes nothing.
        Host.Key("0");
        Assert.Equal(10, PlayerPrefs.GetInt("day", 1));
        // Ten presses reach 0, and the eleventh checks the floor.
        for (int i = 0; i < 11; i++)
        {
            Host.Key("9");
        }
        Assert.Equal(0, PlayerPrefs.GetInt("day", 1));
        // Stored changes do not touch the running label until a reload.
        Assert.Equal("DAY 10", game.dayLabel.text);

        Host.Key("2");
        Assert.Equal(3, game.Health);
        Host.Key("1");
        Assert.True(Object.FindObjectsOfType<UI_GameWonScreen>()[0].label.gameObject.activeInHierarchy);
        Host.Key("`");
        Assert.True(Get<GameObject>(Object.FindObjectsOfType<UI_GameOverScreen>()[0], "screen").activeSelf);
        game.ReloadScene();
        Host.Wait(0.1f);
        Assert.Equal("DAY 0", GameManager.instance.dayLabel.text);
    }

    [Fact]
    public void ANeuronWobblesNearWhereItStartedRestingBetweenMovesWithItsLinks()
    {
        Play(info: true);
        var neuron = Neurons[5];
        var origin = neuron.transform.position;
        var last = origin;
        int still = 0, longest = 0;
        float farthest = 0;
        for (int frame = 0; frame < 6 * 60; frame++)
        {
            Host.Wait(1 / 60f);
            var p = neuron.transform.position;
            // Counts consecutive frames with no movement.
            still = p == last ? still + 1 : 0;
            longest = System.Math.Max(longest, still);
            farthest = Mathf.Max(farthest, Vector2.Distance(p, origin));
            last = p;
        }
        // The neuron moves, but never more than about 0.1 from where it started.
        Assert.InRange(farthest, 0.01f, 0.1001f);
        // It rests for at least 25 frames in a row, about 0.42 s.
        Assert.True(longest >= 25);
        // The link's line keeps a point on the neuron's current position.
        Assert.Contains(neuron.connections[0].lineRenderer.positions, p => Vector2.Distance(p, neuron.transform.position) < 0.01f);
    }

    [Fact]
    public void ShuffleReordersAListInPlaceKeepingItsItems()
    {
        var list = Enumerable.Range(0, 20).ToList();
        // With seed 1 the 20 items must come out in a different order, and sorting must restore 0
        // to 19, so no item is lost or duplicated.
        Random.InitState(1);
        list.Shuffle();
        Assert.NotEqual(Enumerable.Range(0, 20), list);
        Assert.Equal(Enumerable.Range(0, 20), list.OrderBy(x => x));
    }
}
