using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using State = WaveSpawner.SpawnState;

public class WaveTests
{
    // ---- helpers: the level's spawner gets its waves as the scene sets them, before the first frame

    static WaveSpawner Build(string tutorial, Func<WaveSpawner.Wave[]> waves)
    {
        PlayerPrefs.SetString("Tutorial", tutorial);
        Level.Build();
        Level.Spawner.waves = waves();
        return Level.Spawner;
    }

    static WaveSpawner.Wave W(float rate, int drops, int time, int award, params (EnemyUnit enemy, int count)[] groups) =>
        new WaveSpawner.Wave
        {
            name = "W" + award, rate = rate, dropDownNumber = drops, waveTime = time, waveAward = award,
            enemies = groups.Select(g => g.enemy).ToArray(), count = groups.Select(g => g.count).ToArray(),
        };

    static EnemyUnit[] Enemies() =>
        GameObject.FindGameObjectsWithTag("EnemyUnit").Select(g => g.GetComponent<EnemyUnit>()).ToArray();

    // A hit that takes all of an enemy's health, as a bullet deals it.
    static void Kill(EnemyUnit e) => e.TakeDamage(e.maxHealth, 0f, e.transform.position, null);

    static bool Until(Func<bool> done, float seconds = 60f)
    {
        for (int i = 0; i < seconds / Play.Dt && !done(); i++) Play.Frames(1);
        return done();
    }

    static bool Open => Level.Dialogue.anim.GetBool("IsOpen");

    // The player reads each sentence to its end and clicks continue.
    static void Talk()
    {
        foreach (var line in Level.Dialogue.GetComponent<DialogueTrigger>().dialogue.sentences)
        {
            Assert.True(Until(() => Level.Dialogue.dialogueText.text == line, 10));
            Level.DialogueNext.onClick.Invoke();
        }
    }

    // Runs until the spawner waits on the current wave, noting each enemy as it appears: when and where.
    static List<(float time, EnemyUnit enemy, Vector3 at)> SpawnUntilWaiting(WaveSpawner ws)
    {
        var seen = new List<(float, EnemyUnit, Vector3)>();
        Assert.True(Until(() =>
        {
            foreach (var e in Enemies())
                if (!seen.Any(s => s.Item2 == e)) seen.Add((Time.time, e, e.transform.position));
            return ws.state == State.WAITING;
        }));
        return seen;
    }

