using System;
using UnityEngine.StandIn;
using Xunit;

// Steps the player loop until a condition holds, failing the test when it does not within the frame budget.
public static class Frames
{
    public static void RunUntil(Func<bool> done, int maxFrames = 1000)
    {
        for (int i = 0; i < maxFrames && !done(); i++) Engine.Step();
        Assert.True(done());
    }
}
