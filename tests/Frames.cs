using System;
using Jallatro;
using StartGame;
using UnityEngine.StandIn;
using Xunit;

// Steps the player loop until a condition holds, failing the test when it does not within the frame budget; boots the
// game as the start does.
public static class Frames
{
    public static void RunUntil(Func<bool> done, int maxFrames = 1000)
    {
        for (int i = 0; i < maxFrames && !done(); i++) Engine.Step();
        Assert.True(done());
    }

    // The start on a fresh engine (the game's buses cleared of the last run's listeners), the game's config read at once:
    // xunit runs the test classes in any order, and one may boot before any other has loaded it.
    public static void BootGame()
    {
        Messenger.Cleanup();
        PlatformBindings.callbacks.Clear();
        Host.Boot();
        ConfigManager.GetInstance().UpdateConfig();
    }
}