    // J9 without the tutorial: the dialogue, the countdown, the waves, their pay and the win.
    [Fact]
    public void DialogueCountdownWavesAwardsAndVictory()
    {
        Play.Reset();
        var ws = Build("false", () => new[] {
            W(2f, 0, 6, 100, (Level.EnemyM1Prefab, 2), (Level.EnemyBazookaPrefab, 1)),
            W(1f, 0, 8, 150, (Level.EnemyM1Prefab, 1)) });
        var dm = Level.Dialogue;
        var dialogue = dm.GetComponent<DialogueTrigger>().dialogue;

        Play.Frames(1);
        Assert.True(Open);
        Assert.Equal(dialogue.commanderName, dm.commanderNameText.text);
        Assert.Same(dialogue.commanderImage, dm.commanderImageSprite.sprite);
        float clicked = 0f;
        foreach (var line in dialogue.sentences)
        {
            // Half a second, then one letter a frame; the countdown waits meanwhile.
            Assert.True(Until(() => dm.dialogueText.text.Length == 1, 5));
            Assert.InRange(Time.time - clicked, 0.5f, 0.54f);
            Assert.Equal(line.Substring(0, 1), dm.dialogueText.text);
            for (int i = 2; i <= line.Length; i++)
            {
                Play.Frames(1);
                Assert.Equal(line.Substring(0, i), dm.dialogueText.text);
            }
            Assert.Equal(ws.timeBetweenWaves, ws.waveCountDown);
            Assert.True(Open);
            Level.DialogueNext.onClick.Invoke();
            clicked = Time.time;
        }
        Assert.False(Open);

        // The last click starts the countdown, shown truncated, with the lane arrows.
        Play.Frames(1);
        Assert.True(ws.waveCountDown < ws.timeBetweenWaves);
        Assert.True(ws.waveText.gameObject.activeSelf);
        Assert.Equal(((int)ws.waveCountDown).ToString(), ws.waveText.text);
        Assert.All(ws.arrows, a => Assert.True(a.activeSelf));
        Assert.Empty(Enemies());

        var spawned = SpawnUntilWaiting(ws);
        Assert.InRange(spawned[0].time - clicked, ws.timeBetweenWaves, ws.timeBetweenWaves + 0.07f);
        Assert.Equal(3, spawned.Count);
        Assert.False(ws.waveText.gameObject.activeSelf);
        Assert.All(ws.arrows, a => Assert.False(a.activeSelf));
        Assert.Equal("1/2", ws.waveTextCount.text);
        // 1/rate between the units of a group, two seconds more before the next group.
        Assert.InRange(spawned[1].time - spawned[0].time, 0.5f, 0.54f);
        Assert.InRange(spawned[2].time - spawned[1].time, 2.5f, 2.54f);
        Assert.Equal(new[] { "EnemyRifleman", "EnemyRifleman", "EnemyBazooka" }, spawned.Select(s => s.enemy.name.Replace("(Clone)", "")));
        // Each on the spawn point of its own lane, the first on lane 1.
        Assert.Equal(1, spawned[0].enemy.pathSelecter);
        Assert.All(spawned, s => Assert.Equal(Level.Paths[s.enemy.pathSelecter - 1].position, s.at));

        // Killed: the wave pays its award and the commander points, and the next countdown is the wave's time.
        float cp = 0;
        foreach (var s in spawned) { cp += s.enemy.moneyValue * .3f; Kill(s.enemy); }
        int money = Level.Money.money;
        Play.Frames(1);
        Assert.Equal(money + ws.waves[0].waveAward, Level.Money.money);
        Assert.Equal((int)cp, (int)Level.Core.CommanderPoints());
        Assert.Equal(State.COUNTING, ws.state);
        Assert.Equal(1, ws.nextWave);
        Assert.InRange(ws.waveCountDown, ws.waves[0].waveTime - 0.04f, ws.waves[0].waveTime);
        // The dialogue is not told again.
        Play.Seconds(1);
        Assert.False(Open);
        Assert.InRange(ws.waveCountDown, ws.waves[0].waveTime - 2f, ws.waves[0].waveTime - 1f);

        Assert.True(Until(() => Enemies().Length > 0, 10));
        Assert.Equal("2/2", ws.waveTextCount.text);
        Assert.Equal("2", Level.Core.waveCounterUI.transform.GetChild(1).GetComponent<UnityEngine.UI.Text>().text);
        spawned = SpawnUntilWaiting(ws);
        Assert.Single(spawned);
        Assert.False(Level.Win.activeSelf);

        // The last wave cleared: its award, then the win screen and the game paused.
        Kill(spawned[0].enemy);
        money = Level.Money.money;
        Assert.True(Until(() => Level.Win.activeSelf, 1));
        Assert.Equal(money + ws.waves[1].waveAward, Level.Money.money);
        Assert.Equal(State.FINISH, ws.state);
        Assert.True(Level.Core.GetGameStatus());
        Assert.DoesNotContain(Play.Logs, l => l.StartsWith("Exception"));
    }

