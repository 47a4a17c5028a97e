using System;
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
        Car.transform.position = new Vector3(0, .5f, 20); Launcher.Frames(1);
        Car.transform.position = new Vector3(0, .5f, 10); Launcher.Frames(3);
    }

    [Fact]
    public void DrivingThroughTheBucketGivesTheHostsCandyAndItRefills()
    {
        Host(7821);
        Plugin.Instance.TreatChance.Value = 100;
        Assert.Single(World.Show("Halloween candies"));
        World.Run("drive 0 0 10 20"); Launcher.Frames(30);
        // A sugar rush: a kick of 8, then climbing toward 60 for 5 s.
        Assert.True(HasCandy);
        Assert.InRange(Speed, 28, 40);
        Assert.Empty(World.Show("Halloween candies"));
        Launcher.Frames(300);
        Assert.False(HasCandy);
        Assert.InRange(Speed, 60, 60.5f);

        // Staying inside past the refill gives nothing more; leaving and coming back does.
        Plugin.Instance.TreatChance.Value = 0;
        Enter(); Launcher.Frames(250);
        Assert.False(HasCandy);
        Assert.Single(World.Show("Halloween candies"));
        Enter();
        Assert.True(HasCandy);
    }

    [Fact]
    public void HostRefusesCandyOutOfARaceOrSwitchedOffAndDropsItOnDeath()
    {
        Host(7822);
        World.Run("state menu"); Enter();
        Assert.False(HasCandy);
        World.Run("state race"); Plugin.Instance.Gameplay.Value = false; Enter();
        Assert.False(HasCandy);
        Plugin.Instance.Gameplay.Value = true; Plugin.Instance.Enabled.Value = false; Enter();
        Assert.False(HasCandy);
        Plugin.Instance.Enabled.Value = true; Enter();
        Assert.True(HasCandy);
        World.Run("die 0"); Launcher.Frames(2);
        Assert.False(HasCandy);
    }

    [Fact]
    public void CandyRulesKeepTheirEdges()
    {
        Assert.Throws<ArgumentOutOfRangeException>(() => CandyRules.Outcome(-1, 50, 0));
        Assert.Throws<ArgumentOutOfRangeException>(() => CandyRules.Outcome(100, 50, 0));
        Assert.Equal(0, CandyRules.Outcome(99, 100, 0));
        Assert.Equal(new[] { 1, 2 }, new[] { CandyRules.Outcome(0, 0, 0), CandyRules.Outcome(0, 0, 1) });
        Assert.Equal(new[] { 0, 1 }, new[] { CandyRules.Outcome(99, 150, 0), CandyRules.Outcome(0, -5, 0) });
        Assert.Equal(new double[] { 5, 4, 5 }, new[] { CandyRules.Duration(0), CandyRules.Duration(1), CandyRules.Duration(2) });
        Assert.True(CandyRules.CanCollect(true, true, false, 10, 10));
        Assert.False(CandyRules.CanCollect(true, true, false, 10.001, 10));
        Assert.False(CandyRules.CanCollect(true, true, true, 0, 10));
        Assert.Equal(Math.Exp(-1.5), CandyRules.StickyRetain(1), 5);
        Assert.Equal(1, CandyRules.StickyRetain(-1));
    }

    [Fact]
    public void SnapshotsPassOnlyFromTheServerForANewSessionOrAHigherSequence()
    {
        Assert.True(CandyRules.AcceptSnapshot(true, "old", "new", 9, 1));
        Assert.False(CandyRules.AcceptSnapshot(true, "s", "s", 3, 3));
        Assert.True(CandyRules.AcceptSnapshot(true, "s", "s", 3, 4));
        Assert.False(CandyRules.AcceptSnapshot(true, null, "", 0, 1));
        Assert.False(CandyRules.AcceptSnapshot(false, "s", "s", 3, 4));
    }

    [Fact]
    public void PickupLivesTrackDeathsByStrictlyLowerCounts()
    {
        var lives = new PickupLives();
        Assert.True(lives.Allows(0, 3));
        Assert.True(lives.Died(0, 3));
        Assert.False(lives.Died(0, 3));
        Assert.False(lives.Died(0, 4));
        Assert.True(lives.Died(0, 2));
        Assert.False(lives.Allows(0, 3));
        Assert.True(lives.Allows(0, 2));
        Assert.Equal(2, lives.Stamp(0, 3));
        Assert.Equal(5, lives.Stamp(1, 5));
        lives.Clear();
        Assert.True(lives.Allows(0, 3));
    }
}
