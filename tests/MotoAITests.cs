/*
 * Checks MotoAI in the example's scene. Each test rebuilds the scene with Program.BuildScene, runs
 * the engine for set seconds and reads positions, speeds, nitro stock, weapon flags and animator
 * values. Time restarts at 0 on each build and advances 0.02 s per frame, so the Run calls add up
 * to exact frame counts. Animator triggers pile up over a whole test, since nothing here clears
 * them as Program.Show does.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Each test plays the example's scene: the player at (0, 0, 0), the AI at (3, 0, -10) chasing the
// player, and the AI's obstacle at (3, 0, 20).
public class MotoAITests
{
    static float Direction(MotoAI rider)
    {
        return rider.GetComponent<Animator>().GetFloat("Direction");
    }

    static List<string> Triggers(MotoAI rider)
    {
        // Returns the live list, so it holds every trigger fired since the build.
        return rider.GetComponent<Animator>().triggers;
    }

    static Obstacle MakeObstacle(float x, float z)
    {
        Obstacle obstacle = new GameObject("obstacle").AddComponent<Obstacle>();
        obstacle.transform.position = new Vector3(x, 0, z);
        return obstacle;
    }

    // A player's rider with no Rigidbody and its Animator on a child.
    static MotoAI BareRider(float x)
    {
        GameObject go = new GameObject("bare");
        go.transform.position = new Vector3(x, 0, 0);
        MotoAI rider = go.AddComponent<MotoAI>();
        rider.bike = go.transform;
        rider.leftWeapon = Program.Child("leftWeapon", go);
        rider.rightWeapon = Program.Child("rightWeapon", go);
        // The Animator sits on a child, so finding it takes GetComponentInChildren, as the first
        // test checks.
        Program.Child("body", go).AddComponent<Animator>().layerCount = 2;
        return rider;
    }

    [Fact]
    public void SetUpFindsThePartsAndVariesTheAI()
    {
        Program.BuildScene();
        MotoAI bare = BareRider(10);
        // One frame, so every behaviour's Start has run before the checks.
        Engine.Run(0.02f);
        Assert.Equal(1, Program.player.GetComponent<Animator>().GetLayerWeight(1));
        Assert.Equal(1, bare.GetComponentInChildren<Animator>().GetLayerWeight(1));
        Assert.True(Program.player.GetComponentInChildren<Camera>().gameObject.activeSelf);
        Assert.False(Program.ai.GetComponentInChildren<Camera>().gameObject.activeSelf);
        Assert.Equal(20, Program.player.speed);
        // The AI's speeds are checked against ranges, because they vary from build to build, while
        // the player's is exactly 20.
        Assert.InRange(Program.ai.speed, 18f, 20f);
        Assert.InRange(Program.ai.nitroSpeed, 23f, 27f);
    }

    [Fact]
    public void RidingDrivesTheRigidbodyOrMovesTheTransform()
    {
        Program.BuildScene();
        MotoAI bare = BareRider(10);
        Program.player.transform.position = new Vector3(0, 1, 0);
        Engine.Run(1);
        Assert.Equal(0, Program.player.transform.position.y);
        Assert.Equal(20, Program.player.GetComponent<Rigidbody>().velocity.z, 3);
        // One second is 50 frames of 0.02 s; at 20 per second the Rigidbody path moves up to 20,
        // and 19.5 allows the first frame or so to lag.
        Assert.InRange(Program.player.transform.position.z, 19.5f, 20f);
        // The bare rider has no Rigidbody, so its movement comes from its transform, and it is
        // expected to cover less distance.
        Assert.InRange(bare.transform.position.z, 13.3f, 13.4f);
    }

    [Fact]
    public void NitroClimbsToNitroSpeedWhileStockLastsThenFallsBack()
    {
        Program.BuildScene();
        MotoAI player = Program.player;
        Engine.Run(0.1f);
        Assert.Equal(20, player.currentSpeed);
        player.nitro = true;
        Engine.Run(0.5f);
        // After 0.5 s of nitro, stock 5 − 0.5 = 4.5 and speed 20 + 0.5 × 5 = 22.5 fit stock spent
        // at 1 per second and speed rising about 5 per second.
        Assert.InRange(player.currentSpeed, 22.4f, 22.6f);
        Assert.InRange(player.nitroStock, 4.45f, 4.55f);
        Engine.Run(1);
        Assert.InRange(player.currentSpeed, 24.9f, 25.1f);
        Engine.Run(5);
        // By 6.5 s the stock is spent, with a frame's overshoot below 0 allowed, and speed is back
        // at 20.
        Assert.InRange(player.nitroStock, -0.05f, 0f);
        Assert.Equal(20, player.currentSpeed);
    }

    [Fact]
    public void PlayerKeysSteerNitroAndStrike()
    {
        Program.BuildScene();
        MotoAI player = Program.player;
        Input.Press(KeyCode.D);
        Input.Press(KeyCode.LeftShift);
        Input.Press(KeyCode.LeftArrow);
        Engine.Run(0.02f);
        Assert.True(player.nitro);
        Assert.True(player.leftWeapon.activeSelf);
        Assert.Equal(new[] { "AttackLeft" }, Triggers(player));
        // The stub reports a key only in the frame it is pressed or released, so steering for 1.5
        // s relies on the rider keeping the held state between those frames.
        Engine.Run(1.5f);
        Assert.Equal(1, Direction(player));
        Assert.Equal(0.5f * player.currentSpeed, player.GetComponent<Rigidbody>().velocity.x, 3);
        Assert.True(player.transform.position.x > 5);
        Input.Release(KeyCode.D);
        Input.Release(KeyCode.LeftShift);
        // In the 15 frames after release, Direction falls from 1 to between 0.4 and 0.5, and nitro
        // is off.
        Engine.Run(0.3f);
        Assert.False(player.nitro);
        Assert.InRange(Direction(player), 0.4f, 0.5f);
        Input.Press(KeyCode.A);
        Engine.Run(1);
        Assert.True(Direction(player) < 0);
    }

    [Fact]
    public void StrikeIsRefusedDuringItsCooldown()
    {
        Program.BuildScene();
        MotoAI player = Program.player;
        Input.Press(KeyCode.LeftArrow);
        // Timeline: left strike at 0.02 s, right refused at 0.32 s, left weapon hidden by 0.42 s,
        // right accepted at 0.54 s.
        Engine.Run(0.3f);
        Input.Press(KeyCode.RightArrow);
        Engine.Run(0.02f);
        Assert.True(player.leftWeapon.activeSelf);
        Assert.False(player.rightWeapon.activeSelf);
        Engine.Run(0.1f);
        Assert.False(player.leftWeapon.activeSelf);
        Engine.Run(0.1f);
        Input.Press(KeyCode.RightArrow);
        Engine.Run(0.02f);
        Assert.True(player.rightWeapon.activeSelf);
        Assert.Equal(new[] { "AttackLeft", "AttackRight" }, Triggers(player));
    }

    [Fact]
    public void TiltSteersThePlayerSmoothed()
    {
        Program.BuildScene();
        MotoAI player = Program.player;
        player.useAccelerometr = true;
        Input.acceleration.x = 0.5f;
        Engine.Run(0.02f);
        Assert.InRange(Direction(player), 0.17f, 0.19f);
        Engine.Run(1);
        // Under tilt, Direction is expected to pass 1, beyond the 1 that holding D gives.
        Assert.InRange(Direction(player), 1.4f, 1.5f);
        Assert.True(player.transform.position.x > 5);
    }

    [Fact]
    public void AIRidesARandomSideAvoidsFarObstaclesAndUsesNitro()
    {
        Program.BuildScene();
        MotoAI ai = Program.ai;
        ai.RemoveTarget(Program.player.transform);
        Engine.Run(1);
        // Without a target the AI picks a side at random, so only the size of Direction is
        // checked, not its sign.
        Assert.InRange(Mathf.Abs(Direction(ai)), 0.9f, 1f);
        Assert.True(ai.nitro);
        // The obstacle now lies ahead on the left, at x = −5, and the AI is expected to steer
        // fully right, away from it.
        Program.obstacle.transform.position = new Vector3(-5, 0, 20);
        Engine.Run(2.5f);
        Assert.Equal(1, Direction(ai));
        // With the player 1000 ahead, an empty stock is refilled to 5 within one frame.
        Program.player.transform.position = new Vector3(0, 0, 1000);
        ai.nitroStock = 0;
        Engine.Run(0.02f);
        Assert.Equal(5, ai.nitroStock);
    }

    [Fact]
    public void AINitroIsRefilledOnlyBehindWithStockSpentAtMostEvery20s()
    {
        Program.BuildScene();
        MotoAI ai = Program.ai;
        Program.player.transform.position = new Vector3(0, 0, -1000);
        ai.nitroStock = 0;
        Engine.Run(1);
        Assert.Equal(0, ai.nitroStock);
        Program.player.transform.position = new Vector3(0, 0, 1000);
        ai.nitroStock = 1;
        Engine.Run(0.02f);
        Assert.InRange(ai.nitroStock, 0.9f, 1f);
        ai.nitroStock = 0;
        Engine.Run(0.02f);
        Assert.Equal(5, ai.nitroStock);
        ai.nitroStock = 0;
        // The refill came at 1.04 s; 19 s more reaches 20.04 s, under 20 s after it, so none yet.
        // The next refill is due at 21.04 s, and by 21.54 s the spending since then still leaves
        // more than 4.
        Engine.Run(19);
        Assert.Equal(0, ai.nitroStock);
        Engine.Run(1.5f);
        Assert.True(ai.nitroStock > 4);
    }

    [Fact]
    public void AIChasesItsTargetAndStrikesOnItsSide()
    {
        Program.BuildScene();
        MotoAI ai = Program.ai;
        Engine.Run(0.1f);
        // The player at x = 0 is left of the AI at x = 3, hence the negative Direction.
        Assert.True(Direction(ai) < 0);
        Assert.True(ai.nitro);
        // Puts the AI half a unit behind and to the right of the player, so the player is on its
        // left.
        ai.transform.position = Program.player.transform.position + new Vector3(0.5f, 0, -0.5f);
        Engine.Run(0.02f);
        Assert.True(ai.leftWeapon.activeSelf);
        Assert.False(ai.rightWeapon.activeSelf);
        Assert.Equal(new[] { "AttackLeft" }, Triggers(ai));
    }

    [Fact]
    public void SetTargetKeepsTheFirstUntilRemoveTargetNamesIt()
    {
        Program.BuildScene();
        MotoAI ai = Program.ai;
        Transform other = new GameObject("other").transform;
        ai.SetTarget(other);
        // Removing a transform that isn't the current target leaves the target as it was.
        ai.RemoveTarget(other);
        Assert.Same(Program.player.transform, ai.target);
        ai.RemoveTarget(Program.player.transform);
        ai.SetTarget(other);
        Assert.Same(other, ai.target);
    }

    [Fact]
    public void ObstaclesKeepTheNearestAlongTheBike()
    {
        Program.BuildScene();
        MotoAI ai = Program.ai;
        Obstacle near = MakeObstacle(-5, 0);
        ai.AddObstacle(near);
        ai.AddObstacle(MakeObstacle(0, 40));
        // With the AI at z = −10, the distances along z are 10 for near, 50 for the one at z = 40
        // and 30 for the scene's obstacle, so near comes first despite x = −5, and the scene's
        // obstacle comes next.
        Assert.Same(near, ai.firstObstacle);
        ai.RemoveObstacle(near);
        Assert.Same(Program.obstacle, ai.firstObstacle);
    }

    [Fact]
    public void RemoveObstacleSkipsADestroyedOneAndChasingResumes()
    {
        Program.BuildScene();
        MotoAI ai = Program.ai;
        Program.player.transform.position = new Vector3(0, 0, -1000);
        Program.obstacle.transform.position = new Vector3(3, 0, -8);
        // Destroy takes effect at the end of the next frame; after that the old obstacle compares
        // equal to null.
        Object.Destroy(Program.obstacle.gameObject);
        Obstacle blocking = MakeObstacle(3, -7);
        ai.AddObstacle(blocking);
        Engine.Run(0.02f);
        Assert.True(ai.nitro);
        ai.RemoveObstacle(blocking);
        Engine.Run(0.02f);
        // Assert.Null takes an object, so it needs a real null reference, not merely a destroyed
        // object.
        Assert.Null(ai.firstObstacle);
        Assert.False(ai.nitro);
    }

    [Fact]
    public void AvoidingSteersAwayUntilClearThenStops()
    {
        Program.BuildScene();
        MotoAI ai = Program.ai;
        ai.StartAvoiding(MakeObstacle(2.5f, -8).transform);
        Engine.Run(0.1f);
        Assert.True(ai.avoiding);
        // The obstacle is 2 ahead of the AI and half a unit to its left, so Direction > 0 means
        // steering right, away from it.
        Assert.True(Direction(ai) > 0);
        Engine.Run(1);
        Assert.False(ai.avoiding);
        Assert.Null(ai.avoidingObstacle);
    }

    [Fact]
    public void HitPlaysHit1OrCrashesAndFailsThePlayersRace()
    {
        Program.BuildScene();
        MotoAI player = Program.player;
        MotoAI ai = Program.ai;
        Engine.Run(0.1f);
        player.Hit(1, 1);
        Assert.Equal(new[] { "Hit1" }, Triggers(player));
        // Hit(1, …) is expected to play Hit1 and Hit(0, …) to crash; the AI's crash removes it
        // within 2.1 s without showing the fail panel.
        ai.Hit(0, -1);
        Engine.Run(2.1f);
        // Uses the overloaded ==, under which a destroyed object equals null.
        Assert.True(ai == null);
        Assert.False(Program.controller.failPanel.activeSelf);
        Rigidbody rb = player.GetComponent<Rigidbody>();
        float x = player.transform.position.x;
        float z = player.transform.position.z;
        player.Hit(0, 1);
        // Index 1, because Hit1 was recorded first and the triggers aren't cleared.
        Assert.Equal("Crash", Triggers(player)[1]);
        // A kinematic body isn't moved by velocity in the frame loop, so the 13.3 to 13.4 per
        // second below comes from moving the transform, as with the bare rider.
        Assert.True(rb.isKinematic);
        Assert.Equal(x + 2, player.transform.position.x, 3);
        Engine.Run(1);
        Assert.InRange(player.transform.position.z - z, 13.3f, 13.4f);
        Assert.False(player == null);
        Engine.Run(1.1f);
        // About 2.1 s after its crash the player is destroyed and the race is failed.
        Assert.True(player == null);
        Assert.True(Program.controller.failPanel.activeSelf);
    }

    [Fact]
    public void ButtonsStrikeSetTheCharacterAndTurnNitro()
    {
        Program.BuildScene();
        MotoAI player = Program.player;
        List<string> character = player.slavaCharacter.GetComponent<Animator>().triggers;
        Engine.Run(0.02f);
        player.AttackLeft();
        Assert.True(player.leftWeapon.activeSelf);
        Assert.Equal(new[] { "AttackLeft" }, Triggers(player));
        // An attack sets triggers on both the bike's Animator and the character's, and the
        // character's Is Idle follows within 0.4 s.
        Assert.Equal(new[] { "Is Left Hit" }, character);
        Engine.Run(0.4f);
        Assert.Equal(new[] { "Is Left Hit", "Is Idle" }, character);
        player.Nitro(true);
        Assert.True(player.nitro);
    }

    [Fact]
    public void ShotIsRefusedUntilTheCharacterIsIdle()
    {
        Program.BuildScene();
        MotoAI player = Program.player;
        List<string> character = player.slavaCharacter.GetComponent<Animator>().triggers;
        Engine.Run(0.02f);
        player.AttackRight();
        Engine.Run(0.1f);
        player.Shot();
        Engine.Run(0.1f);
        player.Shot();
        // The second Shot, 0.1 s after the first, records AttackRight instead of AttackShot;
        // AttackShot is recorded again only after the character's Is Idle.
        Assert.Equal(new[] { "AttackRight", "AttackShot", "AttackRight" }, Triggers(player));
        Engine.Run(0.2f);
        Assert.Equal(new[] { "Is Right Hit", "Is Right Hit" }, character);
        Engine.Run(0.1f);
        Assert.Equal("Is Idle", character[2]);
        player.Shot();
        Assert.Equal("AttackShot", Triggers(player)[3]);
    }

    [Fact]
    public void FinishPlaysRide()
    {
        Program.BuildScene();
        Engine.Run(0.02f);
        Program.player.Finish();
        Assert.Equal(new[] { "Ride" }, Triggers(Program.player));
    }
}