    // J9 with the tutorial: nothing moves while the ten pictures are shown, one per SetImage call.
    [Fact]
    public void TutorialPicturesHoldTheWavesUntilTheLastIsClosed()
    {
        Play.Reset();
        var ws = Build("true", () => new[] { W(1f, 0, 6, 100, (Level.EnemyM1Prefab, 1)) });
        var tm = Level.Tutorial;

        for (int i = 0; i < 10; i++)
        {
            // The first picture comes with the level; the Next button shows each of the others.
            if (i > 0) Level.TutorialNext.onClick.Invoke();
            Play.Seconds(2);
            Assert.Same(tm.tutorialImages[i], tm.mainImage.sprite);
            Assert.Equal((Vector2)tm.imagesPos[i], tm.mainImage.rectTransform.anchoredPosition);
            Assert.True(tm.mainImage.enabled);
            Assert.Equal(State.PAUSE, ws.state);
            Assert.False(Open);
            Assert.Equal(ws.timeBetweenWaves, ws.waveCountDown);
            Assert.Empty(Enemies());
        }

        // Closing the last picture hides it and the tutorial's canvas with its Next button, and starts
        // counting, with the commander's dialogue first.
        Level.TutorialNext.onClick.Invoke();
        Assert.False(tm.mainImage.enabled);
        Assert.False(tm.tutorialCanvas.enabled);
        Assert.Equal(State.COUNTING, ws.state);
        Play.Frames(1);
        Assert.True(Open);
        Talk();
        Assert.Single(SpawnUntilWaiting(ws));
    }

    // The search timeout: the first is 5 s; when one runs out the wave counts as cleared and the timer is set
    // again from that wave's waveTime, so a later wave with enemies alive is not cleared the moment its last
    // enemy spawns. After the last wave the win waits for the survivors.
    [Fact]
    public void SearchTimeoutUsesTheWavesTimeAndTheLastWaveWaitsForSurvivors()
    {
        Play.Reset();
        var ws = Build("false", () => new[] { W(1f, 0, 4, 100, (Level.EnemyM1Prefab, 1)), W(1f, 0, 9, 150, (Level.EnemyM1Prefab, 1)) });
        Play.Frames(1);
        Talk();

        SpawnUntilWaiting(ws);
        float waiting = Time.time;
        int money = Level.Money.money;
        Assert.True(Until(() => ws.state != State.WAITING));
        Assert.InRange(Time.time - waiting, 5f - 0.04f, 5f + 0.04f);
        Assert.Single(Enemies());
        Assert.Equal(money + ws.waves[0].waveAward, Level.Money.money);
        Assert.Equal(1, ws.nextWave);

        SpawnUntilWaiting(ws);
        waiting = Time.time;
        Assert.Equal(2, Enemies().Length);
        Assert.True(Until(() => ws.state != State.WAITING));
        // The timer set when the first wave's search ran out: that wave's waveTime, not nothing.
        Assert.InRange(Time.time - waiting, ws.waves[0].waveTime - 0.07f, ws.waves[0].waveTime + 0.04f);
        Assert.Equal(State.FINISH, ws.state);

        // The survivors hold the win screen back, and no wave past the last one is asked for.
        Play.Seconds(7);
        Assert.False(Level.Win.activeSelf);
        Assert.Equal(State.FINISH, ws.state);
        Assert.DoesNotContain(Play.Logs, l => l.StartsWith("Exception"));
        foreach (var e in Enemies()) Kill(e);
        Assert.True(Until(() => Level.Win.activeSelf, 1));
        Assert.True(Level.Core.GetGameStatus());
    }

    // A click on continue while a sentence is still being typed shows the next one whole and alone; a click
    // during the last one closes the box and starts the countdown.
    [Fact]
    public void ContinueWhileTypingMovesOnCleanly()
    {
        Play.Reset();
        var ws = Build("false", () => new[] { W(1f, 0, 6, 100, (Level.EnemyM1Prefab, 1)) });
        var dm = Level.Dialogue;
        var lines = dm.GetComponent<DialogueTrigger>().dialogue.sentences;
        Play.Frames(1);

        Assert.True(Until(() => dm.dialogueText.text.Length == 5, 5));
        Level.DialogueNext.onClick.Invoke();
        Play.Seconds(3);
        Assert.Equal(lines[1], dm.dialogueText.text);

        Level.DialogueNext.onClick.Invoke();
        Assert.True(Until(() => dm.dialogueText.text.Length == 3, 5));
        Level.DialogueNext.onClick.Invoke();
        Assert.False(Open);
        Play.Frames(1);
        Assert.True(ws.waveCountDown < ws.timeBetweenWaves);
    }

