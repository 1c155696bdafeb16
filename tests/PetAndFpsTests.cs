/*
 * Runs the scene frame by frame to check the pet's animator and movement and the FPS label. The
 * pet is expected to walk toward its target, stop about 0.4 units away, and set a sorting order
 * that depends on its y. The FPS label is read back as text.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class PetAndFpsTests : HostTest
{
    [Fact]
    public void PetFollowsItsTargetUntilCloseAndSortsByDepth()
    {
        Scene();
        var pet = Get<Animal>("Pet");
        var animator = pet.GetComponent<Animator>();
        pet.SetTarget(new GameObject("target") { transform = { position = new Vector3(1, 0.5f, 0) } }.transform);
        Engine.Frame();
        Assert.True(animator.GetBool("Moving"));
        // Speed is compared to three decimal places; the direction floats must both be positive
        // while the pet heads for the target.
        Assert.Equal(1f, animator.GetFloat("Speed"), 3);
        Assert.True(animator.GetFloat("Horizontal") > 0 && animator.GetFloat("Vertical") > 0);
        // 300 frames give the pet time to reach its stopping distance.
        for (int i = 0; i < 300; i++) Engine.Frame();
        Assert.False(animator.GetBool("Moving"));
        var y = pet.transform.position.y;
        Assert.InRange(Vector2.Distance(pet.transform.position, new Vector2(1, 0.5f)), 0.39f, 0.4f);
        // The order comes from rows of 0.16 units in y; for example, y = 0.32 gives 30 - 2 + 1 =
        // 29.
        Assert.Equal(30 - Mathf.FloorToInt(y / 0.16f) + 1, pet.GetComponent<SpriteRenderer>().sortingOrder);

        pet.transform.position = new Vector3(0, 8, 0);
        Engine.Frame();
        Assert.Equal(3, pet.GetComponent<SpriteRenderer>().sortingOrder);
    }

    [Fact]
    public void FpsLabelShowsTheFramesPerSecond()
    {
        Scene();
        // 100 frames of 0.01 s each mean 100 frames per second, and the range allows for
        // averaging.
        for (int i = 0; i < 100; i++) Engine.Frame(0.01f);
        Assert.InRange(float.Parse(GUI.labels.Single().Substring("FPS: ".Length)), 90, 101);
    }
}
