/*
 * Exercises the candy pickup from end to end. It covers a car crossing a Trick or Treat bucket on
 * the host, the speed boost and bucket refill, a separate host process serving a joined client,
 * and the host's refusal rules. It then checks CandyRules and PickupLives directly. Host starts a
 * hosting game in a race with local player 0 and one bucket at 0 10, and Enter moves that player's
 * stopped car from outside the bucket to inside it. Car, HasCandy and Speed read player 0's
 * controller, whether that car has a Candy component, and the car's rigidbody speed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CyvoLio.Halloween;
using CyvoLio.PickupLifecycle;
using Game;
using UnityEngine;
using Xunit;

public class TreatTests
{
    static Player.SphereCarController Car => GameManager.Players[0].controller;
    static bool HasCandy => Car.GetComponent<Candy>() != null;
    static float Speed => Car.GetComponent<Rigidbody>().velocity.magnitude;

    /// <summary>
    /// Each test uses its own port (7821, 7822 and 7823).
    /// </summary>
    static void Host(int port)
    {
        World.Load();
        World.Run("host " + port);
        World.Run("player 0 local");
        World.Run("state race");
        World.Run("place Trick or Treat 0 10");
    }

    /// <summary>Puts the stopped car outside the bucket, then inside it, and waits for the host's answer.</summary>
    static void Enter()
    {
        Car.GetComponent<Rigidbody>().velocity = Vector3.zero;
        // One frame at z 20 registers the car as outside the bucket, so the move to z 10 counts as
        // a fresh entry.
        Car.transform.position = new Vector3(0, .5f, 20); Launcher.Frames(1);
        Car.transform.position = new Vector3(0, .5f, 10); Launcher.Frames(3);
    }

    [Fact]
    public void DrivingThroughTheBucketGivesTheHostsCandyAndItRefills()
    {
        Host(7821);
        // At chance 100 the outcome is fixed, as Outcome(99, 100, 0) returning 0 below shows.
        Plugin.Instance.TreatChance.Value = 100;
        // A full bucket shows one candies object, and it is empty right after the pickup.
        Assert.Single(World.Show("Halloween candies"));
        World.Run("drive 0 0 10 20"); Launcher.Frames(30);
        // A sugar rush: a kick of 8, then climbing toward 60 for 5 s.
        Assert.True(HasCandy);
        Assert.InRange(Speed, 28, 40);
        Assert.Empty(World.Show("Halloween candies"));
        // After 300 more frames the candy has expired and the speed sits at 60.
        Launcher.Frames(300);
        Assert.False(HasCandy);
        Assert.InRange(Speed, 60, 60.5f);

        // Staying inside past the refill gives nothing more; leaving and coming back does.
        Plugin.Instance.TreatChance.Value = 0;
        // Over 250 frames inside the bucket it refills, but a car that never left gets nothing.
        Enter(); Launcher.Frames(250);
        Assert.False(HasCandy);
        Assert.Single(World.Show("Halloween candies"));
        // A fresh entry after the refill gives candy again, even at chance 0.
        Enter();
        Assert.True(HasCandy);
    }

    [Fact]
    public void AJoinedClientGetsTheHostsCandyOnItsOwnCar()
    {
        // The host is the start itself, in a process of its own with its own working folder.
        var folder = Path.Combine(Path.GetTempPath(), "halloween-tests", Path.GetRandomFileName()); Directory.CreateDirectory(folder);
        // Runs Game.dll under dotnet with stdin and stdout redirected, so commands go in and
        // answers come back as text.
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Game.dll")) { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true };
        using var host = Process.Start(start);
        // The host logs too, so its answers are read past the log lines.
        string Answer(string prefix) { string line; while ((line = host.StandardOutput.ReadLine()) != null && !line.StartsWith(prefix)) { } return line; }
        try
        {
            host.StandardInput.WriteLine("host 7823\nplayer 0 local\nplayer 1\nstate race\nplace Trick or Treat 0 10"); host.StandardInput.Flush();
            Assert.Equal("hosting on port 7823", Answer("hosting"));
            World.Load();
            // This process joins as the client and makes player 1 local, so the car crossing the
            // bucket belongs to the client and not the host.
            Assert.StartsWith("joined as client", World.Run("join 7823"));
            World.Run("player 0"); World.Run("player 1 local"); World.Run("state race");
            // Wait until the host has placed its bucket too, so both give it the same id.
            Assert.StartsWith("placed Trick or Treat", Answer("placed"));
            World.Run("place Trick or Treat 0 10");
            World.Run("drive 1 0 10 20");
            var car = GameManager.Players[1].controller;
            // Frames are pumped every 20 ms for up to 10 s, because the candy has to come from the
            // other process.
            for (var clock = Stopwatch.StartNew(); !car.GetComponent<Candy>() && clock.ElapsedMilliseconds < 10000; Thread.Sleep(20)) Launcher.Frames(1);
            Assert.NotNull(car.GetComponent<Candy>());
            World.Run("key f8");
            // On a client the treat chance button is not interactable, just as before hosting.
            Assert.Equal("not interactable: Treat chance", World.Run("click Treat chance"));
        }
        finally
        {
            // Sending quit in finally stops the host even after a failed assertion, and the host
            // is killed if it has not exited within 5 s.
            host.StandardInput.WriteLine("quit"); host.StandardInput.Flush();
            if (!host.WaitForExit(5000)) host.Kill();
        }
    }

    [Fact]
    public void HostRefusesCandyOutOfARaceOrSwitchedOffAndDropsItOnDeath()
    {
        Host(7822);
        // Entering in menu state, with Gameplay off, or with Enabled off gives nothing; only with
        // all three allowing it does the candy arrive.
        World.Run("state menu"); Enter();
        Assert.False(HasCandy);
        World.Run("state race"); Plugin.Instance.Gameplay.Value = false; Enter();
        Assert.False(HasCandy);
        Plugin.Instance.Gameplay.Value = true; Plugin.Instance.Enabled.Value = false; Enter();
        Assert.False(HasCandy);
        Plugin.Instance.Enabled.Value = true; Enter();
        Assert.True(HasCandy);
        // Death takes the candy away within two frames.
        World.Run("die 0"); Launcher.Frames(2);
        Assert.False(HasCandy);
    }

    [Fact]
    public void CandyRulesKeepTheirEdges()
    {
        // The first argument must be between 0 and 99: both -1 and 100 throw.
        Assert.Throws<ArgumentOutOfRangeException>(() => CandyRules.Outcome(-1, 50, 0));
        Assert.Throws<ArgumentOutOfRangeException>(() => CandyRules.Outcome(100, 50, 0));
        // At chance 100 even roll 99 gives outcome 0. At chance 0 the third argument picks outcome
        // 1 or 2.
        Assert.Equal(0, CandyRules.Outcome(99, 100, 0));
        Assert.Equal(new[] { 1, 2 }, new[] { CandyRules.Outcome(0, 0, 0), CandyRules.Outcome(0, 0, 1) });
        // Chances outside 0 to 100 act like the nearest edge: 150 behaves like 100 and -5 like 0.
        Assert.Equal(new[] { 0, 1 }, new[] { CandyRules.Outcome(99, 150, 0), CandyRules.Outcome(0, -5, 0) });
        // Durations for outcomes 0, 1 and 2 are 5, 4 and 5.
        Assert.Equal(new double[] { 5, 4, 5 }, new[] { CandyRules.Duration(0), CandyRules.Duration(1), CandyRules.Duration(2) });
        // A distance of 10 against a limit of 10 passes but 10.001 fails, so the edge is
        // inclusive. Setting the third flag refuses even at distance 0.
        Assert.True(CandyRules.CanCollect(true, true, false, 10, 10));
        Assert.False(CandyRules.CanCollect(true, true, false, 10.001, 10));
        Assert.False(CandyRules.CanCollect(true, true, true, 0, 10));
        // StickyRetain(1) equals e^-1.5 to five places, and a negative argument gives 1.
        Assert.Equal(Math.Exp(-1.5), CandyRules.StickyRetain(1), 5);
        Assert.Equal(1, CandyRules.StickyRetain(-1));
    }

    [Fact]
    public void SnapshotsPassOnlyFromTheServerForANewSessionOrAHigherSequence()
    {
        // From the server, a new session id is accepted even when the sequence drops from 9 to 1.
        Assert.True(CandyRules.AcceptSnapshot(true, "old", "new", 9, 1));
        // Within one session the sequence must rise strictly: 3 to 3 fails and 3 to 4 passes.
        Assert.False(CandyRules.AcceptSnapshot(true, "s", "s", 3, 3));
        Assert.True(CandyRules.AcceptSnapshot(true, "s", "s", 3, 4));
        Assert.False(CandyRules.AcceptSnapshot(true, null, "", 0, 1));
        // A snapshot that is not from the server is refused, whatever its ids.
        Assert.False(CandyRules.AcceptSnapshot(false, "s", "s", 3, 4));
    }

    [Fact]
    public void PickupLivesTrackDeathsByStrictlyLowerCounts()
    {
        var lives = new PickupLives();
        // Died records a count only when it is strictly lower than the stored one: the first 3 is
        // stored, a repeated 3 and then 4 are refused, and 2 is stored.
        Assert.True(lives.Allows(0, 3));
        Assert.True(lives.Died(0, 3));
        Assert.False(lives.Died(0, 3));
        Assert.False(lives.Died(0, 4));
        Assert.True(lives.Died(0, 2));
        // Once 2 is stored, Allows refuses count 3 and accepts count 2.
        Assert.False(lives.Allows(0, 3));
        Assert.True(lives.Allows(0, 2));
        // Stamp returns the stored count for a known player and the given count for a new one.
        Assert.Equal(2, lives.Stamp(0, 3));
        Assert.Equal(5, lives.Stamp(1, 5));
        // Clear forgets every stored count, so 3 is allowed again.
        lives.Clear();
        Assert.True(lives.Allows(0, 3));
    }
}
