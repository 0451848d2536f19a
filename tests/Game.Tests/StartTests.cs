/*
 * Runs Program.Main for chapter 1 with console input scripted and output captured. It then checks
 * that the scene, screen and prompt lines appear in order and that the game ends in the first
 * room. Console output is restored in a finally block.
 */
using System;
using System.IO;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void TheBootSceneLeadsToTheChapterIntroTheFirstRoomAndThePauseMenu()
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        Console.SetIn(new StringReader("3\nclick\n3\noptions\n1\noptions\n1\n"));
        try
        {
            Program.Main(new[] { "1" });
        }
        finally
        {
            Console.SetOut(console);
        }

        var text = output.ToString();
        var at = 0;
        foreach (var expected in new[] { "[scene] Boot", "[screen] Progress animation", "[scene] MainWithChapters_AdMob",
                     "[screen] Dialog 1B \"Chapter 1\" \"The intro of chapter 1.\" \"Continue\"", "> click", "[screen] (nothing)",
                     "> options", "[screen] Pause menu \"The intro of chapter 1.\"", "> options", "[screen] Subtitle" })
        {
            // Each search starts where the previous match began, so a line that appears only
            // earlier in the output fails the check.
            at = text.IndexOf(expected, at, StringComparison.Ordinal);
            Assert.True(at >= 0, expected + " missing from:\n" + text);
        }
        Assert.Equal(Progression.State.FIRST_ROOM, State);
    }
}