    // T1I3 adds 5 s to the countdown after a wave, T3I4 adds 5 to its award, bought from the upgrade buttons.
    [Fact]
    public void TimeToPrepareAndWarBondsChangeTheWaveTimeAndAward()
    {
        Play.Reset();
        PlayerPrefs.SetString("SelectedUpgrades", "13,34,10,20,21,");
        var ws = Build("false", () => new[] { W(1f, 0, 7, 120, (Level.EnemyM1Prefab, 1)), W(1f, 0, 7, 120, (Level.EnemyM1Prefab, 1)) });
        Play.Frames(1);
        Assert.True(Until(() => Level.Upgrades.cooldownTimes[1] <= 0, 20));
        Level.Mouse.upgradesButtons[0].onClick.Invoke();
        Level.Mouse.upgradesButtons[1].onClick.Invoke();
        Assert.True(Level.Upgrades.upgradesDic["T1I3"]);
        Assert.True(Level.Upgrades.upgradesDic["T3I4"]);
        Talk();

        foreach (var s in SpawnUntilWaiting(ws)) Kill(s.enemy);
        int money = Level.Money.money;
        Play.Frames(1);
        Assert.Equal(money + ws.waves[0].waveAward + 5, Level.Money.money);
        Assert.Equal(State.COUNTING, ws.state);
        Assert.InRange(ws.waveCountDown, ws.waves[0].waveTime + 5 - 0.04f, ws.waves[0].waveTime + 5);
    }

    // Air-drop flags: a flagged enemy killed calls a plane. Each flag uses one drop of the wave itself, and the
    // wave's last enemy takes one if any is left; a wave without drops flags none.
    [Fact]
    public void WavesFlagEnemiesForReinforcementsFromTheirDrops()
    {
        Play.Reset();
        var ws = Build("false", () => new[] {
            W(4f, 2, 3, 10, (Level.EnemyM1Prefab, 3), (Level.EnemyBazookaPrefab, 2)),
            W(4f, 0, 3, 10, (Level.EnemyM1Prefab, 4)),
            W(4f, 3, 3, 10, (Level.EnemyM1Prefab, 1)) });
        var drops = ws.waves.Select(w => w.dropDownNumber).ToArray();
        Play.Frames(1);
        Talk();

        for (int wave = 0; wave < 3; wave++)
        {
            var flags = new List<bool>();
            foreach (var s in SpawnUntilWaiting(ws).Where(s => !s.enemy.landing))
            {
                int planes = UnityEngine.Object.FindObjectsOfType<LandingPlane>().Length;
                Kill(s.enemy);
                flags.Add(UnityEngine.Object.FindObjectsOfType<LandingPlane>().Length == planes + 1);
            }
            int used = drops[wave] - ws.waves[wave].dropDownNumber;
            Assert.Equal(used, flags.Count(f => f));
            Assert.Equal(drops[wave] - flags.Take(flags.Count - 1).Count(f => f) > 0, flags.Last());
            if (wave == 0) Assert.InRange(used, 1, 2);
            if (wave == 1) Assert.Equal(0, used);
            if (wave == 2) Assert.Equal(1, used);
            // The paratroopers are cleared too once they are down, so that the spawner moves on.
            Assert.True(Until(() =>
            {
                foreach (var e in Enemies()) if (e.Target() != null) Kill(e);
                return ws.state != State.WAITING;
            }, 30));
        }
    }
}
